/*
 * Exposes whether multitenancy is on, reading the settings snapshot each time the property is
 * read.
 */
using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Shared.Multitenancy;

public interface IMultitenancySettings
{
    bool Enabled { get; }
}

public class MultitenancySettings(IGlobalAppSettingsSnapshot snapshot) : IMultitenancySettings
{
    public bool Enabled => snapshot.MultitenancyEnabled();
}
