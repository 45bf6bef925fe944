/*
 * Starts a separate program process for each case, with HTTPS enabled and a given last-run
 * version. It checks that a request carrying a token opens over HTTPS, for the current version and
 * for a later one. The temporary folder with the config is removed in finally, after the using
 * declaration has disposed the process.
 */
using System.Net;
using System.Text.Json.Nodes;
using Tests.Common;

namespace WSIG.Tests;

public class HttpsTests
{
    [Theory]
    [InlineData("1.3.5.1")]
    [InlineData("1.3.10.0")]
    public async Task HttpsIsServedWhenEnabledForTheCurrentOrALaterVersion(string lastVersion)
    {
        string folder = Directory.CreateTempSubdirectory("wsig-https").FullName;
        int port = TestProcess.FreePort();
        var config = new JsonObject
        {
            ["Settings"] = new JsonObject
            {
                ["port"] = new JsonObject { ["modus"] = "hybrid", ["chosenPort"] = port, ["httpsEnabled"] = true },
                ["export"] = new JsonObject { ["path"] = Path.Combine(folder, "export") },
                ["onlineUpdate"] = new JsonObject { ["enabled"] = false },
                ["systemInfo"] = new JsonObject { ["LastWSIGVersion"] = lastVersion }
            }
        };
        File.WriteAllText(Path.Combine(folder, "wsig.config.json"), config.ToJsonString());
        try
        {
            using var wsig = new TestProcess("WSIG", "WSIG", "--console", folder);
            await wsig.WaitForPortAsync(port);
            // The server's certificate is accepted by its subject text instead of by chain
            // validation.
            using var handler = new HttpClientHandler { ServerCertificateCustomValidationCallback = (_, cert, _, _) => cert!.Subject.Contains("privoLio WSIG service") };
            using var client = new HttpClient(handler);
            var form = new MultipartFormDataContent { { new StringContent("<authentication-token-2>"), "x-token" } };

            var response = await client.PostAsync($"https://127.0.0.1:{port}/wsig/chairside/open", form);

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        }
        finally
        {
            // This runs after the using declaration inside try has disposed the process.
            Directory.Delete(folder, true);
        }
    }
}
