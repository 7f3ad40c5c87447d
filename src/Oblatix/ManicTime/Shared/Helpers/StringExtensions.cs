namespace Oblatix.ManicTime.Shared.Helpers;

public static class StringExtensions
{
    /// <summary>
    /// Lower-cases the first character, so "RelatedActivityId" becomes "relatedActivityId".
    /// </summary>
    public static string ToCamelCase(this string value)
    {
        return string.IsNullOrEmpty(value) ? value : char.ToLowerInvariant(value[0]) + value[1..];
    }

    /// <summary>
    /// Upper-cases the first character, so "relatedActivityId" becomes "RelatedActivityId".
    /// </summary>
    public static string ToPascalCase(this string value)
    {
        return string.IsNullOrEmpty(value) ? value : char.ToUpperInvariant(value[0]) + value[1..];
    }

    public static bool EqualsIgnoringCase(this string? value, string? other)
    {
        return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
    }
}
