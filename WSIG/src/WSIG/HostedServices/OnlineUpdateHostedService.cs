/*
 * Periodically checks a SOAP update service for a newer build of the running program and, when one
 * is offered, downloads and launches it. StartAsync arms a timer only when the settings enable
 * updates. Each tick runs DoWork, which pings the service, requests update info for the product ID
 * and current entry-assembly version, reads a Url and a CommandLineParameter from the returned
 * XML, and downloads that URL. When the asynchronous download completes, the file is started with
 * the parameter and this process exits so the installer can run on its own.
 */
using System;
using System.IO;
using System.Net;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Microsoft.Extensions.Hosting;
using Serilog;
using WSIG.Models;

namespace WSIG.HostedServices
{
    public class OnlineUpdateHostedService : IHostedService, IDisposable
    {
        #region Fields
        /// <summary>
        /// Product identifier sent in each update-info request alongside the running version.
        /// </summary>
        private static readonly string productID = "WSIGSrv";
        
        /// <summary>
        /// Null when updates are disabled, which is why StopAsync and Dispose use null-conditional
        /// access.
        /// </summary>
        private Timer _timer;
        private OnlineUpdateConfiguration _settings;
        #endregion

        #region Constructor
        public OnlineUpdateHostedService(OnlineUpdateConfiguration settings)
        {
            _settings = settings;
        }
        #endregion

        #region Methods
        #region Interfaces
        public Task StartAsync(CancellationToken stoppingToken)
        {
            if(_settings.enabled)
            {
                Log.Logger.Information("OnlineUpdate Hosted Service running");
                // The first tick comes after dueTime and later ticks every period; with the
                // defaults that is 5 seconds after start, then hourly. Ticks run on thread-pool
                // threads and are not serialized, so a slow check can overlap the next one.
                _timer = new Timer(DoWork, null, _settings.dueTime, _settings.period);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// async void so it fits the TimerCallback signature; nothing observes the returned work,
        /// so every failure has to be caught inside, which the outer try does.
        /// </summary>
        private async void DoWork(object state)
        {
            Log.Logger.Information("Starting check for updates (current version: {0})", System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString());
            try
            {
                // A failed check, or one that does not answer 1, skips the whole cycle; only
                // _CheckConnection's error log records it.
                var connectionOk = await _CheckConnection();
                if(connectionOk)
                {
                    string url = string.Empty;
                    string commandLineParameter = string.Empty;

                    var xmlDoc = await _GetXmlOfUpdateFile();
                    if(xmlDoc != null)
                    {
                        // Reads attributes of the document's first child node; a missing attribute
                        // gives null, and the resulting NullReferenceException lands in the catch
                        // below and ends this cycle.
                        url = xmlDoc.FirstChild.Attributes["Url"].InnerText;
                        // DecodeName turns _xHHHH_ escape sequences back into the characters they
                        // encode, so the parameter can carry characters escaped that way.
                        commandLineParameter = XmlConvert.DecodeName(xmlDoc.FirstChild.Attributes["CommandLineParameter"].InnerText);
                    }
                    // An empty Url, either from the attribute or because no document came back,
                    // means no update this cycle.
                    if(!String.IsNullOrEmpty(url))
                    {
                        Log.Logger.Information("Update found: {0}", url);
                        _DownloadUpdateFile(url, commandLineParameter);
                    }

                }
            }
            catch (Exception ex)
            {
                Log.Logger.Error(String.Format("{0}", ex));
            }
        }

        public Task StopAsync(CancellationToken stoppingToken)
        {
            Log.Logger.Information("OnlineUpdate Hosted Service is stopping");

            // Stops further ticks without waiting for one already running; the timer itself is
            // released only in Dispose.
            _timer?.Change(Timeout.Infinite, 0);

            return Task.CompletedTask;
        }

        public void Dispose()
        {
            _timer?.Dispose();
        }
        #endregion
        /// <summary>
        /// Returns true only when the service answers exactly 1; any exception, including one while
        /// building the client, is logged and reported as false.
        /// </summary>
        private async Task<bool> _CheckConnection()
        {
            try {
                using var client = _CreateClient();
                var result = await Task.Run(() => client.CheckConnectionAsync());
                return (result == 1);
            } 
            catch(Exception ex){
                Log.Logger.Error("Error during CheckConnection for onlineupdates");
                Log.Logger.Error(String.Format("{0}", ex));
            }
            return false;
        }

        #region private Methods
        /// <summary>
        /// Uses the generated client's default endpoint address unless serverAddress is set, in
        /// which case that address replaces it for the same binding.
        /// </summary>
        private OnlineUpdateService.OnlineUpdateWebServiceSoapClient _CreateClient()
        {
            var endpoint = OnlineUpdateService.OnlineUpdateWebServiceSoapClient.EndpointConfiguration.OnlineUpdateWebServiceSoap;
            return string.IsNullOrEmpty(_settings.serverAddress)
                ? new OnlineUpdateService.OnlineUpdateWebServiceSoapClient(endpoint)
                : new OnlineUpdateService.OnlineUpdateWebServiceSoapClient(endpoint, _settings.serverAddress);
        }

        /// <summary>
        /// Returns null when the service answers with an empty string or when the call or the XML
        /// parsing throws; DoWork treats null as no update.
        /// </summary>
        private async Task<XmlDocument> _GetXmlOfUpdateFile()
        {
            XmlDocument xmlDoc = null;
            try {
                using var client = _CreateClient();
                // The second argument is sent empty; the third is the same entry-assembly version
                // string that DoWork logs.
                var response = await client.GetOnlineUpdateInfoAsync(productID, string.Empty, 
                    System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString());
                var body = response.Body;
                if (!string.IsNullOrEmpty(body.GetOnlineUpdateInfoResult))
                {
                    Log.Logger.Information(body.GetOnlineUpdateInfoResult);
                    xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(body.GetOnlineUpdateInfoResult);
                }
                else
                {
                    Log.Logger.Information("No update found");
                }
            } 
            catch(Exception ex){
                Log.Logger.Error("Error requesting onlineupdates");
                Log.Logger.Error(String.Format("{0}", ex));
            }
            return xmlDoc;
        }
        #endregion


        /// <summary>
        /// Returns as soon as the download has been queued; the rest happens in the WebClient event
        /// handlers. The file goes to an updates folder under the current directory and is named
        /// after the URL's last path segment, so a URL whose path ends in /setup.exe is saved as
        /// updates\setup.exe.
        /// </summary>
        private void _DownloadUpdateFile(string url, string commandLineParameter)
        {
            string filename = string.Empty;
            string destFilename = string.Empty;

            string currentPath = string.Empty;
            string destPath = string.Empty;

            int lastProgressPercentage = 0;
            
            try{
                filename = Path.GetFileName(new System.Uri(url).LocalPath);
                
                currentPath = Directory.GetCurrentDirectory();
                destPath = Path.Combine(currentPath, "updates");
                // CreateDirectory does nothing if the folder already exists.
                Directory.CreateDirectory(destPath);
                destFilename = Path.Combine(destPath, filename);

                Log.Logger.Information("Start download of updatefile to {0}", destFilename);

                var client = new WebClient();
                client.DownloadProgressChanged += ((object sender, DownloadProgressChangedEventArgs e) => {
                    // Progress events can repeat a percentage; logging only on an increase writes
                    // each percentage at most once.
                    if(lastProgressPercentage < e.ProgressPercentage) {
                        lastProgressPercentage = e.ProgressPercentage;
                        Log.Logger.Information("downloaded {0} MB of {1} MB. {2} % complete...", 
                            Math.Round(ByteSizeLib.ByteSize.FromBytes(e.BytesReceived).MegaBytes, 2), 
                            Math.Round(ByteSizeLib.ByteSize.FromBytes(e.TotalBytesToReceive).MegaBytes, 2), 
                            e.ProgressPercentage);
                    }
                });
                client.DownloadFileCompleted += ((object sender, AsyncCompletedEventArgs e) => {
                    // A failed or cancelled download is logged, and the setup is not started.
                    if(e.Error != null || e.Cancelled) {
                        Log.Logger.Error("Download of updatefile from {0} failed: {1}", url, e.Cancelled ? "cancelled" : e.Error.ToString());
                        return;
                    }
                    Log.Logger.Information("Updatefile from {0} downloaded successfully to: {1}", url, destFilename);
                    StartSetup(destFilename, commandLineParameter);
                });

                client.DownloadFileAsync(new System.Uri(url), destFilename);
            }
            catch(Exception ex){
                Log.Logger.Error("Error during downloading Updatefile from {0}", url);
                Log.Logger.Error(String.Format("{0}", ex));
            }
        }

        /// <summary>
        /// Launches the downloaded file with the server-supplied parameter, then ends the process
        /// with exit code 0 so the installer runs without this process. If starting the file
        /// throws, the exit is skipped and the service keeps running.
        /// </summary>
        private void StartSetup(string setupFilePath, string commandLineParameter)
        {
            Log.Logger.Information("Start the setup with command line parameter {0}", commandLineParameter);
            try{
                Process.Start(setupFilePath, commandLineParameter);
                Log.Logger.Information("Closing the service during installation");
                System.Environment.Exit(0);
            } catch(Exception ex) {
                Log.Logger.Error("Error during starting setup file: {0}", setupFilePath);
                Log.Logger.Error(String.Format("{0}", ex));
            }
        }
        #endregion
    }
}
