/*
 * Shared numeric layout values for the pointing arrow, info box margins and borders, and highlight
 * borders, plus two string keys named Header and Description.
 */
namespace ZalvaTix
{
    public static class Constants
    {
        public const double DefaultRelative = 0;

        public const int ArrowWidth = 120;
        public const int PointingDelta = 28;

        public const int InfoboxMargin = 10;
        public const int InfoboxBorderWidth = 6;
        public const int HighlightBorderThikness = 4;
        public const double HighlightBorderMargin = 1;

        public const string InfoboxHeader = "Header";
        public const string InfoboxDescription = "Description";
    }
}
