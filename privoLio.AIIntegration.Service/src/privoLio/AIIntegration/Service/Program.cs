/*
 * Hosts an HTTPS web API, either as a Windows service or as a console process, keeping its
 * databases, log and config under a per-edition folder in common application data. Main first
 * derives the paths from the "alpha" argument and starts logging. It then loads or creates the
 * settings file, fixes the item data directory, picks and saves a free port, and can advertise
 * that port over mDNS. After that it registers the SQLite contexts, typed HTTP clients and
 * background services, migrates the item database and runs until shutdown. If the migration fails,
 * it renames the database and calls RestartService, which asks the Windows service manager to stop
 * and start the service by name.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Macross.Json.Extensions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Http;
using Microsoft.Extensions.Options;
using System.Runtime.Versioning;
using System.ServiceModel;
using Serilog;

namespace privoLio.AIIntegration.Service;

#pragma warning disable IL2026, IL3050, IL3000

public class Program
{
    private static string _serviceName = "privoLio AI Integration";
    /// <summary>
    /// Stays 0 until the port finder runs, and must be set before the Kestrel listener and the
    /// advertiser read it.
    /// </summary>
    private static int _usedPort = 0;
    /// <summary>
    /// Lets only the first RestartService call act; it is cleared again only when launching the
    /// restart command throws.
    /// </summary>
    private static bool _serviceRestarting = false;
    /// <summary>
    /// The delay starts when the static fields are initialized, not when a restart is requested. A
    /// restart soon after start-up waits out the rest of the 30 seconds, and a later one does not
    /// wait at all.
    /// </summary>
    private static readonly Task _restartCooldown = Task.Delay(30_000); // Wait 30s after service had been (re)started.
    private static bool _isAlpha = false;
    public static string WorkingPath { get; private set; }
    public static privoLio.ServicesShared.DefaultSettings Settings { get; private set; }

    private static string _configFileName;
    private static bool _isService;
    private static string _dbLocation;
    private static string _installDB;

    public static async Task Main(string[] args)
    {
        // Threads with no UI culture of their own use the invariant culture, whatever the
        // machine's locale.
        System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = System.Globalization.CultureInfo.InvariantCulture;

        // The exact argument "alpha" changes the service name used by sc, the data folder, the
        // mDNS type and the online-update id, so the alpha and production editions keep separate
        // files.
        if (args.Contains("alpha"))
        {
            _isAlpha = true;
            _serviceName += " ALPHA";
        }

        WorkingPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "privoLio", "AIServiceData" + (_isAlpha ? ".Alpha" : ""));

        _dbLocation = Path.Combine(WorkingPath, "ItemContext.db");
        _installDB = Path.Combine(WorkingPath, "PresetItemContext.db");
        _configFileName = Path.Combine(WorkingPath, "config.json");

        // Bootstrap logging
        Serilog.Log.Logger = new LoggerConfiguration()
            .Enrich.FromLogContext()
            .MinimumLevel.Override("Microsoft", Serilog.Events.LogEventLevel.Warning)
            .MinimumLevel.Override("System.Net.Http.HttpClient", Serilog.Events.LogEventLevel.Warning)
            .WriteTo.Console(outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}")
            .WriteTo.File(Path.Combine(WorkingPath, "ai_service_.log"), outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}", fileSizeLimitBytes: 10_485_760, flushToDiskInterval: TimeSpan.FromSeconds(10), rollingInterval: RollingInterval.Month, rollOnFileSizeLimit: true, retainedFileCountLimit: 3)
            .CreateLogger();

        // Logging is configured before this try, so a start-up failure is still written to the log
        // file, and the finally always flushes it.
        try
        {
            Serilog.Log.Information("Starting up");
            Serilog.Log.Information($"{(_isAlpha ? "ALPHA" : "Production")} version {System.Reflection.Assembly.GetEntryAssembly().GetName().Version}");

            // Returning here still runs the finally, so "Service closed" is logged.
            if (!TryLoadSettings())
            {
                Serilog.Log.Error("Failed to load settings. Canceled start up");
                return;
            }

            var itemOptions = Settings.GetSection<privoLio.ServicesShared.ItemOptions>();
            // The data directory is reset to WorkingPath when the section is missing, empty, or
            // equal to its default path (ignoring case). This puts item data in the same
            // per-edition folder as the databases.
            if (itemOptions is null || itemOptions.DataDirectory == string.Empty || string.Equals(itemOptions.DataDirectory, itemOptions.GetDefaultPath(), StringComparison.OrdinalIgnoreCase))
            {
                itemOptions ??= new privoLio.ServicesShared.ItemOptions();
                itemOptions.DataDirectory = WorkingPath;
                Settings.OverrideSectionAndSave(itemOptions);
            }

            var portConfiguration = Settings.GetSection<privoLio.ServicesShared.PortConfiguration>();
            privoLio.ServicesShared.PortFinder portFinder = new privoLio.ServicesShared.PortFinder(portConfiguration);
            _usedPort = portFinder.GetFreePort();
            Settings.OverrideSectionAndSave(portConfiguration); // Save found port into config
            Serilog.Log.Information($"Port chosen: {_usedPort}");

            privoLio.NetworkServiceDiscovery.ServiceAdvertiser? advertiser = null;
            var mDNSConfiguration = Settings.GetSection<privoLio.ServicesShared.MDNSConfiguration>();
            if (mDNSConfiguration.Enabled)
            {
                Serilog.Log.Information("Setting up mDNS...");
                string hostName = System.Net.Dns.GetHostName();
                string type = "privoLio_AI_Service";
                // Writes only when the host name or type changed, so an unchanged machine does not
                // rewrite the file on every start.
                if (mDNSConfiguration.Name != hostName || mDNSConfiguration.Type != type)
                {
                    mDNSConfiguration.Name = hostName;
                    mDNSConfiguration.Type = type;
                    Settings.OverrideSectionAndSave(mDNSConfiguration); // Save mDNS config
                }
                // The instance name joins host and type, so a host "PC1" advertises as
                // "PC1_privoLio_AI_Service".
                advertiser = new privoLio.NetworkServiceDiscovery.ServiceAdvertiser($"_cdx_ai_api{(_isAlpha ? "_alpha" : "")}._https._tcp", hostName + "_" + type, (ushort)_usedPort, 60000, 30000);
                advertiser.Start();
                Serilog.Log.Information("Service advertised in mDNS");
            }

            var builder = WebApplication.CreateBuilder(args);
            // Layers the same config.json that Settings writes into the ASP.NET configuration. A
            // missing file is not an error. Values read once below, such as the client base
            // addresses, stay fixed for the process lifetime despite reloadOnChange.
            builder.Configuration.AddJsonFile(_configFileName, optional: true, reloadOnChange: true);

            builder.Host.UseSerilog();

            // Runs under the service manager only on Windows, with no debugger attached and no
            // "--console" argument.
            _isService = OperatingSystem.IsWindows() && !System.Diagnostics.Debugger.IsAttached && !args.Contains("--console");
            if (_isService)
            {
                builder.Host.UseWindowsService();
            }

            builder.WebHost.ConfigureKestrel(options =>
            {
                // Listens on every interface on the chosen port and accepts only HTTPS, using the
                // certificate from Cert.
                options.Listen(System.Net.IPAddress.Any, _usedPort, listenOptions =>
                {
                    listenOptions.UseHttps(new Cert().GetLocalhostCertificate());
                });
            });

            // Checked once at start-up: the preset context and its install service are registered
            // only if the preset file already exists, so a file that appears later needs a
            // restart.
            bool dbPresetRequired = File.Exists(_installDB);

            builder.Services.AddControllers();
            builder.Services.AddDbContext<Models.ItemContext>(opt =>
            {
                opt.UseSqlite("Filename=" + _dbLocation);
                opt.ConfigureWarnings(warnings =>
                {
                    // Stops EF Core from logging an event each time a context is created.
                    warnings.Ignore(Microsoft.EntityFrameworkCore.Diagnostics.CoreEventId.ContextInitialized);
                });
            }, ServiceLifetime.Scoped, ServiceLifetime.Scoped);
            if (dbPresetRequired)
            {
                builder.Services.AddDbContext<Models.PresetItemContext>(opt =>
                {
                    opt.UseSqlite("Filename=" + _installDB);
                    opt.ConfigureWarnings(warnings =>
                    {
                        warnings.Ignore(Microsoft.EntityFrameworkCore.Diagnostics.CoreEventId.ContextInitialized);
                    });
                }, ServiceLifetime.Scoped, ServiceLifetime.Scoped);
            }

            var endpointOptions = builder.Configuration.GetSection("Endpoint").Get<Options.EndpointOptions>() ?? new Options.EndpointOptions();
            // The infinite timeout means requests end only by cancellation or a connection
            // failure. An address that is not absolute makes new Uri throw, which ends start-up in
            // the fatal catch.
            builder.Services.AddHttpClient<ServiceClients.IVelmetorProductionClient, ServiceClients.VelmetorApiClient>(c =>
            {
                c.BaseAddress = new Uri(endpointOptions.ProductionApiAddress);
                c.DefaultRequestVersion = System.Net.HttpVersion.Version11;
                c.Timeout = System.Threading.Timeout.InfiniteTimeSpan;
            });
            builder.Services.AddHttpClient<ServiceClients.IVelmetorEdgeClient, ServiceClients.VelmetorEdgeClient>(c =>
            {
                c.BaseAddress = new Uri(endpointOptions.EdgeApiAddress);
                c.DefaultRequestVersion = System.Net.HttpVersion.Version11;
                c.Timeout = System.Threading.Timeout.InfiniteTimeSpan;
            });
            builder.Services.AddMemoryCache();
            builder.Services.AddSingleton<IAuth, Auth>();

            builder.Services.AddTransient<Services.IOService>();
            builder.Services.AddSingleton<Services.ISingletonJobHelperService, Services.SingletonJobHelperService>();

            if (dbPresetRequired)
            {
                builder.Services.AddHostedService<HostedServices.InstallPresetService>();
            }

            builder.Services.AddHostedService<HostedServices.InitializationService>();

            // The hosted service resolves the singleton, so code that injects UploadService gets
            // the instance that is actually running. A plain AddHostedService would create a
            // second, separate instance.
            builder.Services.AddSingleton<HostedServices.UploadService>();
            builder.Services.AddHostedService<HostedServices.UploadService>(provider => provider.GetRequiredService<HostedServices.UploadService>());

            builder.Services.AddSingleton<HostedServices.DownloadService>();
            builder.Services.AddHostedService<HostedServices.DownloadService>(provider => provider.GetRequiredService<HostedServices.DownloadService>());

            // Registered only as a hosted service, so other code cannot inject this instance.
            builder.Services.AddHostedService<HostedServices.StatusCheckService>();

            builder.Services.AddSingleton<HostedServices.EditResultFileService>();
            builder.Services.AddHostedService<HostedServices.EditResultFileService>(provider => provider.GetRequiredService<HostedServices.EditResultFileService>());

            // Bound once into a singleton object, so later edits to the OnlineUpdate section do
            // not reach it, unlike the Configure registrations below.
            var onlineUpdateConfig = new privoLio.OnlineUpdate.Configuration();
            builder.Configuration.GetSection("OnlineUpdate").Bind(onlineUpdateConfig);

            builder.Services.AddSingleton(onlineUpdateConfig);
            builder.Services.Configure<Options.EndpointOptions>(builder.Configuration.GetSection("Endpoint"));
            builder.Services.Configure<privoLio.ServicesShared.ItemOptions>(builder.Configuration.GetSection(new privoLio.ServicesShared.ItemOptions().SectionKey));
            // ActivatorUtilities fills the remaining constructor parameters from DI and passes the
            // edition-specific id string explicitly.
            builder.Services.AddHostedService(x => ActivatorUtilities.CreateInstance<privoLio.OnlineUpdate.OnlineUpdateHostedService>(x, "PAPIService" + (_isAlpha ? "_Alpha" : "")));

            // Unlike _isService, this ignores "--console", so a console run on Windows without a
            // debugger also switches its directory. A Windows service starts in the system folder,
            // so the current directory and content root are moved to the executable's folder.
            var windows = OperatingSystem.IsWindows() && !System.Diagnostics.Debugger.IsAttached;
            if (windows)
            {
                builder.Services.AddWindowsService();
                var exePath = Process.GetCurrentProcess().MainModule.FileName;
                var path = Path.GetDirectoryName(exePath);
                Directory.SetCurrentDirectory(path);
                builder.Host.UseContentRoot(path);
            }

            var app = builder.Build();

            // Migration runs before app.Run, so it completes before any hosted service starts or
            // any request is served.
            using (var serviceScope = app.Services.GetService<IServiceScopeFactory>().CreateScope())
            {
                var itemContext = serviceScope.ServiceProvider.GetRequiredService<Models.ItemContext>();
                try
                {
                    // Creates the database file if it is missing and applies any pending
                    // migrations.
                    itemContext.Database.Migrate();
                }
                catch
                {
                    // Closing the connection releases the SQLite file before it is renamed with a
                    // yyyyMMdd_HHmmss suffix, so the next start builds a fresh database.
                    itemContext.Database.CloseConnection();
                    if (File.Exists(_dbLocation))
                    {
                        File.Move(_dbLocation, $"{_dbLocation}.{DateTime.Now:yyyyMMdd_HHmmss}.old");
                    }

                    // In Development the error is rethrown to the outer catch and logged as fatal
                    // instead of triggering a restart.
                    if (app.Environment.IsDevelopment())
                    {
                        throw;
                    }

                    // Main returns without running the app; the launched command later stops and
                    // starts the service by name.
                    await RestartService();
                    return;
                }
            }

            app.UseRouting();
            app.UseAuthorization();
            app.MapControllers();

            // Blocks until shutdown. The advertiser is disposed only after a normal return, not
            // when Run throws.
            app.Run();
            if (advertiser != null)
            {
                advertiser.Dispose();
                Serilog.Log.Information("Service unadvertised in mDNS");
            }
        }
        catch (Exception ex)
        {
            Serilog.Log.Fatal(ex, "Application start-up failed");
        }
        finally
        {
            Serilog.Log.Information("Service closed");
            Serilog.Log.CloseAndFlush();
        }
    }

    /// <summary>
    /// Load or create failures are logged rather than thrown, and success is judged only by
    /// Settings.Initialized. On success the entry assembly's version is written into the SystemInfo
    /// section and saved. The four objects passed in define the sections and their defaults.
    /// </summary>
    private static bool TryLoadSettings()
    {
        privoLio.ServicesShared.SystemInfo systemInfo = new privoLio.ServicesShared.SystemInfo();
        Settings = new privoLio.ServicesShared.DefaultSettings(
            _configFileName,
            new object[]
            {
                new privoLio.ServicesShared.PortConfiguration(),
                new privoLio.ServicesShared.MDNSConfiguration(),
                systemInfo,
                new privoLio.ServicesShared.ItemOptions()
            },
            1);

        try
        {
            Settings.LoadOrCreate();
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "Failed to load or create settings file");
        }
        if (Settings.Initialized)
        {
            systemInfo.LastServiceVersion = System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString();
            Settings.OverrideSectionAndSave(systemInfo);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Chains a 5-second wait, sc stop, a 15-second wait and sc start in one cmd process. Because
    /// of &amp;&amp;, each step runs only if the previous one succeeded, so a failed stop also
    /// skips the start.
    /// </summary>
    internal static async Task RestartService()
    {
        if (!_serviceRestarting)
        {
            _serviceRestarting = true;
            Serilog.Log.Information($"Restarting the service...");
            await _restartCooldown;

            try
            {
                System.Diagnostics.Process proc = new System.Diagnostics.Process()
                {
                    StartInfo = new System.Diagnostics.ProcessStartInfo()
                    {
                        FileName = "cmd.exe",
                        //"&& sc start" is not possible, after service stop the next command "sc start" results in overlapping operation and will not start the service
                        Arguments = $"cmd.exe /C timeout 5 && sc stop \"{_serviceName}\" && timeout 15 && sc start \"{_serviceName}\"",
                        RedirectStandardOutput = true,
                        UseShellExecute = false,
                        CreateNoWindow = true
                    }
                };
                proc.Start();
            }
            catch (Exception e)
            {
                // Clearing the flag lets a later call try the restart again.
                _serviceRestarting = false;
                Serilog.Log.Fatal(e.Message);
                if (e.InnerException != null)
                {
                    Serilog.Log.Fatal(e.InnerException.Message);
                }
            }
        }
    }
}
