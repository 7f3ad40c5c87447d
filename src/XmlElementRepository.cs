/*
 * Stores ASP.NET Core data protection key elements as encrypted XML files in a DataProtectionKeys
 * folder under the configured data directory. StoreElement checks the name, creates the folder on
 * demand and writes the element encrypted through AesCryptoHelper. GetAllElements decrypts each
 * top-level .xml file there and skips any that fail. Both methods resolve the folder from settings
 * on each call.
 */
using Oblatix.ManicTime.Server.Authentication.ManicTime;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Microsoft.AspNetCore.DataProtection.Repositories;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

internal class XmlElementRepository(IGlobalAppSettingsSnapshot appSettings, ILoggerFactory loggerFactory) : IXmlRepository
{
    private readonly IGlobalAppSettingsSnapshot _appSettings = appSettings;
    private readonly ILogger _logger = loggerFactory.CreateLogger<ManicTimeAuthenticationModule>();

    public IReadOnlyCollection<XElement> GetAllElements()
    {
        var dataProtectionKeysDir = GetDataProtectionKeysDir();

        // No folder yet means no keys: an empty list, not an error.
        if (dataProtectionKeysDir.Exists == false)
        {
            return Array.Empty<XElement>();
        }

        var files = dataProtectionKeysDir.EnumerateFileSystemInfos("*.xml", SearchOption.TopDirectoryOnly);

        // Files that fail to read come back as null and are left out, so one bad file does not
        // stop the others loading.
        return [.. files.Select(ReadKeyFromFile).Where(element => element != null).Cast<XElement>()];
    }

    public void StoreElement(XElement element, string friendlyName)
    {
        if (element == null)
            throw new ArgumentNullException(nameof(element));

        // A null or empty name, or one with any character outside IsAllowedNameChar, throws; e.g.
        // "key-1.0" is written as key-1.0.xml, while "key 1" is rejected for its space.
        if (string.IsNullOrEmpty(friendlyName) == false && friendlyName.All(IsAllowedNameChar))
        {
            var dataProtectionKeysDir = GetDataProtectionKeysDir();

            if (dataProtectionKeysDir.Exists == false)
            {
                dataProtectionKeysDir.Create();
            }

            var filePath = Path.Combine(dataProtectionKeysDir.FullName, friendlyName + ".xml");

            _logger.LogInformation($"Storing {friendlyName} to file {filePath}");

            // An existing file with the same name is overwritten.
            File.WriteAllBytes(filePath, AesCryptoHelper.EncryptXml(element));
        }
        else
        {
            throw new InvalidOperationException($"The name '{friendlyName}' is not valid.");
        }
    }

    /// <summary>
    /// Any read or decrypt failure leaves the file in place, so it is read again next time.
    /// </summary>
    private XElement? ReadKeyFromFile(FileSystemInfo fileSystemInfo)
    {
        try
        {
            return AesCryptoHelper.DecryptXml(File.ReadAllBytes(fileSystemInfo.FullName));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"Error reading XElement in ManicTimeDataProtectionKeyRepository from file {fileSystemInfo.FullName}");

            return null;
        }
    }

    private static bool IsAllowedNameChar(char value)
    {
        // ASCII letters and digits, dot and hyphen only; other Unicode letters are rejected.
        return value is >= 'A' and <= 'Z' or >= 'a' and <= 'z' or >= '0' and <= '9' or '.' or '-';
    }

    private DirectoryInfo GetDataProtectionKeysDir()
    {
        return new DirectoryInfo(Path.Combine(_appSettings.DataDir(), "DataProtectionKeys"));
    }
}
