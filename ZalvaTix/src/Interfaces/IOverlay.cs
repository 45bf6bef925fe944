/*
 * Contract for an overlay that draws rectangles keyed by an integer hash, can be resized, moved
 * and highlighted, refreshes its info layout, reports whether it is closed, and raises next and
 * back navigation events.
 */
using System;

namespace ZalvaTix.Interfaces
{
    public interface IOverlay
    {
        event EventHandler NavigateNext;
        event EventHandler NavigateBack;

        bool IsClosed { get; }

        void AddRect(int hashKey, int x, int y, int width, int height);
        void UpdateRect(int hashKey, int x, int y, int width, int height);
        void ClearRects();
        void SetSize(int width, int height);
        void SetPosition(double left, double top);
        void Highlight();
        void HighlightRect(int x, int y, int width, int height);
        void UpdateInfoLayout();
    }
}
