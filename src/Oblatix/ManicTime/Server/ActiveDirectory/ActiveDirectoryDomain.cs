/*
 * Holds the name of an Active Directory domain as an immutable value.
 */
namespace Oblatix.ManicTime.Server.ActiveDirectory;

public record ActiveDirectoryDomain(string Name);
