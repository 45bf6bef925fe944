/*
 * Finds the AI service's HTTPS endpoint through network service discovery and then queries its job
 * and version API. The constructor starts a ServiceObserver. The first IPv4 service found that
 * belongs to this machine sets baseAddress and Connected and stops the observer. Until then every
 * query returns null or false without a request. A failed job-list or job read calls Reconnect,
 * which clears the connection and starts discovery again, while a failed delete or version read
 * only logs.
 */
using privoLio.AIIntegration.Shared;
using privoLio.NetworkServiceDiscovery;
using Microsoft.Extensions.Logging;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;

namespace privoLio.AIIntegration.StatusApp
{
    /// <summary>
    /// Client that disconverd and queries the API of a AI service
    /// </summary>
    public class PAPIServiceClient : IDisposable
    {
        private readonly ILogger _logger;
        private readonly HttpClient httpClient;
        private readonly ServiceObserver serviceObserver;
        private readonly JsonSerializerOptions jsonOptions;
        /// <summary>
        /// If true, only disconver services on the local computer
        /// </summary>
        private readonly bool localOnly;

        public bool Connected { get; private set; }

        private string? baseAddress;
        private VersionInfo? versionInfo;


        public PAPIServiceClient(ILogger logger)
        {
            _logger = logger;

            // localOnly is fixed to true here, so computerName is always built and ServiceFound
            // rejects addresses that are not this host's.
            localOnly = true;

            HttpClientHandler handler = new();
            handler.ClientCertificateOptions = ClientCertificateOption.Manual;
            // The handler accepts a server certificate only when both subject and issuer are
            // exactly CN=localhost.
            handler.ServerCertificateCustomValidationCallback = RemoteCertificateValidationCallback;
            httpClient = new HttpClient(handler);

            // Alpha builds append "_alpha" to the service type, e.g.
            // "_cdx_ai_api_alpha._https._tcp".
            string serviceType = "_cdx_ai_api" + (App.IsAlpha ? "_alpha" : "") + "._https._tcp";
            string? computerName = localOnly ? System.Net.Dns.GetHostName() + "_privoLio_AI_Service" : null;
            serviceObserver = new ServiceObserver(serviceType, computerName);
            // The handler is attached before Start so that no ServiceFound raised by Start is
            // missed.
            serviceObserver.ServiceFound += ServiceObserver_ServiceFound;
            serviceObserver.Start();

            jsonOptions = new()
            {
                PropertyNameCaseInsensitive = true,
            };
        }
        private void ServiceObserver_ServiceFound(object? sender, ServiceFoundEventArgs e)
        {
            // IPv6 results are skipped, so baseAddress is always an IPv4 literal.
            if (e.IPAddress.AddressFamily == AddressFamily.InterNetwork)
            {
                if (localOnly && !IsLocalIP(e.IPAddress)) return;

                baseAddress = $"https://{e.IPAddress}:{e.Port}";
                Connected = true;
                serviceObserver.Stop();    //Stop observing, because we can only observ one service...

                _logger?.LogInformation($"Connected to service at {e.IPAddress}:{e.Port}");

            }
        }

        public async Task<List<Shared.Job.JobBase>?> GetJobList()
        {
            if (!Connected)
                return null;

            try
            {
                using (HttpResponseMessage response = await httpClient.GetAsync(baseAddress + "/items/status"))
                {
                    response.EnsureSuccessStatusCode();

                    using var responseStream = await response.Content.ReadAsStreamAsync();
                    ApiResultData<List<Shared.Job.JobBase>> result = await JsonSerializer.DeserializeAsync<ApiResultData<List<Shared.Job.JobBase>>>(responseStream, jsonOptions);

                    List<Shared.Job.JobBase> content = null;
                    // Content is returned only when the body reports Success; any other status
                    // yields null without a reconnect.
                    if (result.Status == ResponseStatus.Success)
                        content = result.Content;
                    return content;
                }
            }
            catch (Exception e)
            {
                _logger?.LogError(e.Message);
                Reconnect();
                return null;
            }
        }
        public async Task<Shared.Job.JobBase> GetJob(string jobId)
        {
            if (!Connected)
                return null;

            if (string.IsNullOrEmpty(jobId))
            {
                _logger?.LogWarning("GetJob failed. jobId is null or empty.");
                return null;
            }

            try
            {
                using (HttpResponseMessage response = await httpClient.GetAsync(baseAddress + "/items/" + jobId))
                {
                    response.EnsureSuccessStatusCode();

                    using var responseStream = await response.Content.ReadAsStreamAsync();
                    ApiResultData<Shared.Job.JobBase> result = await JsonSerializer.DeserializeAsync<ApiResultData<Shared.Job.JobBase>>(responseStream, jsonOptions);

                    // Unlike GetJobList, Content is returned whatever result.Status says.
                    return result.Content;
                }
            }
            catch (Exception e)
            {
                _logger?.LogError(e.Message);
                Reconnect();
                return null;
            }
        }
        public async Task<bool> DeleteJob(int jobId)
        {
            if (!Connected)
                return false;
            // Negative ids are refused without a request; zero is sent.
            if (jobId < 0)
                return false;

            try
            {
                using (HttpResponseMessage response = await httpClient.DeleteAsync($"{baseAddress}/items/{jobId}"))
                {
                    response.EnsureSuccessStatusCode();
                    return true;
                }
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex.Message);
            }
            return false;
        }

        public async Task<VersionInfo> GetVersion()
        {
            if (!Connected)
                return null;

            // Returns versionInfo when it is set; Reconnect clears it.
            if (versionInfo is not null) return versionInfo;

            try
            {
                using (HttpResponseMessage response = await httpClient.GetAsync(baseAddress + "/Version"))
                {
                    response.EnsureSuccessStatusCode();

                    using var responseStream = await response.Content.ReadAsStreamAsync();
                    return await JsonSerializer.DeserializeAsync<VersionInfo>(responseStream, jsonOptions);
                }
            }
            catch (Exception e)
            {
                _logger?.LogError(e.Message);
                return null;
            }
        }



        /// <summary>
        /// After this, queries return null or false until ServiceFound sets a new baseAddress.
        /// </summary>
        private void Reconnect()
        {
            Connected = false;
            versionInfo = null;

            //Start finding the services on the network again
            serviceObserver.Start();
        }

        private bool IsLocalIP(IPAddress ipAddress)
        {
            // IPAddress.Equals compares family and address bytes against every address the host
            // name resolves to.
            foreach (var address in Dns.GetHostAddresses(Dns.GetHostName()))
            {
                if (ipAddress.Equals(address))
                    return true;
            }
            return false;
        }

        private bool RemoteCertificateValidationCallback(object sender, X509Certificate? certificate, X509Chain? chain, SslPolicyErrors sslPolicyErrors)
        {
            var issuerName = "CN=localhost";
            var subjectName = "CN=localhost";
            return (certificate.Subject == subjectName && certificate.Issuer == issuerName);
        }

        #region IDisposable
        private bool _disposed;
        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// A finalizer call passes false, so only the flag is set; the observer and HttpClient are
        /// disposed only through Dispose(), and the flag makes repeat calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Dispose managed resources here if need be

                    serviceObserver.Dispose();
                    httpClient.Dispose();
                }
                _disposed = true;
            }
        }
        ~PAPIServiceClient()
        {
            Dispose(false);
        }
        #endregion
    }
}
