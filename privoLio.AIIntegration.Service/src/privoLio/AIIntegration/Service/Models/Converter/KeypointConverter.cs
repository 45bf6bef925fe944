/*
 * Maps a CBCT result's labelled keypoint lists to a nerve container, keeping only those whose
 * label names a left or right nerve.
 */
using privoLio.AIIntegration.Service.Models.FileData.Nerve;
using privoLio.AIIntegration.Service.Models.Velmetor.Cbct;

namespace privoLio.AIIntegration.Service.Models.Converter;

public static class KeypointConverter
{
    /// <summary>
    /// Keeps the keypoint lists labelled as left or right nerve; other labels are not nerves.
    /// </summary>
    public static NerveContainer ToNerveContainer(this List<CbctKeypoint>? keypoints)
    {
        var container = new NerveContainer();
        foreach (var keypoint in keypoints ?? new List<CbctKeypoint>())
        {
            string label = keypoint.Label?.ToLowerInvariant() ?? string.Empty;
            // Matching ignores case and works on substrings: "Left_Nerve" gives Left, while a
            // label holding "nerve", "left" and "right" is taken as Left because left is tested
            // first.
            NerveType type = label.Contains("nerve") && label.Contains("left") ? NerveType.Left
                : label.Contains("nerve") && label.Contains("right") ? NerveType.Right
                : NerveType.Undefined;
            if (type != NerveType.Undefined)
            {
                container.Nerves.Add(new NerveData { Type = type, Points = keypoint.Points });
            }
        }
        return container;
    }
}
