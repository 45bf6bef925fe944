/*
 * Sort direction for list queries; Unspecified, the zero default, states no order.
 */
namespace privoLio.AIIntegration.Service.Models.Velmetor.Enums
{
    public enum SortOrder
    {
        Unspecified = 0,
        Ascending,
        Descending
    }
}
