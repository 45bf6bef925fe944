/*
 * Carries a call's ResponseStatus and, in the generic subclass, a typed Content; both are set only
 * by the constructor.
 */
namespace privoLio.AIIntegration.Shared;

public class ApiResultData
{
    public ResponseStatus Status { get; }

    public ApiResultData(ResponseStatus status)
    {
        Status = status;
    }
}

public class ApiResultData<T> : ApiResultData
{
    public T Content { get; }

    public ApiResultData(ResponseStatus status, T content)
        : base(status)
    {
        Content = content;
    }
}
