/*
 * Entry point that runs the HTTP service either as a Windows service or in a console. Main fixes
 * the working directory, sets up file logging and loads the JSON configuration into Settings. It
 * then builds a Kestrel web host on the port chosen by GetFreePort, advertises that port over
 * mDNS, and blocks in the host until it stops. The static _config and _settings must be set before
 * CreateWebHostBuilder or GetFreePort run, because both read them. A network address change
 * restarts the service through the service control manager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Linq;
using Extensions.WebHostService;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using WSIG.Models;
using WSIG.Controllers;
using Makaretu.Dns;
using System.Diagnostics;
using WSIG.HostedServices;
using System.ServiceProcess;

namespace WSIG
{
    public class Program
    {
        #region Fields
        private static string _configFileName = "wsig.config.json";
        /// <summary>
        /// 0 means no port has been chosen yet; once set, GetFreePort keeps returning it for the
        /// life of the process.
        /// </summary>
        private static int _usedPort = 0;
        private const int _startPortHybrid = 20100;
        private static IConfiguration _config;
        private static Settings _settings;
        /// <summary>
        /// Service name used by AddressChangedCallback to stop and restart this service, so it must
        /// match the installed service's name.
        /// </summary>
        private static string ServiceName = "privoLio WSIG";
        #endregion

        #region Methods
        /// <summary>
        /// Called from both the Kestrel setup and the mDNS advertisement, and the cached _usedPort
        /// makes the two agree. Dynamic mode lets the OS pick a free loopback port, releases it and
        /// keeps only the number, without storing it. Any other modus is hybrid: a nonzero
        /// chosenPort is used as is; otherwise the lowest port from 20100 upward that is absent
        /// from active TCP connections and TCP and UDP listeners is taken and stored in chosenPort,
        /// so later starts reuse it. Each call saves the settings file.
        /// </summary>
        public static int GetFreePort()
        {
            if(_usedPort == 0)
            {
                if(string.Compare(_settings.port.modus, "dynamic", true) == 0)
                {
                    if (_usedPort == 0)
                    {
                        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
                        listener.Start();
                        _usedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
                        listener.Stop();
                    }
                    Log.Logger.Information("Dynamic mode found port: {0}", _usedPort);
                }
                else // hybrid
                {
                    _usedPort = _settings.port.chosenPort;
                    if(_usedPort == 0)
                    {
                        var usedPorts = new List<int>();
                        IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
                        TcpConnectionInformation[] tcpConnInfoArray = ipGlobalProperties.GetActiveTcpConnections();
                        usedPorts.AddRange(tcpConnInfoArray.Where(n => n.LocalEndPoint.Port >= _startPortHybrid).Select(n => n.LocalEndPoint.Port));

                        IPEndPoint[] tcpListenerInfoArray = ipGlobalProperties.GetActiveTcpListeners();
                        usedPorts.AddRange(tcpListenerInfoArray.Where(n => n.Port >= _startPortHybrid).Select(n => n.Port));

                        IPEndPoint[] udpListenerInfoArray = ipGlobalProperties.GetActiveUdpListeners();
                        usedPorts.AddRange(udpListenerInfoArray.Where(n => n.Port >= _startPortHybrid).Select(n => n.Port));

                        usedPorts.Sort();

                        // For example, with 20100 and 20101 in use the loop stops at 20102; if
                        // every port up to 65534 is taken, _usedPort stays 0.
                        for (int port = _startPortHybrid; port < UInt16.MaxValue; port++)
                        {
                            if (!usedPorts.Contains(port))
                            {
                                _usedPort = port;
                                break;
                            }
                        }

                        _settings.port.chosenPort = _usedPort;
                    }
                    Log.Logger.Information("Hybrid mode found port: {0}", _usedPort);
                }
            }

            // Always save the last used port in config file
            _settings.Save(_configFileName);
            
            return _usedPort;
        }
        #region Callbacks
        /// <summary>
        /// Starts a hidden cmd that waits five seconds and then issues sc start, and only then
        /// stops this service, so the detached command starts the service again after it has
        /// stopped. Errors are only logged, and the service keeps running.
        /// </summary>
        private static void AddressChangedCallback(object sender, EventArgs e)
        {
            Log.Logger.Information("Notified changes in network settings. Restart the service...");
            try
            {
                using Process process = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo()
                {
                    FileName = "cmd.exe",
                    Arguments = "cmd.exe /C timeout 5 && sc start \"" + ServiceName + "\"",
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                process.StartInfo = startInfo;
                process.Start();

                using ServiceController serviceController = new ServiceController(ServiceName);
                serviceController.Stop();
            }
            catch(Exception ex)
            {
                Log.Logger.Error(ex.Message);
                if(ex.InnerException != null)
                    Log.Logger.Error(ex.InnerException.Message);
            }
        }
        #endregion
        #endregion

        public static void Main(string[] args)
        {
            NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(AddressChangedCallback);

            var isService = !Debugger.IsAttached && !args.Contains("--console");
            if (isService)
            {
                var pathToExe = Process.GetCurrentProcess().MainModule.FileName;
                var pathToContentRoot = Path.GetDirectoryName(pathToExe);
                // Windows starts services in the system directory. Switching to the executable's
                // folder puts the log, config and updates paths, which all resolve against the
                // current directory, next to the program. This has to happen before the logger and
                // configuration are set up.
                Directory.SetCurrentDirectory(pathToContentRoot);
            }

            // The log file rolls monthly or at 10 MB and three files are kept; writes are flushed
            // every 10 seconds, which is why CloseAndFlush is called at the end.
            Log.Logger = new LoggerConfiguration()
                .WriteTo.File(Path.Combine(Directory.GetCurrentDirectory(), "wsig.log"),
                    restrictedToMinimumLevel: Serilog.Events.LogEventLevel.Verbose,
                    outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                    fileSizeLimitBytes: 10485760,
                    flushToDiskInterval: TimeSpan.FromSeconds(10),
                    rollingInterval: RollingInterval.Month,
                    rollOnFileSizeLimit: true,
                    retainedFileCountLimit: 3)
                .CreateLogger();

            Log.Logger.Information("Service started");
            Log.Logger.Information("-----------------------------------------------");

            try
            {
                // A null config from LoadConfiguration makes the Settings constructor throw, and
                // the catch below logs it before the process ends.
                _config = LoadConfiguration(args);
                _settings = new Settings(_config);
                Log.Logger.Information("Used Settings: ");
                Log.Logger.Information("mDNS name: {0}", _settings.mDNS.name);
                Log.Logger.Information("mDNS type: {0}", _settings.mDNS.type);
                Log.Logger.Information("port modus: {0}", _settings.port.modus);
                Log.Logger.Information("port chosenPort: {0}", _settings.port.chosenPort);
                Log.Logger.Information("export path: {0}", _settings.export.path);

                var webHostBuilder = CreateWebHostBuilder(args);
                var host = webHostBuilder.Build();
                // Advertise the server in the local area network (mDNS-SD)
                var profile = new ServiceProfile(_settings.mDNS.name + " " + _settings.mDNS.type, "_http._tcp", (ushort)GetFreePort());
                profile.AddProperty("path", "/wsig/chairside/submit");
                profile.AddProperty("protocol", "tcp");
                profile.AddProperty("name", _settings.mDNS.name);
                profile.AddProperty("type", _settings.mDNS.type);
                var serviceDiscovery = new ServiceDiscovery();
                serviceDiscovery.Advertise(profile);
                Log.Logger.Information("Service advertised in mDNS");

                if (isService)
                {
                    // To run the app without the CustomWebHostService change to host.Run()
                    host.RunAsCustomService();
                }
                else
                {
                    host.Run();
                }
                // Close all 
                serviceDiscovery.Unadvertise(profile);
                Log.Logger.Information("Service unadvertised in mDNS");
            }
            catch (Exception ex)
            {
                Log.Logger.Error(String.Format("{0}", ex));
            }

            Log.Logger.Information("Service closed");
            Log.Logger.Information("-----------------------------------------------");
            Log.CloseAndFlush();
        }

        #region Methods
        /// <summary>
        /// Tries at most twice. If building the configuration throws, the config file is renamed
        /// with a timestamp suffix. On the second try the file is then absent and, being optional,
        /// yields an empty configuration, so Settings falls back to its defaults. Returns null only
        /// when both tries fail.
        /// </summary>
        private static IConfiguration LoadConfiguration(string[] args)
        {
            IConfiguration config = null;
            int numberRuns = 0;
            while(numberRuns < 2)
            {
                numberRuns++;

                try {
                    // Because the file is optional, a missing file builds an empty configuration
                    // instead of throwing. reloadOnChange refreshes _config on edits, but Settings
                    // binds only once, in its constructor.
                    config = new ConfigurationBuilder()
                            .SetBasePath(Directory.GetCurrentDirectory())
                            .AddJsonFile(_configFileName, optional: true, reloadOnChange: true)
                            .Build();
                } 
                catch(Exception ex){
                    Log.Logger.Error("Cannot load configuration file: " + _configFileName);
                    Log.Logger.Error(String.Format("{0}", ex));

                    // if existing configuration file has wrong content - delete it - default config will be loaded in second run
                    if(File.Exists(_configFileName)) {
                        String filenameWrongConfig = _configFileName + "." + DateTime.Now.ToString("yyyyMdd_HHmmss");
                        Log.Logger.Error("Rename wrong configuration file " + _configFileName + " to " + filenameWrongConfig );
                        File.Move(_configFileName, filenameWrongConfig);
                        if(File.Exists(_configFileName)) {
                            Log.Logger.Error("Cannot rename/delete wrong configuration file " + _configFileName);
                        }
                    }
                    Log.Logger.Error("Load default configuration instead.");
                }

                if(config != null) 
                    break;
            }
            return config;
        }
        #endregion

        /// <summary>
        /// Reads _config and _settings, so it must run after both are assigned. Kestrel listens on
        /// all interfaces on the GetFreePort port, using TLS with the certificate from
        /// Controllers.Certificate when httpsEnabled is set. Registering the
        /// OnlineUpdateConfiguration singleton lets the hosted service receive it through its
        /// constructor.
        /// </summary>
        public static IWebHostBuilder CreateWebHostBuilder(string[] args) =>
            WebHost.CreateDefaultBuilder(args)
                .UseConfiguration(_config)
                .UseStartup<Startup>()
                .UseKestrel(options =>
                {
                    if(_settings.port.httpsEnabled)
                        options.Listen(IPAddress.Any, GetFreePort(),
                            listenOptions =>
                            {
                                listenOptions.UseHttps(new Controllers.Certificate(Log.Logger).GetCertificate());
                            });
                    else
                        options.Listen(IPAddress.Any, GetFreePort());                        
                })
                .ConfigureServices((services) =>
                {
                    services.AddSingleton(_settings.onlineUpdate);
                    services.AddHostedService<OnlineUpdateHostedService>();
                });
    }
}
