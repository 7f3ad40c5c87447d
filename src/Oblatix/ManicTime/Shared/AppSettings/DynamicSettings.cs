using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Oblatix.ManicTime.Shared.AppSettings;

/// <summary>
/// A JSON document of named sections; <see cref="Update"/> replaces one section and keeps the others.
/// </summary>
public class DynamicSettings(string? json)
{
    private readonly JObject _sections = string.IsNullOrEmpty(json) ? new JObject() : JObject.Parse(json);

    public DynamicSettings Update(string sectionName, object? section)
    {
        _sections[sectionName] = section == null ? JValue.CreateNull() : JToken.FromObject(section);

        return this;
    }

    public string Serialize()
    {
        return _sections.ToString(Formatting.None);
    }
}
