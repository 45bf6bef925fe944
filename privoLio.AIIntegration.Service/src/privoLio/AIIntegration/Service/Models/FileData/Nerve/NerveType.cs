/*
 * Side of a nerve; Undefined is the zero default when no side is set.
 */
namespace privoLio.AIIntegration.Service.Models.FileData.Nerve
{
    public enum NerveType
    {
        Undefined = 0,
        Left,
        Right,
    }
}
