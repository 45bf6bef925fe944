// Part of the stand-ins in stubs/: reads a SOAP 1.1 request and writes a SOAP 1.1 answer for the
// generated WCF clients of this repository (operation element in, "<operation>Response" element out,
// in the namespace the request used).
using System.Text;
using System.Xml.Linq;

namespace Stubs;

public record SoapRequest(string Operation, XNamespace Namespace, XElement Body)
{
    public string? Value(string name) => Body.Elements().FirstOrDefault(e => e.Name.LocalName == name)?.Value;

    public static async Task<SoapRequest> ReadAsync(HttpRequest request)
    {
        var document = await XDocument.LoadAsync(request.Body, LoadOptions.None, request.HttpContext.RequestAborted);
        var body = document.Root!.Elements().First(e => e.Name.LocalName == "Body").Elements().First();
        return new SoapRequest(body.Name.LocalName, body.Name.Namespace, body);
    }

    /// <summary>The answer element holds the given children (name, value) in the request's namespace.</summary>
    public IResult Answer(params (string Name, string Value)[] children)
    {
        XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
        var answer = new XElement(Namespace + (Operation + "Response"), children.Select(c => new XElement(Namespace + c.Name, c.Value)));
        var envelope = new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", soap), new XElement(soap + "Body", answer));
        return Results.Text(envelope.ToString(SaveOptions.DisableFormatting), "text/xml; charset=utf-8", Encoding.UTF8);
    }
}
