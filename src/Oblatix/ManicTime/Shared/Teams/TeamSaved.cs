namespace Oblatix.ManicTime.Shared.Teams;

/// <summary>
/// A team was saved, as it was stored.
/// </summary>
public record TeamSaved(Team Team);
