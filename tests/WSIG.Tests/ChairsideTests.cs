/*
 * Tests the chairside endpoints of one running program, shared through the fixture: opening with a
 * token, submitting files to the export folder, and the background online update that writes
 * settings back. Requests are multipart forms from Form, which adds only the fields it is given,
 * so a test can omit or swap the token and partner id. All tests share one process and one export
 * folder, so each one submits under its own file name.
 */
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using Tests.Common;

namespace WSIG.Tests;

public class ChairsideTests : IClassFixture<WsigFixture>
{
    /// <summary>
    /// Token must be accepted by the program, while Partner is a partner id and not a token; the
    /// refusal checks depend on the two values being different.
    /// </summary>
    private const string Token = "<authentication-token-1>";
    private const string Partner = "<partner-id-2>";
    private readonly WsigFixture _wsig;

    public ChairsideTests(WsigFixture wsig)
    {
        _wsig = wsig;
    }

    private static MultipartFormDataContent Form(string? token, string? partner, string? fileName = null, byte[]? content = null)
    {
        var form = new MultipartFormDataContent();
        if (token != null) form.Add(new StringContent(token), "x-token");
        if (partner != null) form.Add(new StringContent(partner), "partner-id");
        // content must be non-null whenever fileName is given.
        if (fileName != null) form.Add(new ByteArrayContent(content!), "file", fileName);
        return form;
    }

    [Fact]
    public async Task OpenAcceptsASeededTokenOnly()
    {
        var accepted = await _wsig.Client.PostAsync("open", Form(Token, null));
        Assert.Equal(HttpStatusCode.OK, accepted.StatusCode);
        Assert.Equal("ACCEPTED", await accepted.Content.ReadAsStringAsync());

        var refused = await _wsig.Client.PostAsync("open", Form("wrong", null));
        Assert.Equal(HttpStatusCode.Forbidden, refused.StatusCode);

        // The partner id is refused in the token field, so a value accepted as partner id does not
        // open.
        var partnerAsToken = await _wsig.Client.PostAsync("open", Form(Partner, null));
        Assert.Equal(HttpStatusCode.Forbidden, partnerAsToken.StatusCode);
    }

    [Fact]
    public async Task SubmitExportsThePlainFileWithItsChecksum()
    {
        byte[] content = "scan data"u8.ToArray();

        var response = await _wsig.Client.PostAsync("submit", Form(Token, Partner, "scan.stl", content));

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var result = JsonNode.Parse(await response.Content.ReadAsStringAsync())!;
        // The checksum is the uppercase hex SHA-256 of the uploaded bytes, which is the form
        // Convert.ToHexString produces.
        Assert.Equal(Convert.ToHexString(SHA256.HashData(content)), result["checksum"]!.GetValue<string>());
        Assert.Equal("scan.stl", result["filename"]!.GetValue<string>());
        Assert.Equal(content, File.ReadAllBytes(Path.Combine(_wsig.ExportPath, "scan.stl")));
    }

    [Fact]
    public async Task SubmitAdds_InfoCdx_ToA3oxzContainer()
    {
        // Builds a .3oxz container in memory: a zip holding an order.3ox XML and the model it
        // names. leaveOpen true keeps the stream usable after the archive is disposed, and that
        // dispose writes the zip's directory.
        var container = new MemoryStream();
        using (var zip = new ZipArchive(container, ZipArchiveMode.Create, true))
        {
            using (var writer = new StreamWriter(zip.CreateEntry("order.3ox").Open()))
            {
                writer.Write("""<?xml version="1.0"?><Order OrderNo="A-17"><Patient><LastName>Doe</LastName></Patient><Model>upper.stl</Model></Order>""");
            }
            using (var writer = new StreamWriter(zip.CreateEntry("upper.stl").Open()))
            {
                writer.Write("solid upper");
            }
        }

        var response = await _wsig.Client.PostAsync("submit", Form(Token, Partner, "case.3oxz", container.ToArray()));

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // The checksum covers the submitted container, not the exported copy, which gains
        // info.cdx.
        Assert.Equal(Convert.ToHexString(SHA256.HashData(container.ToArray())), JsonNode.Parse(await response.Content.ReadAsStringAsync())!["checksum"]!.GetValue<string>());
        using var exported = ZipFile.OpenRead(Path.Combine(_wsig.ExportPath, "case.3oxz"));
        Assert.NotNull(exported.GetEntry("upper.stl"));
        using var info = exported.GetEntry("info.cdx")!.Open();
        var cdx = XDocument.Load(info).Root!;
        Assert.Equal("Order", cdx.Element("source")!.Value);
        Assert.True(DateTime.TryParse(cdx.Element("created")!.Value, out _));
        // info.cdx lists order values as item elements keyed by name. Here the OrderNo attribute
        // and the nested Patient/LastName element both appear, as A-17 and Doe.
        var items = cdx.Element("order")!.Elements("item").ToDictionary(i => i.Attribute("name")!.Value, i => i.Value);
        Assert.Equal("A-17", items["OrderNo"]);
        Assert.Equal("Doe", items["LastName"]);
    }

    [Fact]
    public async Task SubmitWithoutTokenIsForbiddenAndExportsNothing()
    {
        var response = await _wsig.Client.PostAsync("submit", Form(null, Partner, "forbidden.stl", [1, 2, 3]));

        Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
        Assert.False(File.Exists(Path.Combine(_wsig.ExportPath, "forbidden.stl")));

        // Token and partner id swapped is refused as well, and still nothing is exported.
        var swapped = await _wsig.Client.PostAsync("submit", Form(Partner, Token, "forbidden.stl", [1, 2, 3]));
        Assert.Equal(HttpStatusCode.Forbidden, swapped.StatusCode);
        Assert.False(File.Exists(Path.Combine(_wsig.ExportPath, "forbidden.stl")));
    }

    [Fact]
    public async Task OnlineUpdateDownloadsTheOfferedFileAndSettingsAreWrittenBack()
    {
        string downloaded = Path.Combine(_wsig.Folder, "updates", "wsig-setup-9.0.0.0.exe");
        // The update check begins about a second after start. This polls for up to 100 × 200 ms =
        // 20 s until the file exists and is non-empty, because the file can exist before its
        // content is written.
        for (int i = 0; i < 100 && !(File.Exists(downloaded) && new FileInfo(downloaded).Length > 0); i++)
        {
            await Task.Delay(200);
        }
        Assert.Equal("offered update", File.ReadAllText(downloaded));

        var settings = JsonNode.Parse(File.ReadAllText(Path.Combine(_wsig.Folder, "wsig.config.json")))!["Settings"]!;
        Assert.Equal(_wsig.Port, settings["port"]!["chosenPort"]!.GetValue<int>());
        Assert.Equal("1.3.5.1", settings["systemInfo"]!["LastWSIGVersion"]!.GetValue<string>());
    }
}
