/*
 * Checks an update server for a newer build of the product on a timer, and installs one by
 * downloading and running its setup file. StartAsync creates the timer only when the configuration
 * is enabled. The first check runs after DueTime and the next ones every Period. Each tick opens a
 * new SOAP client, asks for update info about the entry assembly's version, reads the Url and
 * CommandLineParameter attributes from the returned XML, downloads that file into an "updates"
 * folder of the working directory, starts it and exits the process. StopAsync stops further ticks,
 * and Dispose releases the timer.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace privoLio.OnlineUpdate
{
    /// <summary>
    /// The "OnlineUpdate" settings of a service.
    /// </summary>
    public class Configuration
    {
        /// <summary>
        /// With these defaults the first check runs 5 seconds after start and then once an hour.
        /// </summary>
        public bool Enabled { get; set; } = true;
        public TimeSpan DueTime { get; set; } = TimeSpan.FromSeconds(5);
        public TimeSpan Period { get; set; } = TimeSpan.FromHours(1);
        /// <summary>
        /// Address of the update server; empty uses the client's default endpoint.
        /// </summary>
        public string ServerAddress { get; set; }
    }

    /// <summary>
    /// Asks the update server for an update of the product now and then; an offered file is
    /// downloaded into the "updates" folder of the working directory and started, and the service
    /// exits so the setup can replace it.
    /// </summary>
    public class OnlineUpdateHostedService : IHostedService, IDisposable
    {
        private readonly Configuration _configuration;
        private readonly ILogger<OnlineUpdateHostedService> _logger;
        private readonly string _productId;
        private Timer _timer;

        public OnlineUpdateHostedService(Configuration configuration, ILogger<OnlineUpdateHostedService> logger, string productId)
        {
            _configuration = configuration;
            _logger = logger;
            _productId = productId;
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            if (_configuration.Enabled)
            {
                _logger.LogInformation("OnlineUpdate Hosted Service running");
                // The callback runs on the thread pool, and the timer starts a tick on schedule
                // even while an earlier check is still running.
                _timer = new Timer(DoWork, null, _configuration.DueTime, _configuration.Period);
            }
            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            // The timer is null when the service is disabled. Change stops future ticks but keeps
            // the timer for Dispose, and a tick that is already running goes on.
            _timer?.Change(Timeout.Infinite, 0);
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            _timer?.Dispose();
        }

        /// <summary>
        /// The method is async void to fit the TimerCallback signature, so every failure has to be
        /// caught inside it; the catch below does that.
        /// </summary>
        private async void DoWork(object state)
        {
            string version = Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? string.Empty;
            _logger.LogInformation("Starting check for updates (current version: {0})", version);
            try
            {
                using var client = CreateClient();
                // Any reply other than 1 ends this tick without a log entry, and the next tick
                // tries again.
                if (await client.CheckConnectionAsync() != 1)
                {
                    return;
                }
                var response = await client.GetOnlineUpdateInfoAsync(_productId, string.Empty, version);
                string info = response.Body?.GetOnlineUpdateInfoResult;
                if (string.IsNullOrEmpty(info))
                {
                    _logger.LogInformation("No update found");
                    return;
                }
                var xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(info);
                // Both attributes come from the document's first child node. A missing Url gives
                // null, and then nothing is downloaded.
                string url = xmlDoc.FirstChild.Attributes["Url"]?.InnerText;
                // DecodeName turns escapes of the form _xHHHH_ back into characters, for example
                // "_x0020_" into a space; a missing attribute gives an empty argument string.
                string commandLineParameter = XmlConvert.DecodeName(xmlDoc.FirstChild.Attributes["CommandLineParameter"]?.InnerText ?? string.Empty);
                if (!string.IsNullOrEmpty(url))
                {
                    _logger.LogInformation("Update found: {0}", url);
                    string setupFile = await DownloadAsync(url);
                    StartSetup(setupFile, commandLineParameter);
                }
            }
            catch (Exception ex)
            {
                // Failures in the connection, the XML parsing or the download all end up here, and
                // the next tick starts over.
                _logger.LogError(ex, "Error during the check for online updates");
            }
        }

        private OnlineUpdateService.OnlineUpdateWebServiceSoapClient CreateClient()
        {
            var endpoint = OnlineUpdateService.OnlineUpdateWebServiceSoapClient.EndpointConfiguration.OnlineUpdateWebServiceSoap;
            // An empty or null ServerAddress uses the client's built-in endpoint address.
            return string.IsNullOrEmpty(_configuration.ServerAddress)
                ? new OnlineUpdateService.OnlineUpdateWebServiceSoapClient(endpoint)
                : new OnlineUpdateService.OnlineUpdateWebServiceSoapClient(endpoint, _configuration.ServerAddress);
        }

        private async Task<string> DownloadAsync(string url)
        {
            // The path is relative to the current working directory, which need not be the
            // executable's folder.
            string destPath = Path.Combine(Directory.GetCurrentDirectory(), "updates");
            Directory.CreateDirectory(destPath);
            // Only the last segment of the URL path is kept, so "/files/setup.exe?x=1" becomes
            // "setup.exe". File.Create overwrites an earlier file of that name.
            string destFilename = Path.Combine(destPath, Path.GetFileName(new Uri(url).LocalPath));
            _logger.LogInformation("Start download of updatefile to {0}", destFilename);

            using var http = new HttpClient();
            using var download = await http.GetStreamAsync(url);
            // The file stream is closed before the path is returned, so the setup process can open
            // the complete file.
            using (var file = File.Create(destFilename))
            {
                await download.CopyToAsync(file);
            }
            _logger.LogInformation("Updatefile from {0} downloaded successfully to: {1}", url, destFilename);
            return destFilename;
        }

        private void StartSetup(string setupFilePath, string commandLineParameter)
        {
            _logger.LogInformation("Start the setup with command line parameter {0}", commandLineParameter);
            try
            {
                // If the process cannot be started, the catch below logs the error and the service
                // keeps running without exiting.
                Process.Start(setupFilePath, commandLineParameter);
                _logger.LogInformation("Closing the service during installation");
                // The process ends with code 0 right after launching the setup, so the setup can
                // replace the service's files.
                Environment.Exit(0);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error during starting setup file: {0}", setupFilePath);
            }
        }
    }
}
