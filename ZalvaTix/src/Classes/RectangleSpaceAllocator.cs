using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ZalvaTix.Classes
{
    /// <summary>
    /// Finds room for a rectangle inside a working area around blocked areas.
    /// </summary>
    public class RectangleSpaceAllocator
    {
        private Rect workingArea;
        private readonly List<Rect> blockedAreas = new List<Rect>();

        public RectangleSpaceAllocator(Rect workingArea)
        {
            this.workingArea = workingArea;
        }

        /// <summary>
        /// Sets a new working area and frees every blocked area.
        /// </summary>
        public void ResetWorkingArea(Rect area)
        {
            workingArea = area;
            blockedAreas.Clear();
        }

        public void AddBlockedArea(Rect area)
        {
            blockedAreas.Add(area);
        }

        /// <summary>
        /// True when the rectangle overlaps a blocked area by more than an edge.
        /// </summary>
        public bool IsIntersectingWithBlockedAreas(Rect rect)
        {
            return blockedAreas.Any(blocked =>
            {
                Rect overlap = Rect.Intersect(blocked, rect);
                return !overlap.IsEmpty && overlap.Width > 0 && overlap.Height > 0;
            });
        }

        /// <summary>
        /// Looks for a place of the rectangle's size inside the working area that overlaps no
        /// blocked area, trying the area's corners and the edges of the blocked areas.
        /// </summary>
        public bool TryGetFreeAreaFor(Rect rect, out Rect freeArea)
        {
            var lefts = new List<double> { workingArea.Left, workingArea.Right - rect.Width };
            var tops = new List<double> { workingArea.Top, workingArea.Bottom - rect.Height };
            foreach (Rect blocked in blockedAreas)
            {
                lefts.Add(blocked.Right);
                lefts.Add(blocked.Left - rect.Width);
                tops.Add(blocked.Bottom);
                tops.Add(blocked.Top - rect.Height);
            }
            foreach (double top in tops)
            {
                foreach (double left in lefts)
                {
                    var candidate = new Rect(left, top, rect.Width, rect.Height);
                    if (workingArea.Contains(candidate) && !IsIntersectingWithBlockedAreas(candidate))
                    {
                        freeArea = candidate;
                        return true;
                    }
                }
            }
            freeArea = Rect.Empty;
            return false;
        }

        /// <summary>
        /// The largest of the strips left, right, above and below all blocked areas; the whole
        /// working area when nothing is blocked.
        /// </summary>
        public Rect GetLargestFreeArea()
        {
            if (blockedAreas.Count == 0)
            {
                return workingArea;
            }
            Rect blockedUnion = blockedAreas.Aggregate(Rect.Empty, (union, blocked) => Rect.Union(union, blocked));
            blockedUnion.Intersect(workingArea);
            if (blockedUnion.IsEmpty)
            {
                return workingArea;
            }
            var strips = new[]
            {
                new Rect(workingArea.Left, workingArea.Top, blockedUnion.Left - workingArea.Left, workingArea.Height),
                new Rect(blockedUnion.Right, workingArea.Top, workingArea.Right - blockedUnion.Right, workingArea.Height),
                new Rect(workingArea.Left, workingArea.Top, workingArea.Width, blockedUnion.Top - workingArea.Top),
                new Rect(workingArea.Left, blockedUnion.Bottom, workingArea.Width, workingArea.Bottom - blockedUnion.Bottom),
            };
            return strips.OrderByDescending(strip => strip.Width * strip.Height).First();
        }
    }
}
