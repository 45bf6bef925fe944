/*
 * Runs a compiled program from the repository as a child "dotnet" process and gathers its standard
 * output and error into one shared buffer. The constructor finds the program's dll by reusing the
 * test assembly's build configuration. Callers pick a loopback port with FreePort, then
 * WaitForPortAsync blocks until the child listens there, reporting the captured output if the
 * child exits first or never listens. Dispose kills the whole process tree. The repository root is
 * found once, by walking up to the folder that holds Backend.slnx.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Tests.Common;

/// <summary>
/// Starts a built program of this repository (a part or a stand-in in stubs/) as its own process and
/// ends it with its children on dispose.
/// </summary>
public sealed class TestProcess : IDisposable
{
    private readonly Process _process;
    private readonly StringBuilder _output = new();

    public static string RepoRoot { get; } = FindRepoRoot();

    public string Output { get { lock (_output) return _output.ToString(); } }

    public TestProcess(string projectFolder, string assemblyName, string arguments, string workingDirectory, IDictionary<string, string>? environment = null)
    {
        // AppContext.BaseDirectory ends in bin/<configuration>/<framework>/, so the parent of the
        // trimmed folder is the configuration name, e.g. Debug. The target program is looked up
        // under that same configuration.
        string configuration = new DirectoryInfo(Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory)).Parent!.Name;
        string dll = Path.Combine(RepoRoot, projectFolder, "bin", configuration, "net10.0", assemblyName + ".dll");
        var start = new ProcessStartInfo("dotnet", $"\"{dll}\" {arguments}")
        {
            WorkingDirectory = workingDirectory,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        // This is set before the caller's variables, so a caller's entry for the same key still
        // replaces it.
        start.Environment["ASPNETCORE_ENVIRONMENT"] = "Production";
        foreach (var pair in environment ?? new Dictionary<string, string>())
        {
            start.Environment[pair.Key] = pair.Value;
        }
        _process = Process.Start(start)!;
        // Both handlers run on pool threads and can interleave, so appends and the Output getter
        // share one lock. Standard output and error land in arrival order in the same buffer.
        _process.OutputDataReceived += (_, e) => { lock (_output) _output.AppendLine(e.Data); };
        _process.ErrorDataReceived += (_, e) => { lock (_output) _output.AppendLine(e.Data); };
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();
    }

    public static int FreePort()
    {
        // Port 0 lets the operating system choose an unused loopback port. The listener is stopped
        // at once so the child can bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>Waits until the process accepts TCP connections on the port.</summary>
    public async Task WaitForPortAsync(int port, int seconds = 60)
    {
        var until = DateTime.UtcNow.AddSeconds(seconds);
        while (DateTime.UtcNow < until)
        {
            // This is checked on every round, so a child that crashed fails the wait at once with
            // its output instead of running out the timeout.
            if (_process.HasExited)
            {
                throw new InvalidOperationException("Process ended early:\n" + Output);
            }
            try
            {
                using var client = new TcpClient();
                await client.ConnectAsync(IPAddress.Loopback, port);
                return;
            }
            catch (SocketException)
            {
                // A refused connection means nothing listens yet, so the connect is retried every
                // 200 ms until the deadline.
                await Task.Delay(200);
            }
        }
        throw new TimeoutException($"Nothing listens on port {port}:\n" + Output);
    }

    public void Dispose()
    {
        if (!_process.HasExited)
        {
            // Kill(true) also ends any processes the child started.
            _process.Kill(true);
            _process.WaitForExit(10000);
        }
        _process.Dispose();
    }

    private static string FindRepoRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        // If no folder up to the root holds the file, Parent becomes null and the loop throws.
        while (!File.Exists(Path.Combine(dir.FullName, "Backend.slnx")))
        {
            dir = dir.Parent!;
        }
        return dir.FullName;
    }
}
