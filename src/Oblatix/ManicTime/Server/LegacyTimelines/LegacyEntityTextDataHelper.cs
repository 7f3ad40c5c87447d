/*
 * Converts between legacy XML text data and key/value pairs. GetValuesFromTextData parses the XML
 * and yields one camel-cased key per non-empty child element. It skips IsOvernightActivity.
 * GetTextData goes the other way. It merges the extra values with an optional related activity id
 * and notes, Pascal-cases the keys, and wraps them in a root element. The root name comes from the
 * schema prefix, the entity type and "TextData". Only the four schemas in the prefix table produce
 * text; any other schema yields null.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Xml.Linq;
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.Timelines.ChangeLogs;
using Oblatix.ManicTime.Shared.Timelines.ChangeLogs.Schema;

namespace Oblatix.ManicTime.Server.LegacyTimelines;

public static class LegacyEntityTextDataHelper
{
    /// <summary>
    /// Maps a schema name to its root element prefix; GetTextData also uses it to decide which
    /// schemas are supported.
    /// </summary>
    private static readonly Dictionary<string, string> TextDataRootPrefixBySchemaName = new()
    {
        [ChangeLogSchemas.Application.Type.Name] = "Application",
        [ChangeLogSchemas.Document.Type.Name] = "Document",
        [ChangeLogSchemas.ComputerUsage.Type.Name] = "ComputerUsage",
        [ChangeLogSchemas.Tag.Type.Name] = "Tag"
    };

    public static IEnumerable<KeyValuePair<string, object?>> GetValuesFromTextData(string textData)
    {
        // A leading byte-order mark character is removed so that parsing starts at the XML itself.
        if (!string.IsNullOrEmpty(textData) && textData[0] == '\uFEFF')
            textData = textData.Substring(1);

        // Null or empty text yields no values instead of reaching the parser.
        var rootElement = string.IsNullOrEmpty(textData) ? null : XDocument.Parse(textData).Root;
        if (rootElement == null)
            yield break;

        foreach (var element in rootElement.Elements())
        {
            if (element.IsEmpty || element.Name.LocalName == "IsOvernightActivity")
                continue;

            var valueText = element.Value;
            // Only RelatedActivityId is converted to an int, and only when it parses: "42" becomes
            // 42, while "abc" stays the string "abc".
            object value = element.Name.LocalName == "RelatedActivityId" && int.TryParse(valueText, out var relatedActivityId)
                ? relatedActivityId
                : valueText;

            yield return new KeyValuePair<string, object?>(element.Name.LocalName.ToCamelCase(), value);
        }
    }

    public static string? GetTextDataFromActivity(string schemaName, string entityTypeName, int? relatedActivityId, string? activityNotes, ExpandoObject? other)
        => GetTextData(schemaName, entityTypeName, relatedActivityId, activityNotes, other);

    public static string? GetTextDataFromGroup(string schemaName, string entityTypeName, ExpandoObject? other)
        => GetTextData(schemaName, entityTypeName, default(int?), default(string?), other);

    private static string? GetTextData(string schemaName, string entityTypeName, int? relatedActivityId, string? activityNotes, ExpandoObject? other)
    {
        // Nothing to write gives null; notes that are an empty string still count, because only
        // null is checked.
        if ((other == null || !other.Any()) && !relatedActivityId.HasValue && activityNotes == null)
            return null;

        // Unknown schemas return null here, so the throw in GetTextDataRootName is not reached
        // through this path.
        if(!TextDataRootPrefixBySchemaName.ContainsKey(schemaName))
            return null;

        IEnumerable<KeyValuePair<string, object?>> values = other ?? Enumerable.Empty<KeyValuePair<string, object?>>();
        if (relatedActivityId.HasValue)
            values = values.Append(new KeyValuePair<string, object?>("RelatedActivityId", relatedActivityId.Value));
        if (activityNotes != null)
            values = values.Append(new KeyValuePair<string, object?>("Notes", activityNotes));
        var elements = values
            .Select(x => new XElement(x.Key.ToPascalCase(), x.Value))
            .ToArray();
        if (!elements.Any())
            return null;

        var textRootName = GetTextDataRootName(schemaName, entityTypeName);
        // DisableFormatting writes the XML on one line without indentation.
        return new XElement(textRootName, elements).ToString(SaveOptions.DisableFormatting);
    }

    private static XName GetTextDataRootName(string schemaName, string entityTypeName)
    {
        var prefix = TextDataRootPrefixBySchemaName.GetValueOrDefault(schemaName);
        if (prefix == null)
            throw new InvalidOperationException("Unknown text data schema name: " + schemaName);

        // For example, prefix "Tag" with entity type "Group" gives the root name
        // "TagGroupTextData".
        return prefix + entityTypeName + "TextData";
    }    
}
