/*
 * Builds the on-disk state the AI service tests start from, under one fixed folder in the common
 * application data directory. Reset deletes that folder and writes a config.json with mDNS off and
 * online update off unless given. InstallPreset then adds a preset SQLite database with one job
 * and its result zip. The class also supplies payloads: a small DICOM file and an ASCII STL.
 * Because every test shares that one folder, the assembly attribute runs tests one at a time, and
 * Reset must come before InstallPreset.
 */
using System.IO.Compression;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using privoLio.AIIntegration.Service.Models;
using privoLio.AIIntegration.Shared.Job;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace privoLio.AIIntegration.Service.Tests;

/// <summary>
/// The service's data folder and the files the tests put there before a start.
/// </summary>
public static class TestData
{
    public static string WorkingPath { get; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "privoLio", "AIServiceData");
    public static string ConfigFile => Path.Combine(WorkingPath, "config.json");
    public const string PresetDatasetId = "preset-cbct";

    /// <summary>Empties the data folder and writes a config.json with the given Endpoint and OnlineUpdate settings.</summary>
    public static void Reset(JsonObject endpoint, JsonObject? onlineUpdate = null)
    {
        // Pooled SQLite connections can keep PresetItemContext.db open, which would make the
        // recursive delete fail.
        SqliteConnection.ClearAllPools();
        if (Directory.Exists(WorkingPath))
        {
            Directory.Delete(WorkingPath, true);
        }
        Directory.CreateDirectory(WorkingPath);
        var config = new JsonObject
        {
            ["MDNS"] = new JsonObject { ["Enabled"] = false },
            ["OnlineUpdate"] = onlineUpdate ?? new JsonObject { ["Enabled"] = false },
            ["Endpoint"] = endpoint
        };
        File.WriteAllText(ConfigFile, config.ToJsonString());
    }

    public static JsonNode Config() => JsonNode.Parse(File.ReadAllText(ConfigFile))!;

    /// <summary>A preset database with one completed CBCT job and its result zip in Presets/.</summary>
    public static void InstallPreset()
    {
        var options = new DbContextOptionsBuilder<PresetItemContext>().UseSqlite("Filename=" + Path.Combine(WorkingPath, "PresetItemContext.db")).Options;
        int id;
        using (var context = new PresetItemContext(options))
        {
            context.Database.EnsureCreated();
            var job = new CbctJob { DatasetId = PresetDatasetId, Name = "Preset", State = JobState.Completed, Created = DateTime.Now, TaskId = "preset-task" };
            context.CbctItems.Add(job);
            context.SaveChanges();
            // SaveChanges fills in the generated Id, and the zip is named after it; on a fresh
            // database the first row is normally Id 1, giving Presets/1.zip.
            id = job.Id;
        }
        // Clears the pools again so no connection keeps the new database file open for the service
        // that starts next.
        SqliteConnection.ClearAllPools();
        Directory.CreateDirectory(Path.Combine(WorkingPath, "Presets"));
        File.WriteAllBytes(Path.Combine(WorkingPath, "Presets", id + ".zip"), CbctResultZip());
    }

    private static byte[] CbctResultZip()
    {
        // The JSON lists STL paths for regions 11 and 21, but the archive holds only the entry for
        // 11.
        var data = new JsonObject
        {
            ["itemId"] = 1,
            ["datasetId"] = PresetDatasetId,
            ["stls"] = new JsonArray(
                new JsonObject { ["label"] = "tooth", ["region"] = "11", ["path"] = "stl/tooth/11" },
                new JsonObject { ["label"] = "tooth", ["region"] = "21", ["path"] = "stl/tooth/21" })
        };
        var stream = new MemoryStream();
        // leaveOpen keeps the MemoryStream usable after the archive is disposed. Disposing writes
        // the zip's central directory, so ToArray must run after this block.
        using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
        {
            using (var writer = new StreamWriter(zip.CreateEntry("CbctData.json").Open()))
                writer.Write(data.ToJsonString());
            using (var writer = new StreamWriter(zip.CreateEntry("stl/tooth/11").Open()))
                writer.Write("encrypted 11");
        }
        return stream.ToArray();
    }

    /// <summary>
    /// GetEntry returns null for a missing name, so an absent entry fails here with a
    /// NullReferenceException.
    /// </summary>
    public static JsonNode ReadZipJson(byte[] zip, string entry)
    {
        using var archive = new ZipArchive(new MemoryStream(zip));
        using var reader = new StreamReader(archive.GetEntry(entry)!.Open());
        return JsonNode.Parse(reader.ReadToEnd())!;
    }

    /// <summary>A DICOM Part 10 file (explicit VR little endian) with patient-identifying tags.</summary>
    public static byte[] Dicom()
    {
        // The meta group is built apart from the file because its byte length must be written
        // first, as the (0002,0000) group length element.
        var meta = new MemoryStream();
        Element(meta, 0x0002, 0x0001, "OB", new byte[] { 0, 1 });
        Element(meta, 0x0002, 0x0002, "UI", Text("1.2.840.10008.5.1.4.1.1.2\0"));
        Element(meta, 0x0002, 0x0003, "UI", Text("1.2.3.4.5.6\0"));
        Element(meta, 0x0002, 0x0010, "UI", Text("1.2.840.10008.1.2.1\0"));
        var file = new MemoryStream();
        // DICOM Part 10 layout: a 128-byte zero preamble, then the "DICM" marker, then the meta
        // group.
        file.Write(new byte[128]);
        file.Write("DICM"u8);
        Element(file, 0x0002, 0x0000, "UL", BitConverter.GetBytes((uint)meta.Length));
        meta.WriteTo(file);
        // The dataset follows the meta group. The 0010 group elements carry the patient name, ID
        // and birth date that make the file identifying.
        Element(file, 0x0008, 0x0060, "CS", Text("CT"));
        Element(file, 0x0008, 0x0080, "LO", Text("Clinic X"));
        Element(file, 0x0010, 0x0010, "PN", Text("Doe^John"));
        Element(file, 0x0010, 0x0020, "LO", Text("ID-4711 "));
        Element(file, 0x0010, 0x0030, "DA", Text("19700101"));
        Element(file, 0x0028, 0x0010, "US", BitConverter.GetBytes((ushort)2));
        Element(file, 0x7FE0, 0x0010, "OW", new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 });
        return file.ToArray();
    }

    public static string Stl() => "solid scan\nfacet normal 0 0 1\nouter loop\nvertex 0 0 0\nvertex 1 0 0\nvertex 0 1 0\nendloop\nendfacet\nendsolid scan\n";

    /// <summary>
    /// DICOM values must have even length, so odd strings get a trailing space. "1.2.3.4.5.6\0" has
    /// 12 characters and stays as it is, while a 3-character value would grow to 4.
    /// </summary>
    private static byte[] Text(string value) => Encoding.ASCII.GetBytes(value.Length % 2 == 0 ? value : value + " ");

    /// <summary>
    /// Writes one explicit VR element. BinaryWriter writes little endian: group, element, the two
    /// VR letters, then a length. For OB and OW the length is two reserved zero bytes plus a 32-bit
    /// length; other VRs use a 16-bit length. The writer is not disposed, so the stream stays open
    /// for the next element.
    /// </summary>
    private static void Element(Stream stream, ushort group, ushort element, string vr, byte[] value)
    {
        var writer = new BinaryWriter(stream);
        writer.Write(group);
        writer.Write(element);
        writer.Write(Encoding.ASCII.GetBytes(vr));
        if (vr is "OB" or "OW")
        {
            writer.Write((ushort)0);
            writer.Write((uint)value.Length);
        }
        else
        {
            writer.Write((ushort)value.Length);
        }
        writer.Write(value);
    }
}
