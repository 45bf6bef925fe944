// Stand-in for the licensing/authentication SOAP services (AuthService and AuthServiceEdge of 001).
// A licence server is not rebuilt: this one is reachable but ALWAYS refuses, whatever licence it is
// given: no token from any Authenticate call, not allowed from any IsAllowed call.
// Start: dotnet LicensingServer.dll --urls https://127.0.0.1:PORT --cert PEMFILE
using Stubs;

var builder = WebApplication.CreateBuilder(args);
var certificate = StubCertificate.LoadOrCreate(builder.Configuration["cert"] ?? "stub-cert.pem");
builder.WebHost.ConfigureKestrel(options => options.ConfigureHttpsDefaults(https => https.ServerCertificate = certificate));
var app = builder.Build();

app.MapPost("/Velmetor/{service}.asmx", async (HttpRequest request) =>
{
    var soap = await SoapRequest.ReadAsync(request);
    return soap.Operation switch
    {
        "CheckConnection" => soap.Answer(("CheckConnectionResult", "1")),
        "IsAllowedZALNOMEX" => soap.Answer(("return", "false")),
        _ => soap.Answer()
    };
});

app.Run();
