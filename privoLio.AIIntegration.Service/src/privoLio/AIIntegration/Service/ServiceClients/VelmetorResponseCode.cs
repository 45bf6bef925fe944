namespace privoLio.AIIntegration.Service.ServiceClients;

/// <summary>
/// This maps response outcomes from the Velmetor server; Zero means no outcome was set.
/// </summary>
public enum VelmetorResponseCode
{
    Undefined = 0,
    Success,
    Unauthorized,
    Forbidden,
    NotFound,
    Gone,
    ItemNotFound = NotFound,
    DatasetNotFound = Gone
}
