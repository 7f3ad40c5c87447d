namespace Oblatix.ManicTime.Shared.Timelines.ChangeLogs;

/// <summary>
/// One change of a timeline's change log, naming the entity it changed.
/// </summary>
public record Change(int EntityId);
