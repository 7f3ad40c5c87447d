/*
 * Starts servers on temporary data directories to check data protection. A payload protected by
 * one server is unprotected by a second server started on the same directory. Key files on disk
 * cannot be read as XML, a key file that cannot be read is skipped but left in place, and key
 * names that would leave the keys folder are refused.
 */
using System.Xml;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.DataProtection.KeyManagement;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Server.Tests;

public class DataProtectionTests
{
    [Fact]
    public async Task Protected_payload_survives_a_restart_and_key_files_are_encrypted()
    {
        string protectedPayload, dataDir;
        // The first server is disposed at the end of this block, before the second one starts,
        // which simulates a restart.
        await using (var first = new ServerFactory())
        {
            dataDir = first.DataDir;
            protectedPayload = first.Services.GetRequiredService<IDataProtectionProvider>().CreateProtector("tests").Protect("payload");
        }

        var keyFile = Assert.Single(Directory.GetFiles(Path.Combine(dataDir, "DataProtectionKeys"), "*.xml"));
        // A stored key fails to load as plain XML.
        Assert.ThrowsAny<XmlException>(() => new XmlDocument().Load(keyFile));

        await using var second = new ServerFactory(dataDir);
        var payload = second.Services.GetRequiredService<IDataProtectionProvider>().CreateProtector("tests").Unprotect(protectedPayload);

        Assert.Equal("payload", payload);
    }

    [Fact]
    public async Task Unreadable_key_file_is_skipped_and_kept()
    {
        await using var factory = new ServerFactory();
        var keysDir = Directory.CreateDirectory(Path.Combine(factory.DataDir, "DataProtectionKeys"));
        var unreadable = Path.Combine(keysDir.FullName, "key-broken.xml");
        await File.WriteAllTextAsync(unreadable, "<key>not encrypted</key>");
        var repository = factory.Services.GetRequiredService<IOptions<KeyManagementOptions>>().Value.XmlRepository!;

        // Exactly one element comes back, so the plain-text file is not among those read.
        Assert.Single(repository.GetAllElements());
        Assert.True(File.Exists(unreadable));
    }

    [Fact]
    public async Task Key_names_that_could_leave_the_folder_are_refused()
    {
        await using var factory = new ServerFactory();
        var repository = factory.Services.GetRequiredService<IOptions<KeyManagementOptions>>().Value.XmlRepository!;

        // A name of "../key" would point outside the keys folder, so StoreElement throws.
        Assert.Throws<InvalidOperationException>(() => repository.StoreElement(new System.Xml.Linq.XElement("key"), "../key"));
    }
}
