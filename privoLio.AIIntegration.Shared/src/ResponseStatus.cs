namespace privoLio.AIIntegration.Shared;

/// <summary>
/// Represents possible response status definitions.
/// </summary>
public enum ResponseStatus
{
    /// <summary>
    /// First member, value 0, so an unset status reads as Undefined.
    /// </summary>
    Undefined,
    Success,
    NotFound,
    AlreadyExists,
    BadParams,
    ModelError,
    Error,
    Unauthorized,
    RemoteOffline,
    Ok = Success
}
