/*
 * Contract for a window that holds TControl items, lets callers add, remove or read them, and
 * redraws on request.
 */
using ZalvaTix.Classes;
using System.Collections.ObjectModel;

namespace ZalvaTix.Interfaces
{
    public interface IOverlayWindow
    {
        void AddControl(TControl control);

        void RemoveControl(TControl control);

        ObservableCollection<TControl> GetControls();

        void Redraw();
    }
}
