/*
 * Builds EntityValues for legacy folders, groups, group lists and activities. Each method
 * assembles key/value pairs and passes them to EntityValues.CreateNonNullValues. Referenced
 * resource ids are translated to entity ids through the supplied dictionaries of changes. Groups
 * and activities start from the values parsed out of their XML text data by
 * LegacyEntityTextDataHelper, then append their own fields.
 */
using System.Collections.Generic;
using System.Linq;
using Oblatix.ManicTime.Server.Resources;
using Oblatix.ManicTime.Shared.Timelines.ChangeLogs;

namespace Oblatix.ManicTime.Server.LegacyTimelines;

public static class LegacyEntityValueFactory
{
    public static EntityValues CreateFolder(FolderResource folder)
    {
        return EntityValues.CreateNonNullValues([
            new("name", folder.DisplayName),
            new("color", folder.Color),
            new("key", folder.DisplayKey)
        ]);
    }

    public static EntityValues? CreateGroup(GroupResource group, Dictionary<string, Change> folders)
    {
        var values = LegacyEntityTextDataHelper.GetValuesFromTextData(group.TextData).ToArray();
        // The display name is added only when the text data gave no "name" entry with a non-null
        // value.
        if (values.All(a => a.Key != "name" || a.Value == null))
            values = values.Append(new KeyValuePair<string, object?>("name", group.DisplayName)).ToArray();

        values = values // Keep the expected field order from existing timelines.
            .Append(new KeyValuePair<string, object?>("color", group.Color))
            .Append(new KeyValuePair<string, object?>("skipColor", group.SkipColor))
            .Append(new KeyValuePair<string, object?>("icon16", group.Icon16))
            .Append(new KeyValuePair<string, object?>("icon32", group.Icon32))
            .Append(new KeyValuePair<string, object?>("folderId", group.FolderId != null ? folders[group.FolderId].EntityId : (int?)null))
            .Append(new KeyValuePair<string, object?>("key", group.DisplayKey))
            .ToArray();
        return EntityValues.CreateNonNullValues(values);
    }

    public static EntityValues CreateGroupList(GroupListResource groupList, Dictionary<string, Change> groups)
    {
        return EntityValues.CreateNonNullValues([
            new("color", groupList.Color),
            new("groupIds", groupList.GroupIds.Select(a => groups[a].EntityId).ToArray())
        ]);
    }

    public static EntityValues? CreateActivity(ActivityResource activity, bool setName, Dictionary<string, Change> groups, Dictionary<string, Change> groupLists)
    {
        // When the start and end times do not form a valid interval, the activity yields null
        // instead of values.
        var timeInterval = ActivityTimeInterval.CreateValidOrNull(activity.StartTime, activity.EndTime);
        if (timeInterval == null)
            return null;

        var values = LegacyEntityTextDataHelper.GetValuesFromTextData(activity.TextData)
            .Append(new KeyValuePair<string, object?>("name", setName ? activity.DisplayName : null))
            .Append(new KeyValuePair<string, object?>("groupId", activity.GroupId != null ? groups[activity.GroupId].EntityId : (int?)default))
            .Append(new KeyValuePair<string, object?>("groupListId", activity.GroupListId != null ? groupLists[activity.GroupListId].EntityId : (int?)default))
            .Append(new KeyValuePair<string, object?>("isActive", activity.IsActive))
            .Append(timeInterval.CreateFieldValue())
            .ToArray();
        return EntityValues.CreateNonNullValues(values);
    }
}
