/*
 * Wraps the remote analysis REST API for CBCT and OSS tasks: listing, creating, reading and
 * deleting tasks, downloading structure files, and posting and reading feedback. Each public call
 * funnels into SendAsync, which reads a JSON body, or FetchAsync, which copies the raw body into a
 * MemoryStream. Both build the message with Request, turn the HTTP status into a response code
 * with ToResponseCode, and catch an HttpRequestException as Undefined with a null value. Paths are
 * relative, so they resolve against the injected HttpClient's base address. The edge subclass adds
 * no behavior, only a second interface.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using privoLio.AIIntegration.Service.Models.Velmetor.Cbct;
using privoLio.AIIntegration.Service.Models.Velmetor.Enums;
using privoLio.AIIntegration.Service.Models.Velmetor.Oss;
using privoLio.AIIntegration.Service.Models.Velmetor.ServiceMetadata;

namespace privoLio.AIIntegration.Service.ServiceClients;

/// <summary>
/// Adds no members; it lets the production and edge clients be requested as separate types.
/// </summary>
public interface IVelmetorProductionClient : IVelmetorApiClient
{
}

public interface IVelmetorEdgeClient : IVelmetorApiClient
{
}

/// <summary>
/// REST client of the remote analysis API at the HttpClient's base address. Every call but the
/// health check sends the token as bearer; the HTTP status becomes the VelmetorResponseCode, and a
/// server that cannot be reached gives Undefined.
/// </summary>
public class VelmetorApiClient : IVelmetorProductionClient
{
    /// <summary>
    /// One instance serves all reads and writes. Names go out in snake_case, so ApiBuildId is sent
    /// as api_build_id, and incoming names match without regard to case.
    /// </summary>
    private static readonly JsonSerializerOptions _json = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
        PropertyNameCaseInsensitive = true,
    };

    private readonly HttpClient _httpClient;
    private readonly ILogger<VelmetorApiClient> _logger;

    public VelmetorApiClient(HttpClient httpClient, ILogger<VelmetorApiClient> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
    }

    public async Task<bool> IsHealthy(CancellationToken cancellationToken)
    {
        // The health check sends no token and ignores the body, so only a 2xx status counts as
        // healthy. An unreachable server gives Undefined and therefore false.
        var result = await SendAsync<object>(HttpMethod.Get, "health", null, null, cancellationToken, readContent: false);
        return result.ResponseCode == VelmetorResponseCode.Success;
    }

    public Task<VelmetorResult<VersionInfo>> GetApiVersionInfo(CancellationToken cancellationToken)
    {
        // No token is passed here, so this request carries no Authorization header.
        return SendAsync<VersionInfo>(HttpMethod.Get, "version", null, null, cancellationToken);
    }

    public Task<VelmetorResult<CbctListTasks>> GetCbctTaskListInfo(string authToken, CancellationToken cancellationToken,
        int limit = 0, string fromId = "", SortOrder sortOrder = SortOrder.Unspecified)
    {
        return SendAsync<CbctListTasks>(HttpMethod.Get, ListQuery("cbct/tasks", limit, fromId, sortOrder), authToken, null, cancellationToken);
    }

    public Task<VelmetorResult<OssListTasks>> GetOssTaskListInfo(string authToken, CancellationToken cancellationToken,
        int limit = 0, string? fromId = "", SortOrder sortOrder = SortOrder.Unspecified)
    {
        return SendAsync<OssListTasks>(HttpMethod.Get, ListQuery("oss/tasks", limit, fromId, sortOrder), authToken, null, cancellationToken);
    }

    public async Task<VelmetorResult<CbctTask>> CreateCbctTask(CancellationToken cancellationToken,
        string authToken, string? binaryZip, string? maxJawSize = null,
        string? maxToothSize = null, int retain = 0, string? metaData = null)
    {
        // Opening the file first means a missing file throws before any request is made. The
        // stream must stay open until the awaited send below has read it.
        await using var file = File.OpenRead(binaryZip!);
        // CBCT uploads are sent with media type application/zip; OSS uploads below are sent with
        // model/stl.
        using var form = TaskForm(file, "application/zip", retain, metaData);
        AddIfSet(form, "max_jaw_size", maxJawSize);
        AddIfSet(form, "max_tooth_size", maxToothSize);
        return await SendAsync<CbctTask>(HttpMethod.Post, "cbct/tasks", authToken, form, cancellationToken);
    }

    public async Task<VelmetorResult<OssTask>> CreateOssTask(CancellationToken cancellationToken,
        string authToken, string? zipFilePath, string? jawType = null, int retain = 0, string? metaData = null)
    {
        await using var file = File.OpenRead(zipFilePath!);
        using var form = TaskForm(file, "model/stl", retain, metaData);
        AddIfSet(form, "jaw_type", jawType);
        return await SendAsync<OssTask>(HttpMethod.Post, "oss/tasks", authToken, form, cancellationToken);
    }

    public Task<VelmetorResult<CbctTask>> GetCbctTask(string? authToken, string taskId, CancellationToken cancellationToken)
    {
        // Escaping keeps the id in one path segment: an id such as "a/b" becomes "a%2Fb".
        return SendAsync<CbctTask>(HttpMethod.Get, "cbct/tasks/" + Uri.EscapeDataString(taskId), authToken, null, cancellationToken);
    }

    public Task<VelmetorResult<OssTask>> GetOssTask(string? token, string taskId, CancellationToken cancellationToken)
    {
        return SendAsync<OssTask>(HttpMethod.Get, "oss/tasks/" + Uri.EscapeDataString(taskId), token, null, cancellationToken);
    }

    public async Task<VelmetorResult> DeleteCbctTask(string? authToken, string taskId)
    {
        // Deletes pass CancellationToken.None, so they cannot be cancelled. They skip reading the
        // body because only the status is returned.
        return await SendAsync<object>(HttpMethod.Delete, "cbct/tasks/" + Uri.EscapeDataString(taskId), authToken, null, CancellationToken.None, readContent: false);
    }

    public async Task<VelmetorResult> DeleteOssTask(string? authToken, string taskId)
    {
        return await SendAsync<object>(HttpMethod.Delete, "oss/tasks/" + Uri.EscapeDataString(taskId), authToken, null, CancellationToken.None, readContent: false);
    }

    public Task<VelmetorResult<MemoryStream>> FetchCbctStructure(string? authToken, CbctStructure structure, CancellationToken cancellationToken)
    {
        // Downloads from the path the task result gave for this structure, so Path must be set.
        return FetchAsync(structure.Path!, authToken, cancellationToken);
    }

    public Task<VelmetorResult<MemoryStream>> FetchOssStructure(string? authToken, string? path, CancellationToken cancellationToken)
    {
        return FetchAsync(path!, authToken, cancellationToken);
    }

    public Task<VelmetorResult<MemoryStream>> FetchOssGingiva(string? authToken, string taskId, CancellationToken cancellationToken)
    {
        return FetchAsync($"oss/tasks/{Uri.EscapeDataString(taskId)}/gingiva", authToken, cancellationToken);
    }

    public Task<VelmetorResult<Dictionary<string, object>>> GetPolyline(string? authToken, string taskId, CancellationToken cancellationToken)
    {
        return SendAsync<Dictionary<string, object>>(HttpMethod.Get, $"oss/tasks/{Uri.EscapeDataString(taskId)}/polyline", authToken, null, cancellationToken);
    }

    public Task<VelmetorResult<SubmittedFeedback>> PostFeedbackCbct(string? authToken, string taskId,
        string? title, string message, CancellationToken cancellationToken)
    {
        // The feedback body uses the same snake_case options, so Title and Message are sent as
        // title and message.
        var content = JsonContent.Create(new SubmittedFeedback { Title = title, Message = message }, options: _json);
        return SendAsync<SubmittedFeedback>(HttpMethod.Post, $"cbct/tasks/{Uri.EscapeDataString(taskId)}/feedback", authToken, content, cancellationToken);
    }

    public Task<VelmetorResult<SubmittedFeedback[]>> GetFeedbackCbct(string? authToken, string taskId, CancellationToken cancellationToken)
    {
        return SendAsync<SubmittedFeedback[]>(HttpMethod.Get, $"cbct/tasks/{Uri.EscapeDataString(taskId)}/feedback", authToken, null, cancellationToken);
    }

    /// <summary>
    /// Adds only the parameters that are set, in a fixed order. For example, limit 20, fromId "abc"
    /// and descending order give "cbct/tasks?limit=20&amp;from_id=abc&amp;sort=desc", while all
    /// defaults give the bare path. Any order set other than Ascending is sent as desc.
    /// </summary>
    private static string ListQuery(string path, int limit, string? fromId, SortOrder sortOrder)
    {
        var query = new List<string>();
        if (limit > 0) query.Add("limit=" + limit);
        if (!string.IsNullOrEmpty(fromId)) query.Add("from_id=" + Uri.EscapeDataString(fromId));
        if (sortOrder != SortOrder.Unspecified) query.Add("sort=" + (sortOrder == SortOrder.Ascending ? "asc" : "desc"));
        return query.Count == 0 ? path : path + "?" + string.Join("&", query);
    }

    /// <summary>
    /// Puts the file under the form field "file", named after the file on disk. Retain is added
    /// only when it is positive, and metadata only when it is not empty.
    /// </summary>
    private static MultipartFormDataContent TaskForm(FileStream file, string mediaType, int retain, string? metaData)
    {
        var fileContent = new StreamContent(file);
        fileContent.Headers.ContentType = new MediaTypeHeaderValue(mediaType);
        var form = new MultipartFormDataContent
        {
            { fileContent, "file", Path.GetFileName(file.Name) }
        };
        if (retain > 0) form.Add(new StringContent(retain.ToString()), "retain");
        AddIfSet(form, "metadata", metaData);
        return form;
    }

    private static void AddIfSet(MultipartFormDataContent form, string name, string? value)
    {
        // A null or empty value leaves the field out of the form entirely.
        if (!string.IsNullOrEmpty(value)) form.Add(new StringContent(value), name);
    }

    /// <summary>
    /// Returns the raw body of a successful GET in a MemoryStream that the caller owns. On any
    /// other status, or when the server cannot be reached, the value is null, so callers must check
    /// the code first.
    /// </summary>
    private async Task<VelmetorResult<MemoryStream>> FetchAsync(string path, string? authToken, CancellationToken cancellationToken)
    {
        try
        {
            // Trimming turns "/cbct/x.stl" into "cbct/x.stl", which resolves under the base
            // address's own path instead of from the host root.
            using var request = Request(HttpMethod.Get, path.TrimStart('/'), authToken, null);
            using var response = await _httpClient.SendAsync(request, cancellationToken);
            var code = ToResponseCode(response.StatusCode);
            if (code != VelmetorResponseCode.Success)
            {
                return new VelmetorResult<MemoryStream>(code, null!);
            }
            var content = new MemoryStream();
            await response.Content.CopyToAsync(content, cancellationToken);
            // Rewinds after the copy so the caller reads from the first byte.
            content.Position = 0;
            return new VelmetorResult<MemoryStream>(code, content);
        }
        catch (HttpRequestException ex)
        {
            _logger.LogWarning($"{nameof(VelmetorApiClient)}: GET {path} failed: {ex.Message}");
            return new VelmetorResult<MemoryStream>(VelmetorResponseCode.Undefined, null!);
        }
    }

    private async Task<VelmetorResult<T>> SendAsync<T>(HttpMethod method, string path, string? authToken, HttpContent? content,
        CancellationToken cancellationToken, bool readContent = true) where T : class
    {
        try
        {
            using var request = Request(method, path, authToken, content);
            using var response = await _httpClient.SendAsync(request, cancellationToken);
            var code = ToResponseCode(response.StatusCode);
            // Stays null when the status is not 2xx or readContent is false. A body that is not
            // valid JSON throws JsonException, which is not caught here; neither is a cancellation
            // or a timeout.
            T? value = null;
            if (code == VelmetorResponseCode.Success && readContent)
            {
                value = await response.Content.ReadFromJsonAsync<T>(_json, cancellationToken);
            }
            return new VelmetorResult<T>(code, value!);
        }
        catch (HttpRequestException ex)
        {
            _logger.LogWarning($"{nameof(VelmetorApiClient)}: {method} {path} failed: {ex.Message}");
            return new VelmetorResult<T>(VelmetorResponseCode.Undefined, null!);
        }
    }

    private static HttpRequestMessage Request(HttpMethod method, string path, string? authToken, HttpContent? content)
    {
        var request = new HttpRequestMessage(method, path) { Content = content };
        // A null or empty token sends the request without an Authorization header rather than with
        // an empty bearer value.
        if (!string.IsNullOrEmpty(authToken))
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", authToken);
        }
        return request;
    }

    private static VelmetorResponseCode ToResponseCode(HttpStatusCode status)
    {
        // Any 2xx status is success, so 201 or 204 count too. Statuses outside the listed ones,
        // such as 400 or 500, become Undefined, the same code an unreachable server gives.
        return status switch
        {
            >= HttpStatusCode.OK and < HttpStatusCode.MultipleChoices => VelmetorResponseCode.Success,
            HttpStatusCode.Unauthorized => VelmetorResponseCode.Unauthorized,
            HttpStatusCode.Forbidden => VelmetorResponseCode.Forbidden,
            HttpStatusCode.NotFound => VelmetorResponseCode.NotFound,
            HttpStatusCode.Gone => VelmetorResponseCode.Gone,
            _ => VelmetorResponseCode.Undefined
        };
    }
}

/// <summary>
/// The same client for the edge API, registered with the edge base address.
/// </summary>
public class VelmetorEdgeClient : VelmetorApiClient, IVelmetorEdgeClient
{
    /// <summary>
    /// Behaves exactly as the base client and even logs under the base client's category, because
    /// it takes that logger type.
    /// </summary>
    public VelmetorEdgeClient(HttpClient httpClient, ILogger<VelmetorApiClient> logger)
        : base(httpClient, logger)
    {
    }
}
