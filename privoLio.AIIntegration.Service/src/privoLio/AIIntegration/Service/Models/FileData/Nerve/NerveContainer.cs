namespace privoLio.AIIntegration.Service.Models.FileData.Nerve
{
    /// <summary>
    /// The nerve canals found in a CBCT result.
    /// </summary>
    public class NerveContainer
    {
        public List<NerveData> Nerves { get; set; } = new();
    }

    public class NerveData
    {
        public NerveType Type { get; set; }
        public List<double[]> Points { get; set; } = new();
    }
}
