/*
 * Names four timeline schemas as ChangeLogSchema values, each wrapping a schema type named by a
 * path-like string.
 */
namespace Oblatix.ManicTime.Shared.Timelines.ChangeLogs.Schema;

/// <summary>
/// A schema type identified only by its name, compared by value as a record.
/// </summary>
public record ChangeLogSchemaType(string Name);

public record ChangeLogSchema(ChangeLogSchemaType Type);

/// <summary>
/// The timeline schemas whose change logs carry legacy text data.
/// </summary>
public static class ChangeLogSchemas
{
    public static readonly ChangeLogSchema Application = new(new ChangeLogSchemaType("ManicTime/Applications"));
    public static readonly ChangeLogSchema Document = new(new ChangeLogSchemaType("ManicTime/Documents"));
    public static readonly ChangeLogSchema ComputerUsage = new(new ChangeLogSchemaType("ManicTime/ComputerUsage"));
    public static readonly ChangeLogSchema Tag = new(new ChangeLogSchemaType("ManicTime/Tags"));
}
