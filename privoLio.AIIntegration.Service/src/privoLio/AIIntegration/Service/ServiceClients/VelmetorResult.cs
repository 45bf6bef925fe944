/*
 * Pairs a response code with optional class-typed content; the generic subclass adds Content while
 * still exposing ResponseCode through the base type.
 */
namespace privoLio.AIIntegration.Service.ServiceClients;

public class VelmetorResult
{
    public VelmetorResponseCode ResponseCode { get; }

    public VelmetorResult(VelmetorResponseCode responseCode)
    {
        ResponseCode = responseCode;
    }
}

public class VelmetorResult<T> : VelmetorResult
    where T : class
{
    public T Content { get; }

    public VelmetorResult(VelmetorResponseCode responseCode, T content)
        : base(responseCode)
    {
        Content = content;
    }
}
