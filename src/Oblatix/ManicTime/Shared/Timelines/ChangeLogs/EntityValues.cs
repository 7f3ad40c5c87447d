namespace Oblatix.ManicTime.Shared.Timelines.ChangeLogs;

/// <summary>
/// The field values of a change-log entity, in the order they were given.
/// </summary>
public record EntityValues(IReadOnlyList<KeyValuePair<string, object>> Values)
{
    public static EntityValues CreateNonNullValues(IEnumerable<KeyValuePair<string, object?>> values)
    {
        return new EntityValues([.. values.Where(value => value.Value != null).Select(value => new KeyValuePair<string, object>(value.Key, value.Value!))]);
    }
}
