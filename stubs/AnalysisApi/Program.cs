// Stand-in for the remote analysis REST API (production and edge alike), written from 001's
// VelmetorApiClient and answering only the routes it calls. Tasks live in memory; uploads are stored
// in the --store folder. Each poll of a task moves it one step: pre_processing, processing, then
// completed, or errored when the upload holds no DICOM file (CBCT) or no STL mesh (OSS). Results are
// computed from the upload. Every route but /health and /version wants a bearer token.
// Start: dotnet AnalysisApi.dll --urls http://127.0.0.1:PORT --store FOLDER
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

var builder = WebApplication.CreateBuilder(args);
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower);
var app = builder.Build();
string store = Path.GetFullPath(app.Configuration["store"] ?? "analysis-store");
Directory.CreateDirectory(store);
var tasks = new ConcurrentDictionary<string, AnalysisTask>();

app.Use(async (context, next) =>
{
    string path = context.Request.Path.Value ?? "";
    string? authorization = context.Request.Headers.Authorization;
    if (path != "/health" && path != "/version" && !(authorization?.StartsWith("Bearer ") == true && authorization.Length > 7))
    {
        context.Response.StatusCode = StatusCodes.Status401Unauthorized;
        return;
    }
    await next();
});

app.MapGet("/health", () => Results.Ok(new { status = "ok" }));
app.MapGet("/version", () => Results.Ok(new { ApiBuildId = "stand-in", ApiCalVer = "2026.12", Cbct = "stand-in-cbct", Oss = "stand-in-oss" }));

app.MapGet("/{kind}/tasks", (string kind) =>
    Results.Ok(new { Tasks = tasks.Values.Where(t => t.Kind == kind && !t.Deleted).Select(t => t.View()) }));

app.MapPost("/{kind}/tasks", async (string kind, HttpRequest request) =>
{
    if (kind != "cbct" && kind != "oss" || !request.HasFormContentType)
    {
        return Results.BadRequest();
    }
    var form = await request.ReadFormAsync();
    var file = form.Files.GetFile("file");
    if (file == null)
    {
        return Results.BadRequest();
    }
    var task = new AnalysisTask(Guid.NewGuid().ToString("N"), kind, Path.Combine(store, Guid.NewGuid().ToString("N") + "_" + Path.GetFileName(file.FileName)), form["jaw_type"].ToString());
    await using (var stored = File.Create(task.Upload))
    {
        await file.CopyToAsync(stored);
    }
    tasks[task.Id] = task;
    return Results.Created($"/{kind}/tasks/{task.Id}", task.View());
});

app.MapGet("/{kind}/tasks/{id}", (string kind, string id) =>
    Find(kind, id, out var task) ?? Results.Ok(task!.Poll()));

app.MapDelete("/{kind}/tasks/{id}", (string kind, string id) =>
{
    var error = Find(kind, id, out var task);
    if (error != null) return error;
    task!.Deleted = true;
    return Results.NoContent();
});

app.MapGet("/{kind}/tasks/{id}/structures/{name}", (string kind, string id, string name) =>
{
    var error = Find(kind, id, out var task);
    if (error != null) return error;
    return task!.Files.TryGetValue(name, out var content) ? Results.File(content, "model/stl") : Results.NotFound();
});

app.MapGet("/oss/tasks/{id}/gingiva", (string id) =>
    Find("oss", id, out var task) ?? (task!.Files.TryGetValue("gingiva", out var content) ? Results.File(content, "model/stl") : Results.NotFound()));

app.MapGet("/oss/tasks/{id}/polyline", (string id) =>
    Find("oss", id, out var task) ?? (task!.Polyline != null ? Results.Ok(task.Polyline) : Results.NotFound()));

app.MapPost("/cbct/tasks/{id}/feedback", async (string id, HttpRequest request) =>
{
    var error = Find("cbct", id, out var task);
    if (error != null) return error;
    var feedback = await request.ReadFromJsonAsync<Feedback>(new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower });
    task!.Feedback.Add(feedback!);
    return Results.Created($"/cbct/tasks/{id}/feedback", feedback);
});

app.MapGet("/cbct/tasks/{id}/feedback", (string id) =>
    Find("cbct", id, out var task) ?? Results.Ok(task!.Feedback));

app.Run();

IResult? Find(string kind, string id, out AnalysisTask? task)
{
    if (!tasks.TryGetValue(id, out task) || task.Kind != kind)
    {
        return Results.NotFound();
    }
    return task.Deleted ? Results.StatusCode(StatusCodes.Status410Gone) : null;
}

record Feedback(string? Title, string Message);

class AnalysisTask(string id, string kind, string upload, string jawType)
{
    private static readonly string[] _states = { "pre_processing", "processing", "completed" };
    private int _step = -1;
    private object? _result;
    private object? _error;

    public string Id { get; } = id;
    public string Kind { get; } = kind;
    public string Upload { get; } = upload;
    public bool Deleted { get; set; }
    public Dictionary<string, byte[]> Files { get; } = new();
    public Dictionary<string, object>? Polyline { get; private set; }
    public List<Feedback> Feedback { get; } = new();

    private string State => _error != null ? "errored" : _states[Math.Max(_step, 0)];

    public object View() => new { Id, State, Error = _error, Result = _result };

    /// <summary>Moves the task one step on and returns it; the analysis runs on the step to completed.</summary>
    public object Poll()
    {
        lock (this)
        {
            if (_error == null && _step < _states.Length - 1 && ++_step == _states.Length - 1)
            {
                Analyse();
            }
            return View();
        }
    }

    private void Analyse()
    {
        byte[] upload = File.ReadAllBytes(Upload);
        if (Kind == "cbct")
        {
            AnalyseCbct(upload);
        }
        else
        {
            AnalyseOss(upload);
        }
    }

    private void AnalyseCbct(byte[] upload)
    {
        var dicoms = new List<byte[]>();
        try
        {
            using var zip = new ZipArchive(new MemoryStream(upload));
            foreach (var entry in zip.Entries.Where(e => e.Length > 132))
            {
                using var stream = entry.Open();
                var content = new MemoryStream();
                stream.CopyTo(content);
                if (Encoding.ASCII.GetString(content.GetBuffer(), 128, 4) == "DICM")
                {
                    dicoms.Add(content.ToArray());
                }
            }
        }
        catch (InvalidDataException)
        {
        }
        if (dicoms.Count == 0)
        {
            _error = new { Code = 422, Message = "The upload holds no DICOM file." };
            return;
        }

        // One tooth per DICOM file plus one unassigned structure, each an STL named after the data.
        var structures = new List<object>();
        for (int i = 0; i <= dicoms.Count; i++)
        {
            bool unassigned = i == dicoms.Count;
            string region = unassigned ? "unassigned" : (11 + i).ToString();
            string name = region + ".stl";
            Files[name] = Stl(region, SHA256.HashData(unassigned ? upload : dicoms[i]));
            structures.Add(new { Label = unassigned ? "unknown" : "tooth", Region = region, Path = $"cbct/tasks/{Id}/structures/{name}" });
        }
        long size = dicoms.Sum(d => (long)d.Length);
        _result = new
        {
            Warnings = new[] { new { Message = $"{dicoms.Count} DICOM file(s) analysed." } },
            Keypoints = new[]
            {
                new { Label = "nerve_left", Points = new[] { new double[] { 0, 0, 0 }, new double[] { size % 97, 1, 2 } } },
                new { Label = "nerve_right", Points = new[] { new double[] { 10, 0, 0 }, new double[] { size % 89, 1, 2 } } }
            },
            Structures = structures
        };
    }

    private void AnalyseOss(byte[] upload)
    {
        bool ascii = upload.Length > 5 && Encoding.ASCII.GetString(upload, 0, 5) == "solid";
        bool binary = upload.Length >= 84 && upload.Length == 84 + 50 * BitConverter.ToUInt32(upload, 80);
        if (!ascii && !binary)
        {
            _error = new { Code = 422, Message = "The upload is no STL mesh." };
            return;
        }

        // The scan is split into the two central teeth of its jaw; gingiva and polyline come from it.
        string[] regions = jawType == "lower" ? new[] { "31", "41" } : new[] { "11", "21" };
        var teeth = new Dictionary<string, string>();
        foreach (string region in regions)
        {
            Files[region + ".stl"] = upload;
            teeth[region] = $"oss/tasks/{Id}/structures/{region}.stl";
        }
        Files["gingiva"] = upload;
        var vertices = ascii
            ? Encoding.ASCII.GetString(upload).Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("vertex "))
                .Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(1).Select(v => double.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray()).Take(16).ToList()
            : new List<double[]>();
        Polyline = new Dictionary<string, object> { ["jaw_type"] = jawType, ["points"] = vertices };
        _result = new { Warnings = Array.Empty<object>(), Structures = new { Teeth = teeth } };
    }

    private static byte[] Stl(string name, byte[] hash)
    {
        double a = hash[0], b = hash[1], c = hash[2];
        return Encoding.ASCII.GetBytes($"solid {name}_{Convert.ToHexString(hash)}\nfacet normal 0 0 1\nouter loop\nvertex 0 0 0\nvertex {a} 0 0\nvertex 0 {b} {c}\nendloop\nendfacet\nendsolid\n");
    }
}
