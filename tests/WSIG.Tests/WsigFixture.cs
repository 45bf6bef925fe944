/*
 * Prepares the chairside tests' environment: a temporary folder with the config, an update server
 * process offering one file over HTTPS, and the program under test pointed at both.
 * InitializeAsync starts the update server first and waits until it listens, because the program's
 * update check starts one second after launch. DisposeAsync stops the program before the update
 * server and deletes the folder last.
 */
using System.Text.Json.Nodes;
using Tests.Common;

namespace WSIG.Tests;

/// <summary>
/// One WSIG started as a user starts it (--console, wsig.config.json in its working folder), with the
/// update server stand-in offering one update file for WSIG.
/// </summary>
public sealed class WsigFixture : IAsyncLifetime
{
    public string Folder { get; } = Directory.CreateTempSubdirectory("wsig").FullName;
    public string ExportPath => Path.Combine(Folder, "export");
    public int Port { get; } = TestProcess.FreePort();
    public HttpClient Client { get; private set; } = null!;
    private TestProcess? _updateServer;
    private TestProcess? _wsig;

    public string Output => _wsig?.Output ?? "";

    public async Task InitializeAsync()
    {
        // The update server gets this file name in its working folder, and the program gets the
        // full path through SSL_CERT_FILE, the OpenSSL variable for trusted certificates, so its
        // HTTPS calls to localhost can be verified.
        string certificate = Path.Combine(Folder, "stub-cert.pem");
        int updatePort = TestProcess.FreePort();
        Directory.CreateDirectory(Path.Combine(Folder, "offered", "WSIGSrv"));
        File.WriteAllText(Path.Combine(Folder, "offered", "WSIGSrv", "wsig-setup-9.0.0.0.exe"), "offered update");
        // The --updates and --cert paths are relative to Folder, the server's working directory.
        _updateServer = new TestProcess("stubs/UpdateServer", "UpdateServer", $"--urls https://127.0.0.1:{updatePort} --updates offered --cert stub-cert.pem", Folder);
        await _updateServer.WaitForPortAsync(updatePort);

        var config = new JsonObject
        {
            ["Settings"] = new JsonObject
            {
                ["port"] = new JsonObject { ["modus"] = "hybrid", ["chosenPort"] = Port },
                ["export"] = new JsonObject { ["path"] = ExportPath },
                ["onlineUpdate"] = new JsonObject
                {
                    ["dueTime"] = "00:00:01",
                    ["serverAddress"] = $"https://localhost:{updatePort}/OnlineUpdate/OnlineUpdateWebService.asmx"
                }
            }
        };
        File.WriteAllText(Path.Combine(Folder, "wsig.config.json"), config.ToJsonString());
        _wsig = new TestProcess("WSIG", "WSIG", "--console", Folder, new Dictionary<string, string> { ["SSL_CERT_FILE"] = certificate });
        await _wsig.WaitForPortAsync(Port);
        // The base address ends in a slash, so relative paths such as "open" resolve beneath
        // /wsig/chairside/.
        Client = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{Port}/wsig/chairside/") };
    }

    public Task DisposeAsync()
    {
        Client?.Dispose();
        _wsig?.Dispose();
        _updateServer?.Dispose();
        Directory.Delete(Folder, true);
        return Task.CompletedTask;
    }
}
