/*
 * Tests the conversion of legacy timeline resources into entity values and text data. An
 * activity's values come first from its text-data XML, which may begin with a byte-order mark, and
 * then from its own fields. Group and folder references are mapped to change numbers through the
 * dictionaries passed in. A group's name comes from its text data before its display name. Text
 * data is written under a root element built from the schema and the entity kind, and it reads
 * back as the same values.
 */
using Oblatix.ManicTime.Server.LegacyTimelines;
using Oblatix.ManicTime.Server.Resources;
using Oblatix.ManicTime.Shared.Timelines.ChangeLogs;
using Oblatix.ManicTime.Shared.Timelines.ChangeLogs.Schema;

namespace Server.Tests;

public class LegacyTimelinesTests
{
    [Fact]
    public void Activity_values_come_from_its_text_data_and_fields()
    {
        var activity = new ActivityResource
        {
            DisplayName = "Report",
            StartTime = new DateTimeOffset(2026, 1, 1, 8, 0, 0, TimeSpan.Zero),
            EndTime = new DateTimeOffset(2026, 1, 1, 9, 0, 0, TimeSpan.Zero),
            GroupId = "g1",
            IsActive = true,
            TextData = "\uFEFF<DocumentActivityTextData><Notes>n</Notes><RelatedActivityId>7</RelatedActivityId><IsOvernightActivity>true</IsOvernightActivity><Empty /></DocumentActivityTextData>"
        };

        // The group map turns GroupId "g1" into change 3.
        var values = LegacyEntityValueFactory.CreateActivity(activity, true, new() { ["g1"] = new Change(3) }, [])!;

        // Text-data values come first in document order, then name, groupId, isActive and
        // timeInterval. IsOvernightActivity and the empty element give no value.
        Assert.Equal(["notes", "relatedActivityId", "name", "groupId", "isActive", "timeInterval"], values.Values.Select(value => value.Key));
        // The text "7" of RelatedActivityId is read as the number 7.
        Assert.Equal(7, values.Values[1].Value);
        Assert.Equal(3, values.Values[3].Value);
        // An activity that ends before it starts gives null.
        Assert.Null(LegacyEntityValueFactory.CreateActivity(new ActivityResource { StartTime = activity.EndTime, EndTime = activity.StartTime }, true, [], []));
    }

    [Fact]
    public void Group_name_comes_from_text_data_before_the_display_name()
    {
        var folders = new Dictionary<string, Change> { ["f"] = new Change(5) };
        var named = new GroupResource { DisplayName = "Display", FolderId = "f", TextData = "<TagGroupTextData><Name>Own</Name></TagGroupTextData>" };
        var unnamed = new GroupResource { DisplayName = "Display" };

        var namedValues = LegacyEntityValueFactory.CreateGroup(named, folders)!.Values;
        var unnamedValues = LegacyEntityValueFactory.CreateGroup(unnamed, folders)!.Values;

        // FolderId "f" becomes 5 through the folders map.
        Assert.Equal([new("name", "Own"), new("folderId", 5)], namedValues);
        // Without text data the display name is used, and no FolderId means no folderId value.
        Assert.Equal([new("name", "Display")], unnamedValues);
    }

    [Fact]
    public void Text_data_is_written_under_the_schema_and_entity_root()
    {
        var tag = ChangeLogSchemas.Tag.Type.Name;

        var textData = LegacyEntityTextDataHelper.GetTextDataFromActivity(tag, "Activity", 4, "note", null);

        Assert.Equal("<TagActivityTextData><RelatedActivityId>4</RelatedActivityId><Notes>note</Notes></TagActivityTextData>", textData);
        Assert.Equal([new("relatedActivityId", 4), new("notes", "note")], LegacyEntityTextDataHelper.GetValuesFromTextData(textData!));
        // A group without a name has no text data, and an unknown schema name gives null.
        Assert.Null(LegacyEntityTextDataHelper.GetTextDataFromGroup(tag, "Group", null));
        Assert.Null(LegacyEntityTextDataHelper.GetTextDataFromActivity("Unknown", "Activity", 4, "note", null));
    }
}
