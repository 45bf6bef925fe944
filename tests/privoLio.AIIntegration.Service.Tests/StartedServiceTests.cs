/*
 * Starts the service as its own process, together with a licensing server and an update server
 * that run as HTTPS processes in one shared temporary folder, and tests the service over HTTPS.
 * TestData.Reset sets their addresses and a one-second update due time. InstallPreset adds a
 * database with a preset CBCT job before the service starts. The service chooses its own port, so
 * the fixture reads it from the config the service writes and then waits for it to listen. All
 * tests share this process and its preset job, and the edit test resets the regions it changes.
 */
using System.IO.Compression;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Tests.Common;

namespace privoLio.AIIntegration.Service.Tests;

/// <summary>
/// The service started as a user starts it (--console), with a preset database to import and the
/// licensing stand-in, which refuses every licence.
/// </summary>
public sealed class StartedServiceFixture : IAsyncLifetime
{
    private readonly string _folder = Directory.CreateTempSubdirectory("ai-service").FullName;
    private TestProcess? _licensing;
    private TestProcess? _updateServer;
    private TestProcess? _service;

    public string Folder => _folder;
    public int Port { get; private set; }
    public HttpClient Client { get; private set; } = null!;

    public async Task InitializeAsync()
    {
        int licensingPort = TestProcess.FreePort();
        // Both servers get the same certificate file name in the shared folder, and the service
        // gets that file's full path through SSL_CERT_FILE.
        _licensing = new TestProcess("stubs/LicensingServer", "LicensingServer", $"--urls https://127.0.0.1:{licensingPort} --cert stub-cert.pem", _folder);
        await _licensing.WaitForPortAsync(licensingPort);

        int updatePort = TestProcess.FreePort();
        Directory.CreateDirectory(Path.Combine(_folder, "offered", "PAPIService"));
        File.WriteAllText(Path.Combine(_folder, "offered", "PAPIService", "ai-service-setup-9.0.exe"), "offered update");
        _updateServer = new TestProcess("stubs/UpdateServer", "UpdateServer", $"--urls https://127.0.0.1:{updatePort} --updates offered --cert stub-cert.pem", _folder);
        await _updateServer.WaitForPortAsync(updatePort);

        TestData.Reset(new JsonObject
        {
            ["AuthServiceAddress"] = $"https://localhost:{licensingPort}/Velmetor/VelmetorWebService2.asmx",
            ["AuthServiceEdgeAddress"] = $"https://localhost:{licensingPort}/Velmetor/VelmetorWebServiceEdge.asmx",
            ["ProductionApiAddress"] = $"http://127.0.0.1:{TestProcess.FreePort()}/"
        }, new JsonObject
        {
            ["DueTime"] = "00:00:01",
            ["ServerAddress"] = $"https://localhost:{updatePort}/OnlineUpdate/OnlineUpdateWebService.asmx"
        });
        TestData.InstallPreset();

        _service = new TestProcess("privoLio.AIIntegration.Service", "privoLio.AIIntegration.Service", "--console", _folder,
            new Dictionary<string, string> { ["SSL_CERT_FILE"] = Path.Combine(_folder, "stub-cert.pem") });
        // Polls for up to 100 × 200 ms = 20 s for the service to write its chosen port into the
        // config. A read that fails while the file is missing or half written is ignored, leaving
        // Port at 0 so the loop tries again.
        for (int i = 0; i < 100 && Port == 0; i++)
        {
            await Task.Delay(200);
            try { Port = TestData.Config()["Port"]?["ChosenPort"]?.GetValue<int>() ?? 0; } catch (Exception) { }
        }
        await _service.WaitForPortAsync(Port);

        // The status app accepts exactly this certificate; the tests do the same.
        var handler = new HttpClientHandler { ServerCertificateCustomValidationCallback = (_, cert, _, _) => cert!.Subject == "CN=localhost" && cert.Issuer == "CN=localhost" };
        Client = new HttpClient(handler) { BaseAddress = new Uri($"https://127.0.0.1:{Port}/") };
    }

    public Task DisposeAsync()
    {
        Client?.Dispose();
        _service?.Dispose();
        _licensing?.Dispose();
        _updateServer?.Dispose();
        Directory.Delete(_folder, true);
        return Task.CompletedTask;
    }
}

public class StartedServiceTests : IClassFixture<StartedServiceFixture>
{
    private readonly StartedServiceFixture _service;

    public StartedServiceTests(StartedServiceFixture service)
    {
        _service = service;
    }

    private async Task<JsonNode> PresetJob()
    {
        var items = await _service.Client.GetFromJsonAsync<JsonNode>("Items");
        // Single throws unless exactly one CBCT job carries the preset dataset id.
        return items!["content"]!["cbctItems"]!.AsArray().Single(j => j!["datasetId"]!.GetValue<string>() == TestData.PresetDatasetId)!;
    }

    private static MultipartFormDataContent Form(Dictionary<string, string> fields, string fileName, byte[] content)
    {
        var form = new MultipartFormDataContent();
        // Each field becomes a named text part, and the file is added last under the name "file".
        foreach (var field in fields) form.Add(new StringContent(field.Value), field.Key);
        form.Add(new ByteArrayContent(content), "file", fileName);
        return form;
    }

    [Fact]
    public async Task StartUpWritesSettingsAndDatabaseAndServesHttpsOnThatPort()
    {
        var version = await _service.Client.GetFromJsonAsync<JsonNode>("Version");

        // The reported version must equal the LastServiceVersion the service wrote to its config
        // at start.
        Assert.Equal("1.0.0.0", version!["version"]!.GetValue<string>());
        var config = TestData.Config();
        Assert.Equal(_service.Port, config["Port"]!["ChosenPort"]!.GetValue<int>());
        Assert.Equal("1.0.0.0", config["SystemInfo"]!["LastServiceVersion"]!.GetValue<string>());
        // The config records the data folder, and the service created the database and the Inbox
        // folder inside it.
        Assert.Equal(TestData.WorkingPath, config["Item"]!["DataDirectory"]!.GetValue<string>());
        Assert.True(File.Exists(Path.Combine(TestData.WorkingPath, "ItemContext.db")));
        Assert.True(Directory.Exists(Path.Combine(TestData.WorkingPath, "Inbox")));
    }

    [Fact]
    public async Task PresetJobsAreImportedAndServed()
    {
        var job = await PresetJob();
        int id = job["id"]!.GetValue<int>();

        var status = await _service.Client.GetFromJsonAsync<JsonNode>("Items/status");
        // The envelope's status must be 1, and its list must include the preset job.
        Assert.Equal(1, status!["status"]!.GetValue<int>());
        Assert.Contains(status["content"]!.AsArray(), j => j!["id"]!.GetValue<int>() == id);
        var single = await _service.Client.GetFromJsonAsync<JsonNode>($"Items/{id}");
        Assert.Equal("preset-task", single!["content"]!["VelmetorTaskId"]!.GetValue<string>());
        var fetched = TestData.ReadZipJson(await _service.Client.GetByteArrayAsync($"Items/fetch/{id}"), "CbctData.json");
        Assert.Equal(TestData.PresetDatasetId, fetched["datasetId"]!.GetValue<string>());
        // The import lists the preset dataset id as protected in the config.
        Assert.Contains(TestData.PresetDatasetId, TestData.Config()["Item"]!["ProtectedDatasetIds"]!.AsArray().Select(x => x!.GetValue<string>()));

        // An unknown id gives 404 both for the job and for its result.
        Assert.Equal(HttpStatusCode.NotFound, (await _service.Client.GetAsync("Items/9999")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await _service.Client.GetAsync("Items/fetch/9999")).StatusCode);
    }

    [Fact]
    public async Task RegionEditsAndResetRewriteTheResultZip()
    {
        int id = (await PresetJob())["id"]!.GetValue<int>();
        // Region 11 is renamed to 12 and region 21 is removed. The result zip keeps the original
        // region and adds regionCorrected, with "removed" for a removal.
        var edit = new JsonObject
        {
            ["DatasetId"] = TestData.PresetDatasetId,
            ["Modifications"] = new JsonArray(new JsonObject { ["Original"] = "11", ["New"] = "12" }),
            ["Removals"] = new JsonArray(new JsonObject { ["Region"] = "21" })
        };

        var response = await _service.Client.PatchAsJsonAsync("Items/editCbctRegions", edit);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // The rewritten zip is polled for until the first stl shows the new region.
        var stls = await WaitForStls(id, s => s[0]!["regionCorrected"]?.GetValue<string>() == "12");
        Assert.Equal("removed", stls[1]!["regionCorrected"]!.GetValue<string>());
        Assert.Equal("11", stls[0]!["region"]!.GetValue<string>());

        // The reset clears regionCorrected on both stls, which returns the preset job to its
        // original state for the other tests.
        response = await _service.Client.PatchAsync($"Items/resetCbctRegions/{TestData.PresetDatasetId}", null);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        stls = await WaitForStls(id, s => s[0]!["regionCorrected"] == null);
        Assert.Null(stls[1]!["regionCorrected"]);

        edit["DatasetId"] = "unknown";
        // The same edit under an unknown dataset id gives 404.
        Assert.Equal(HttpStatusCode.NotFound, (await _service.Client.PatchAsJsonAsync("Items/editCbctRegions", edit)).StatusCode);
    }

    private async Task<JsonArray> WaitForStls(int id, Func<JsonArray, bool> done)
    {
        JsonArray stls = new();
        // Tries up to 50 times at 200 ms, about 10 s. A failed response is retried, not thrown.
        for (int i = 0; i < 50; i++)
        {
            var response = await _service.Client.GetAsync($"Items/fetch/{id}");
            if (response.IsSuccessStatusCode)
            {
                stls = TestData.ReadZipJson(await response.Content.ReadAsByteArrayAsync(), "CbctData.json")["stls"]!.AsArray();
                if (done(stls)) return stls;
            }
            await Task.Delay(200);
        }
        throw new TimeoutException("The result zip was not rewritten: " + stls.ToJsonString());
    }

    [Fact]
    public async Task OnlineUpdateDownloadsTheOfferedFile()
    {
        string downloaded = Path.Combine(_service.Folder, "updates", "ai-service-setup-9.0.exe");
        // The update server offers this file. It is polled for up to 20 s until it exists and is
        // non-empty.
        for (int i = 0; i < 100 && !(File.Exists(downloaded) && new FileInfo(downloaded).Length > 0); i++)
        {
            await Task.Delay(200);
        }
        Assert.Equal("offered update", File.ReadAllText(downloaded));
    }

    [Fact]
    public async Task LicenseCheckRejectsAnEmptyLicenceAndReportsARefusal()
    {
        // An empty licence is a bad request. A non-empty one that the licensing server refuses
        // gives 200 with content false.
        var empty = await _service.Client.PostAsJsonAsync("LicenseCheck", new { License = "" });
        Assert.Equal(HttpStatusCode.BadRequest, empty.StatusCode);

        var refused = await _service.Client.PostAsJsonAsync("LicenseCheck", new { License = "LIC-1234" });
        Assert.Equal(HttpStatusCode.OK, refused.StatusCode);
        Assert.False((await refused.Content.ReadFromJsonAsync<JsonNode>())!["content"]!.GetValue<bool>());
    }

    [Fact]
    public async Task UploadsAreCheckedBeforeTheLicenceAndRefusedByIt()
    {
        var cbct = new Dictionary<string, string> { ["license"] = "LIC-1234", ["dataset-id"] = "new-cbct", ["name"] = "Scan" };
        var oss = new Dictionary<string, string> { ["license"] = "LIC-1234", ["dataset-id"] = "new-oss", ["scan-id"] = "scan-1", ["name"] = "Scan", ["jaw-type"] = "upper" };
        byte[] dicom = TestData.Dicom();
        byte[] stl = System.Text.Encoding.ASCII.GetBytes(TestData.Stl());

        // A missing name, the jaw type "both" and an existing dataset id must each be refused with
        // 400 or 409 before the licence is asked, since the same licence later yields 401.
        var noName = await _service.Client.PostAsync("Items/cbct", Form(cbct.Where(f => f.Key != "name").ToDictionary(), "a.dcm", dicom));
        Assert.Equal(HttpStatusCode.BadRequest, noName.StatusCode);
        var wrongJaw = await _service.Client.PostAsync("Items/oss", Form(new(oss) { ["jaw-type"] = "both" }, "a.stl", stl));
        Assert.Equal(HttpStatusCode.BadRequest, wrongJaw.StatusCode);
        var existing = await _service.Client.PostAsync("Items/cbct", Form(new(cbct) { ["dataset-id"] = TestData.PresetDatasetId }, "a.dcm", dicom));
        Assert.Equal(HttpStatusCode.Conflict, existing.StatusCode);
        // The conflict body returns the existing job for that dataset id.
        Assert.Equal(TestData.PresetDatasetId, (await existing.Content.ReadFromJsonAsync<JsonNode>())!["content"]!["datasetId"]!.GetValue<string>());

        // Forms that pass every check reach the licence check, which refuses LIC-1234 with 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await _service.Client.PostAsync("Items/cbct", Form(cbct, "a.dcm", dicom))).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await _service.Client.PostAsync("Items/oss", Form(oss, "a.stl", stl))).StatusCode);
        var items = await _service.Client.GetFromJsonAsync<JsonNode>("Items/status");
        // Only the preset job remains, so none of these uploads created a job.
        Assert.Single(items!["content"]!.AsArray());
    }
}
