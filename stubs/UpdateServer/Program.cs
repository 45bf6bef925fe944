// Stand-in for the online update SOAP server (OnlineUpdateWebService.asmx), used by the 004 client in
// 001 and 008. It answers CheckConnection and GetOnlineUpdateInfo from a folder of offered updates,
// one sub-folder per product id holding the update files, and serves those files.
// Start: dotnet UpdateServer.dll --urls https://127.0.0.1:PORT --updates FOLDER --cert PEMFILE
using System.Xml.Linq;
using Stubs;

var builder = WebApplication.CreateBuilder(args);
var certificate = StubCertificate.LoadOrCreate(builder.Configuration["cert"] ?? "stub-cert.pem");
builder.WebHost.ConfigureKestrel(options => options.ConfigureHttpsDefaults(https => https.ServerCertificate = certificate));
string updates = Path.GetFullPath(builder.Configuration["updates"] ?? "updates");
var app = builder.Build();

app.MapPost("/OnlineUpdate/OnlineUpdateWebService.asmx", async (HttpRequest request) =>
{
    var soap = await SoapRequest.ReadAsync(request);
    switch (soap.Operation)
    {
        case "CheckConnection":
            return soap.Answer(("CheckConnectionResult", "1"));
        case "GetOnlineUpdateInfo":
            string product = Path.GetFileName(soap.Value("ProductID") ?? "");
            string folder = Path.Combine(updates, product);
            string? file = product.Length > 0 && Directory.Exists(folder) ? Directory.GetFiles(folder).Order().LastOrDefault() : null;
            if (file == null)
            {
                return soap.Answer();
            }
            string url = $"{request.Scheme}://{request.Host}/files/{Uri.EscapeDataString(product)}/{Uri.EscapeDataString(Path.GetFileName(file))}";
            var info = new XElement("Update", new XAttribute("Url", url), new XAttribute("CommandLineParameter", ""));
            return soap.Answer(("GetOnlineUpdateInfoResult", info.ToString()));
        default:
            return Results.BadRequest();
    }
});

app.MapGet("/files/{product}/{file}", (string product, string file) =>
{
    string path = Path.Combine(updates, Path.GetFileName(product), Path.GetFileName(file));
    return File.Exists(path) ? Results.File(path, "application/octet-stream", file) : Results.NotFound();
});

app.Run();
