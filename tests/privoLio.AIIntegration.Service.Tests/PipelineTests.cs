/*
 * Runs the service in process through WebApplicationFactory against an analysis API running as its
 * own process, and follows uploaded scans through their job states. TokenAuth replaces the licence
 * check. ServiceHost wraps the factory with helpers that post a dataset and poll a job.
 * PipelineFixture starts the API, then posts one CBCT and three OSS datasets back to back, and
 * each test waits only on its own job. RemoteDownTests builds its own host with nothing listening
 * at first, to show that a job waits and then resumes.
 */
using System.IO.Compression;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json.Nodes;
using FellowOakDicom;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using privoLio.AIIntegration.Shared.Job;
using Tests.Common;

namespace privoLio.AIIntegration.Service.Tests;

/// <summary>
/// Begins behind the licence check: the test host hands out a token, since the licensing stand-in
/// refuses every licence. The program's own Auth is what the other tests run through.
/// </summary>
public class TokenAuth : IAuth
{
    /// <summary>
    /// Every licence gets a token valid for one hour, named after the licence, and IsAllowedAsync
    /// allows every licence.
    /// </summary>
    public Task<RemoteApiResult<ApiToken>> GetAuthTokenAsync(string license, bool forEdgeApi) =>
        Task.FromResult(new RemoteApiResult<ApiToken>(true, new ApiToken("token-" + license, DateTime.Now.AddHours(1))));

    public Task<RemoteApiResult<bool>> IsAllowedAsync(string license) => Task.FromResult(new RemoteApiResult<bool>(true, true));

    public bool IsDemo(string license) => false;
}

/// <summary>
/// The service in the test host with the analysis API stand-in at the given port.
/// </summary>
public class ServiceHost : IDisposable
{
    public WebApplicationFactory<Program> Factory { get; }
    public HttpClient Client { get; }

    public ServiceHost(int apiPort)
    {
        // Both API addresses point at the same port, so either route reaches the one API process.
        TestData.Reset(new JsonObject
        {
            ["ProductionApiAddress"] = $"http://127.0.0.1:{apiPort}/",
            ["EdgeApiAddress"] = $"http://127.0.0.1:{apiPort}/"
        });
        Factory = new WebApplicationFactory<Program>().WithWebHostBuilder(builder =>
            builder.ConfigureTestServices(services => services.AddSingleton<IAuth, TokenAuth>()));
        Client = Factory.CreateClient();
    }

    public async Task<int> PostAsync(string kind, string datasetId, string fileName, byte[] content, string jawType = "upper")
    {
        // The dataset id is also sent as the scan id. The license field is fixed, since TokenAuth
        // accepts any value.
        var form = new MultipartFormDataContent
        {
            { new StringContent("LIC-1"), "license" },
            { new StringContent(datasetId), "dataset-id" },
            { new StringContent(datasetId), "scan-id" },
            { new StringContent("Scan " + datasetId), "name" },
            { new StringContent(jawType), "jaw-type" },
            { new ByteArrayContent(content), "file", fileName }
        };
        var response = await Client.PostAsync("Items/" + kind, form);
        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        // The Created body wraps the job in content. Its numeric id is what Items/{id} and fetch
        // use later.
        return (await response.Content.ReadFromJsonAsync<JsonNode>())!["content"]!["id"]!.GetValue<int>();
    }

    public async Task<JsonNode> WaitForJobAsync(int id, Func<JsonNode, bool> done, int seconds = 150)
    {
        JsonNode? job = null;
        // Polls every 500 ms until done accepts the job or the deadline passes. The last job seen
        // goes into the timeout message.
        for (var until = DateTime.UtcNow.AddSeconds(seconds); DateTime.UtcNow < until; await Task.Delay(500))
        {
            job = (await Client.GetFromJsonAsync<JsonNode>($"Items/{id}"))!["content"]!;
            if (done(job)) return job;
        }
        throw new TimeoutException("Job did not get there: " + job?.ToJsonString());
    }

    /// <summary>
    /// The JSON carries the state as its numeric enum value.
    /// </summary>
    public static bool InState(JsonNode job, JobState state) => job["state"]!.GetValue<int>() == (int)state;

    public void Dispose()
    {
        Client.Dispose();
        Factory.Dispose();
    }
}

public sealed class PipelineFixture : IAsyncLifetime
{
    /// <summary>
    /// This is the API process's working folder, so its --store store argument puts uploads under
    /// Store.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("analysis-api").FullName;
    private TestProcess? _api;

    public string Store => Path.Combine(_folder, "store");
    public int ApiPort { get; } = TestProcess.FreePort();
    public ServiceHost Service { get; private set; } = null!;
    public int CbctId { get; private set; }
    public int OssId { get; private set; }
    public int BrokenOssId { get; private set; }
    public int DeletedOssId { get; private set; }

    public async Task InitializeAsync()
    {
        _api = new TestProcess("stubs/AnalysisApi", "AnalysisApi", $"--urls http://127.0.0.1:{ApiPort} --store store", _folder);
        await _api.WaitForPortAsync(ApiPort);
        Service = new ServiceHost(ApiPort);

        // Posted together, so the jobs move through the 10 s status cycles side by side.
        byte[] stl = Encoding.ASCII.GetBytes(TestData.Stl());
        // This upload is a DICOM file sent under a .dcm name, which the CBCT route takes.
        CbctId = await Service.PostAsync("cbct", "cbct-1", "scan.dcm", TestData.Dicom());
        OssId = await Service.PostAsync("oss", "oss-1", "scan.stl", stl);
        // This body is not a mesh, and the error test expects the API to fail its task with code
        // 422.
        BrokenOssId = await Service.PostAsync("oss", "oss-broken", "broken.stl", Encoding.ASCII.GetBytes("no mesh here"));
        // This job is deleted by the delete test. Its lower jaw and own dataset id keep it apart
        // from oss-1.
        DeletedOssId = await Service.PostAsync("oss", "oss-deleted", "deleted.stl", stl, "lower");
    }

    public HttpClient ApiClient()
    {
        var client = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{ApiPort}/") };
        // Calls made straight to the API carry a bearer header. Tests use this client to read
        // tasks and structures on the API side.
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", "test");
        return client;
    }

    public Task DisposeAsync()
    {
        Service?.Dispose();
        _api?.Dispose();
        Directory.Delete(_folder, true);
        return Task.CompletedTask;
    }
}

public class PipelineTests : IClassFixture<PipelineFixture>
{
    private readonly PipelineFixture _pipeline;

    public PipelineTests(PipelineFixture pipeline)
    {
        _pipeline = pipeline;
    }

    /// <summary>
    /// Maps each entry's full path, such as stl/11, to its bytes. A repeated entry name would make
    /// ToDictionary throw.
    /// </summary>
    private static Dictionary<string, byte[]> Entries(byte[] zip)
    {
        using var archive = new ZipArchive(new MemoryStream(zip));
        return archive.Entries.ToDictionary(e => e.FullName, e =>
        {
            using var stream = e.Open();
            var content = new MemoryStream();
            stream.CopyTo(content);
            return content.ToArray();
        });
    }

    [Fact]
    public async Task CbctDatasetIsAnonymisedAnalysedAndFetchedEncrypted()
    {
        // No errorCode on a completed job means it finished without an error.
        var job = await _pipeline.Service.WaitForJobAsync(_pipeline.CbctId, j => ServiceHost.InState(j, JobState.DownloadCompleted));
        Assert.Null(job["errorCode"]);

        // What the stand-in received: the zipped DICOM without the patient's identity.
        string upload = Directory.GetFiles(_pipeline.Store, "*.zip").Single();
        using (var zip = ZipFile.OpenRead(upload))
        {
            var entry = zip.Entries.Single();
            // The entry is extracted next to the zip so fo-dicom can open it from disk.
            entry.ExtractToFile(upload + ".dcm");
        }
        var dicom = await DicomFile.OpenAsync(upload + ".dcm");
        Assert.False(dicom.Dataset.Contains(DicomTag.PatientName));
        Assert.False(dicom.Dataset.Contains(DicomTag.PatientID));
        Assert.False(dicom.Dataset.Contains(DicomTag.InstitutionName));
        // (7FE0,0010) is the DICOM Pixel Data tag, so the image data must survive while the
        // identifying tags are removed.
        Assert.True(dicom.Dataset.Contains(new DicomTag(0x7FE0, 0x0010)));

        var files = Entries(await _pipeline.Service.Client.GetByteArrayAsync($"Items/fetch/{_pipeline.CbctId}"));
        var data = JsonNode.Parse(files["CbctData.json"])!;
        Assert.Equal("cbct-1", data["datasetId"]!.GetValue<string>());
        // The result file records the same remote task id as the job.
        Assert.Equal(job["VelmetorTaskId"]!.GetValue<string>(), data["velmetorTaskId"]!.GetValue<string>());
        Assert.Equal("stand-in", data["apiVersions"]!["buildId"]!.GetValue<string>());
        Assert.Equal(2, data["nerve"]!["nerves"]!.AsArray().Count);
        var stls = data["stls"]!.AsArray();
        Assert.Equal(new[] { "11", "unassigned" }, stls.Select(s => s!["region"]!.GetValue<string>()));
        string toothPath = stls[0]!["path"]!.GetValue<string>();
        using var api = _pipeline.ApiClient();
        byte[] served = await api.GetByteArrayAsync($"cbct/tasks/{job["VelmetorTaskId"]}/structures/11.stl");
        Assert.StartsWith("solid 11_", Encoding.ASCII.GetString(served));
        // The fetched copy must differ from the bytes the API serves, and its length must divide
        // by 16; these are the test's checks for the encrypted form.
        Assert.NotEqual(served, files[toothPath]);
        Assert.Equal(0, files[toothPath].Length % 16);
    }

    [Fact]
    public async Task OssDatasetIsAnalysedAndFetchedEncrypted()
    {
        var job = await _pipeline.Service.WaitForJobAsync(_pipeline.OssId, j => ServiceHost.InState(j, JobState.DownloadCompleted));

        var files = Entries(await _pipeline.Service.Client.GetByteArrayAsync($"Items/fetch/{_pipeline.OssId}"));
        var data = JsonNode.Parse(files["OssData.json"])!;
        Assert.Equal("oss-1", data["scanId"]!.GetValue<string>());
        Assert.Equal("upper", data["jawType"]!.GetValue<string>());
        Assert.Equal(new[] { "11", "21" }, data["stls"]!.AsArray().Select(s => s!["region"]!.GetValue<string>()));
        Assert.Equal("stl/gingiva", data["gingivaPath"]!.GetValue<string>());
        Assert.Equal(3, data["polyline"]!["points"]!.AsArray().Count);
        byte[] uploaded = Encoding.ASCII.GetBytes(TestData.Stl());
        foreach (string path in new[] { "stl/11", "stl/21", "stl/gingiva" })
        {
            Assert.NotEqual(uploaded, files[path]);
            // The expected length is 16 plus the upload rounded up to the next whole 16-byte
            // block. A 100-byte upload gives 16 + (6 + 1) × 16 = 128. An exact multiple such as 96
            // still gains a full block: 16 + 7 × 16 = 128.
            Assert.Equal(16 + (uploaded.Length / 16 + 1) * 16, files[path].Length);
        }
        Assert.NotNull(job["VelmetorTaskId"]);
    }

    [Fact]
    public async Task UploadsThatAreNoDicomOrHaveTheWrongTypeAreRejectedAndNotKept()
    {
        var form = new MultipartFormDataContent
        {
            { new StringContent("LIC-1"), "license" },
            { new StringContent("cbct-fake"), "dataset-id" },
            { new StringContent("Fake"), "name" },
            { new ByteArrayContent(Encoding.ASCII.GetBytes("not a dicom file, but long enough to be read as one")), "file", "fake.dcm" }
        };
        var noDicom = await _pipeline.Service.Client.PostAsync("Items/cbct", form);
        Assert.Equal(HttpStatusCode.BadRequest, noDicom.StatusCode);
        // Besides the 400, the body's status must be 5 for content that does not parse as DICOM.
        Assert.Equal(5, (await noDicom.Content.ReadFromJsonAsync<JsonNode>())!["status"]!.GetValue<int>());

        form = new MultipartFormDataContent
        {
            { new StringContent("LIC-1"), "license" },
            { new StringContent("cbct-png"), "dataset-id" },
            { new StringContent("Png"), "name" },
            { new ByteArrayContent(TestData.Dicom()), "file", "scan.png" }
        };
        var wrongType = await _pipeline.Service.Client.PostAsync("Items/cbct", form);
        // Valid DICOM bytes under a .png name give 500, not 400.
        Assert.Equal(HttpStatusCode.InternalServerError, wrongType.StatusCode);

        var items = await _pipeline.Service.Client.GetFromJsonAsync<JsonNode>("Items/status");
        // Neither rejected upload may leave a job in the status list.
        Assert.DoesNotContain(items!["content"]!.AsArray(), j => j!["datasetId"]!.GetValue<string>() is "cbct-fake" or "cbct-png");
    }

    [Fact]
    public async Task TaskErroredByTheApiEndsInErrorWithItsCodeAndMessage()
    {
        var job = await _pipeline.Service.WaitForJobAsync(_pipeline.BrokenOssId, j => ServiceHost.InState(j, JobState.Error));

        // The API's code and message arrive on the job as strings.
        Assert.Equal("422", job["errorCode"]!.GetValue<string>());
        Assert.Equal("The upload is no STL mesh.", job["errorMessage"]!.GetValue<string>());
    }

    [Fact]
    public async Task DeleteRemovesTheRemoteTaskAndTheLocalFiles()
    {
        // This waits only until the remote task id exists, so the delete hits a task that is still
        // present on the API.
        var job = await _pipeline.Service.WaitForJobAsync(_pipeline.DeletedOssId, j => j["VelmetorTaskId"] != null);
        string taskId = job["VelmetorTaskId"]!.GetValue<string>();
        using var api = _pipeline.ApiClient();
        Assert.Equal(HttpStatusCode.OK, (await api.GetAsync($"oss/tasks/{taskId}")).StatusCode);

        var response = await _pipeline.Service.Client.DeleteAsync($"Items/{_pipeline.DeletedOssId}");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // After the delete, the API answers Gone for the task, the service no longer knows the
        // job, and the job's outbox folder and inbox zip are gone.
        Assert.Equal(HttpStatusCode.Gone, (await api.GetAsync($"oss/tasks/{taskId}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await _pipeline.Service.Client.GetAsync($"Items/{_pipeline.DeletedOssId}")).StatusCode);
        Assert.False(Directory.Exists(Path.Combine(TestData.WorkingPath, "Outbox", _pipeline.DeletedOssId.ToString())));
        Assert.False(File.Exists(Path.Combine(TestData.WorkingPath, "Inbox", _pipeline.DeletedOssId + ".zip")));
    }
}

public class RemoteDownTests
{
    [Fact]
    public async Task JobWaitsWhileTheApiIsDownAndIsUploadedOnceItIsBack()
    {
        // The port is reserved, but nothing is started on it yet, so the service's first upload
        // attempts meet a closed port.
        int port = TestProcess.FreePort();
        string folder = Directory.CreateTempSubdirectory("analysis-api").FullName;
        using var service = new ServiceHost(port);
        int id = await service.PostAsync("oss", "oss-waiting", "scan.stl", Encoding.ASCII.GetBytes(TestData.Stl()));

        // Two status cycles against a closed port: the upload is tried and the job stays waiting.
        await Task.Delay(TimeSpan.FromSeconds(21));
        // The short 5 s wait skips any moment when the job is mid-send. The job must then be back
        // in Waiting with no error code.
        var job = await service.WaitForJobAsync(id, j => !ServiceHost.InState(j, JobState.Sending), 5);
        Assert.True(ServiceHost.InState(job, JobState.Waiting), job.ToJsonString());
        Assert.Null(job["errorCode"]);

        using var api = new TestProcess("stubs/AnalysisApi", "AnalysisApi", $"--urls http://127.0.0.1:{port} --store store", folder);
        await api.WaitForPortAsync(port);
        // The API now listens on the same port, so a later cycle uploads the job. 40 s spans
        // several 10 s cycles.
        job = await service.WaitForJobAsync(id, j => ServiceHost.InState(j, JobState.Processing), 40);
        Assert.NotNull(job["VelmetorTaskId"]);
        Directory.Delete(folder, true);
    }
}
