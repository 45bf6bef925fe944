/*
 * Tests DefaultSettings against a config.json in a temp folder that Dispose deletes. It covers
 * creating defaults and keeping saved changes, archiving a broken file, and adding missing
 * sections. It also covers ignoring unregistered section types, rewriting sections on a newer
 * version, and splitting the old nested "Settings" layout. Load registers the given section
 * objects and version, then calls LoadOrCreate; GetSection before LoadOrCreate throws.
 */
using System.Text.Json.Nodes;
using privoLio.ServicesShared;

namespace privoLio.ServicesShared.Tests;

public class DefaultSettingsTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new class instance for each test, so each test gets its own empty folder.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("settings").FullName;
    private string File => Path.Combine(_folder, "config.json");

    public void Dispose() => Directory.Delete(_folder, true);

    private DefaultSettings Load(int version = 0, params object[] sections)
    {
        // With no sections passed, the defaults are PortConfiguration and ItemOptions.
        var settings = new DefaultSettings(File, sections.Length > 0 ? sections : new object[] { new PortConfiguration(), new ItemOptions() }, version);
        settings.LoadOrCreate();
        return settings;
    }

    private JsonNode Stored() => JsonNode.Parse(System.IO.File.ReadAllText(File))!;

    [Fact]
    public void CreatesFileWithDefaultSectionsAndKeepsSavedChanges()
    {
        var settings = Load();
        Assert.True(settings.Initialized);
        Assert.Equal("dynamic", Stored()["Port"]!["Modus"]!.GetValue<string>());

        var port = settings.GetSection<PortConfiguration>()!;
        port.Modus = "hybrid";
        port.ChosenPort = 20333;
        settings.OverrideSectionAndSave(port);

        var reloaded = Load().GetSection<PortConfiguration>()!;
        Assert.Equal("hybrid", reloaded.Modus);
        Assert.Equal(20333, reloaded.ChosenPort);
    }

    [Fact]
    public void BrokenFileIsArchivedAndRecreated()
    {
        System.IO.File.WriteAllText(File, "{ not json");

        var settings = Load();

        Assert.NotNull(settings.GetSection<PortConfiguration>());
        // The broken file is kept as the only other file in the folder. Its name is config.json
        // plus a suffix, and its content is unchanged.
        var archived = Assert.Single(Directory.GetFiles(_folder), f => f != File);
        Assert.StartsWith(File + ".", archived);
        Assert.Equal("{ not json", System.IO.File.ReadAllText(archived));
    }

    [Fact]
    public void MissingSectionsAreAddedWithoutTouchingExistingOnes()
    {
        System.IO.File.WriteAllText(File, """{ "Port": { "Modus": "hybrid", "ChosenPort": 20500 } }""");

        var settings = Load();

        Assert.Equal(20500, settings.GetSection<PortConfiguration>()!.ChosenPort);
        // The file had no Item section, so KeepResultForDays comes from the ItemOptions default of
        // 30.
        Assert.Equal(30, Stored()["Item"]!["KeepResultForDays"]!.GetValue<int>());
    }

    [Fact]
    public void UnknownSectionIsNotSaved()
    {
        var settings = Load();
        // ExportConfiguration is not among the registered sections, so it is neither written nor
        // returned.
        settings.OverrideSectionAndSave(new ExportConfiguration { Path = "/x" });
        Assert.Null(Stored()["Export"]);
        Assert.Null(settings.GetSection<ExportConfiguration>());
    }

    [Fact]
    public void NewerVersionRewritesSectionsAndStoresVersion()
    {
        System.IO.File.WriteAllText(File, """{ "Port": { "Modus": "hybrid", "Obsolete": 1 }, "SettingsInfo": { "Version": 1 } }""");

        // The stored version 1 is older than 2. Port is rewritten from the typed object:
        // "Obsolete" is dropped, Modus is kept, and ChosenPort gets its default of 0.
        Load(2);

        var stored = Stored();
        Assert.Equal(2, stored["SettingsInfo"]!["Version"]!.GetValue<int>());
        Assert.Null(stored["Port"]!["Obsolete"]);
        Assert.Equal("hybrid", stored["Port"]!["Modus"]!.GetValue<string>());
        Assert.Equal(0, stored["Port"]!["ChosenPort"]!.GetValue<int>());
    }

    [Fact]
    public void SameVersionKeepsUnknownProperties()
    {
        System.IO.File.WriteAllText(File, """{ "Port": { "Modus": "hybrid", "Obsolete": 1 }, "SettingsInfo": { "Version": 2 } }""");

        Load(2);

        // At an equal version the section is left as stored, so unknown properties survive.
        Assert.Equal(1, Stored()["Port"]!["Obsolete"]!.GetValue<int>());
    }

    [Fact]
    public void OldSettingsLayoutIsSplitIntoSections()
    {
        System.IO.File.WriteAllText(File, """
        { "Settings": {
            "Port": { "Modus": "hybrid", "ChosenPort": 20111 },
            "MDNS": { "Enabled": false, "Name": "host", "Type": "t" },
            "Export": { "Path": "/data/export" },
            "SystemInfo": { "LastServiceVersion": "1.0.2.21" } } }
        """);

        // No ExportConfiguration is registered. The old Export.Path still lands in
        // ItemOptions.DataDirectory, and the "Settings" wrapper is removed from the file.
        var settings = Load(0, new PortConfiguration(), new MDNSConfiguration(), new SystemInfo(), new ItemOptions());

        var stored = Stored();
        Assert.Null(stored["Settings"]);
        Assert.Equal(20111, settings.GetSection<PortConfiguration>()!.ChosenPort);
        Assert.False(settings.GetSection<MDNSConfiguration>()!.Enabled);
        Assert.Equal("1.0.2.21", settings.GetSection<SystemInfo>()!.LastServiceVersion);
        Assert.Equal("/data/export", settings.GetSection<ItemOptions>()!.DataDirectory);
    }

    [Fact]
    public void UseBeforeLoadThrows()
    {
        var settings = new DefaultSettings(File, new object[] { new PortConfiguration() });
        Assert.Throws<InvalidOperationException>(() => settings.GetSection<PortConfiguration>());
    }
}
