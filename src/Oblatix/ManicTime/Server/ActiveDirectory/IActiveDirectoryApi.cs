namespace Oblatix.ManicTime.Server.ActiveDirectory;

/// <summary>
/// Directory access; registered on Windows only.
/// </summary>
public interface IActiveDirectoryApi;
