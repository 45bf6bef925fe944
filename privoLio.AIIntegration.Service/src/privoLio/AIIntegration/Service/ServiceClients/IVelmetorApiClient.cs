using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using privoLio.AIIntegration.Service.Models.Velmetor;
using privoLio.AIIntegration.Service.Models.Velmetor.Cbct;
using privoLio.AIIntegration.Service.Models.Velmetor.Oss;
using privoLio.AIIntegration.Service.Models.Velmetor.ServiceMetadata;
using privoLio.AIIntegration.Service.Models.Velmetor.Enums;
using Microsoft.Extensions.Options;
using Serilog;

namespace privoLio.AIIntegration.Service.ServiceClients
{
    /// <summary>
    /// Interface for querying the Velmetor servers.
    /// </summary>
    public interface IVelmetorApiClient
    {
        /// <summary>
        /// Returns the service health status.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>True if server has no problems, false otherwise.</returns>
        Task<bool> IsHealthy(CancellationToken cancellationToken);

        /// <summary>
        /// Returns version information of the web api.
        /// </summary>
        Task<VelmetorResult<VersionInfo>> GetApiVersionInfo(CancellationToken cancellationToken);

        /// <summary>
        /// Returns a list of Dento based task info.
        /// </summary>
        Task<VelmetorResult<CbctListTasks>> GetCbctTaskListInfo(
            string authToken, CancellationToken cancellationToken, 
            int limit = 0, string fromId = "", SortOrder sortOrder = SortOrder.Unspecified);

        /// <summary>
        /// Returns a list of OSS based task info.
        /// </summary>
        Task<VelmetorResult<OssListTasks>> GetOssTaskListInfo(
            string authToken, CancellationToken cancellationToken, 
            int limit = 0, string? fromId = "", SortOrder sortOrder = SortOrder.Unspecified);

        /// <summary>
        /// Creates new Dento task with provided entity.
        /// </summary>
        Task<VelmetorResult<CbctTask>> CreateCbctTask(
            CancellationToken cancellationToken,
            string authToken, string? binaryZip, string? maxJawSize = null, 
            string? maxToothSize = null, int retain = 0, string? metaData = null);

        /// <summary>
        /// Creates new OSS task with provided entity.
        /// </summary>
        Task<VelmetorResult<OssTask>> CreateOssTask(
            CancellationToken cancellationToken,
            string authToken, string? zipFilePath, string? jawType = null, int retain = 0, string? metaData = null);

        /// <summary>
        /// Returns specified Dento task.
        /// </summary>
        Task<VelmetorResult<CbctTask>> GetCbctTask(string? authToken, string taskId, 
            CancellationToken cancellationToken);

        /// <summary>
        /// Returns specified OSS task.
        /// </summary>
        Task<VelmetorResult<OssTask>> GetOssTask(string? token, string taskId, CancellationToken cancellationToken);

        /// <summary>
        /// Deletes single Dento task.
        /// </summary>
        Task<VelmetorResult> DeleteCbctTask(string? authToken, string taskId);

        /// <summary>
        /// Deletes single OSS task.
        /// </summary>
        Task<VelmetorResult> DeleteOssTask(string? authToken, string taskId);

        /// <summary>
        /// Streams binary Tooth structure content from the server.
        /// </summary>
        /// <param name="structure">Structure info object</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        Task<VelmetorResult<MemoryStream>> FetchCbctStructure(string? authToken, CbctStructure structure, CancellationToken cancellationToken);

        /// <summary>
        /// Unlike FetchCbctStructure, this takes a raw path instead of a structure object. The
        /// content is returned as a MemoryStream, so the whole file is held in memory before the
        /// caller reads it.
        /// </summary>
        Task<VelmetorResult<MemoryStream>> FetchOssStructure(string? authToken, string? path, CancellationToken cancellationToken);

        /// <summary>
        /// Gingiva is addressed by task id alone, so no path or structure info is needed. The
        /// result is also buffered fully in memory.
        /// </summary>
        Task<VelmetorResult<MemoryStream>> FetchOssGingiva(string? authToken, string taskId, CancellationToken cancellationToken);

        /// <summary>
        /// Fetches the panaromic polyline json from the server.
        /// </summary>
        Task<VelmetorResult<Dictionary<string, object>>> GetPolyline(string? authToken, string taskId, CancellationToken cancellationToken);

        /// <summary>
        /// Posts feedback for specific Dento task.
        /// </summary>
        Task<VelmetorResult<SubmittedFeedback>> PostFeedbackCbct(
            string? authToken, string taskId, 
            string? title, string message, CancellationToken cancellationToken);

        /// <summary>
        /// Returns list of feedback from server.
        /// </summary>
        Task<VelmetorResult<SubmittedFeedback[]>> GetFeedbackCbct(string? authToken, string taskId, CancellationToken cancellationToken);
    }
}
