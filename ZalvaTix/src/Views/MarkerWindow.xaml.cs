/*
 * Keeps a transparent overlay aligned with a context window and frames the highlighted controls,
 * cutting holes in the shadow at each frame. Added controls are watched for PositionOrSizeChanged,
 * and any change runs Redraw. Redraw refreshes the context and the controls through MappingTree,
 * moves and sizes the window, rebuilds the rectangle table keyed by control hash code, redraws the
 * frames and reports the union of the highlights through HighlightAreaChanged. Pixel values are
 * divided by the window's horizontal DPI scale to get WPF units. Keys and the close button are
 * turned into navigation events for the caller.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using ZalvaTix.Classes;
using ZalvaTix.Classes.CustomEventArgs;
using ZalvaTix.Interfaces;

namespace ZalvaTix.Views
{
    /// <summary>
    /// Transparent overlay above a context window: shades it and frames the highlighted controls.
    /// Right/Left/Escape keys and the close button raise NavigateNext, NavigateBack and Canceled.
    /// </summary>
    public partial class MarkerWindow : Window, IOverlayWindow, IOverlay
    {
        /// <summary>
        /// Its bounds give the window's position and size, and highlight positions are measured
        /// from its top-left corner.
        /// </summary>
        private readonly WinControl context;
        private readonly ObservableCollection<TControl> controls = new ObservableCollection<TControl>();
        /// <summary>
        /// Rectangles in window units, relative to the window's top-left. Redraw keys them by
        /// control hash code; AddRect callers may use their own keys.
        /// </summary>
        private readonly Dictionary<int, Rect> rects = new Dictionary<int, Rect>();
        /// <summary>
        /// A single rectangle drawn with the others but left out of the union UpdateInfoLayout
        /// reports; ClearRects removes it.
        /// </summary>
        private Rect? extraRect;

        public event EventHandler NavigateNext;
        public event EventHandler NavigateBack;
        public event EventHandler Canceled;
        public event EventHandler<HighlightAreaChangedEventArgs> HighlightAreaChanged;

        public bool IsClosed { get; private set; }

        public ObservableCollection<TControl> HighlightedControls => controls;

        public Visibility ShadowVisible
        {
            get => shadow.Visibility;
            set => shadow.Visibility = value;
        }

        public bool CloseButtonLeft
        {
            get => btClose.HorizontalAlignment == HorizontalAlignment.Left;
            set => btClose.HorizontalAlignment = value ? HorizontalAlignment.Left : HorizontalAlignment.Right;
        }

        public MarkerWindow(WinControl context)
        {
            InitializeComponent();
            this.context = context;
            PreviewKeyDown += MarkerWindow_PreviewKeyDown;
        }

        public void AddControl(TControl control)
        {
            // Duplicates are ignored so the handler is never attached twice; adding does not
            // redraw, so the new control appears on the next Redraw.
            if (!controls.Contains(control))
            {
                controls.Add(control);
                control.PositionOrSizeChanged += Control_PositionOrSizeChanged;
            }
        }

        public void RemoveControl(TControl control)
        {
            // Detaching a handler that was never attached has no effect, so this is harmless for
            // controls that were never added.
            control.PositionOrSizeChanged -= Control_PositionOrSizeChanged;
            controls.Remove(control);
            Redraw();
        }

        public ObservableCollection<TControl> GetControls() => controls;

        public void ClearControls()
        {
            foreach (TControl control in controls)
            {
                control.PositionOrSizeChanged -= Control_PositionOrSizeChanged;
            }
            controls.Clear();
            Redraw();
        }

        /// <summary>
        /// Reads the context's rectangle and those of the highlighted window controls from the
        /// system again, then lays the window over its context and frames every highlighted control.
        /// </summary>
        public void Redraw()
        {
            MappingTree.GetProperties(context);
            foreach (TControl control in controls)
            {
                // Detached while reading, so the new rectangle does not start a nested Redraw.
                control.PositionOrSizeChanged -= Control_PositionOrSizeChanged;
                MappingTree.GetProperties(control);
                control.PositionOrSizeChanged += Control_PositionOrSizeChanged;
            }
            // Example: at a DPI scale of 1.5, a context whose left edge is at 300 pixels is placed
            // at 200 units. Height is also divided by the horizontal scale.
            SetPosition(ToUnits(context.Left), ToUnits(context.Top));
            SetSize((int)ToUnits(context.Width), (int)ToUnits(context.Height));
            ClearRects();
            foreach (TControl control in controls)
            {
                Rect highlight = control.GetHighlightRect();
                // Offsets are taken from the context's corner before scaling. Example: at scale
                // 1.5, a control at 450 pixels in a context at 300 gets x = 100. The int cast
                // truncates the fractions.
                AddRect(control.GetHashCode(), (int)ToUnits(highlight.Left - context.Left), (int)ToUnits(highlight.Top - context.Top),
                    (int)ToUnits(highlight.Width), (int)ToUnits(highlight.Height));
            }
            Highlight();
            UpdateInfoLayout();
        }

        /// <summary>
        /// Negative sizes are clamped to zero because the Rect constructor throws on them.
        /// </summary>
        public void AddRect(int hashKey, int x, int y, int width, int height) => rects[hashKey] = new Rect(x, y, Math.Max(0, width), Math.Max(0, height));

        public void UpdateRect(int hashKey, int x, int y, int width, int height)
        {
            // Unknown keys are ignored, so UpdateRect can only move rectangles that already exist.
            if (rects.ContainsKey(hashKey))
            {
                AddRect(hashKey, x, y, width, height);
                Highlight();
            }
        }

        public void ClearRects()
        {
            rects.Clear();
            extraRect = null;
        }

        public void SetSize(int width, int height)
        {
            // Clamped because WPF rejects a negative Width or Height.
            Width = Math.Max(0, width);
            Height = Math.Max(0, height);
        }

        public void SetPosition(double left, double top)
        {
            Left = left;
            Top = top;
        }

        /// <summary>
        /// Draws a frame for every rectangle and cuts the rectangles out of the shadow, so that
        /// clicks on the highlighted controls pass through the window.
        /// </summary>
        public void Highlight()
        {
            highlightCanvas.Children.Clear();
            // The clip starts as the whole window, and each rectangle is cut out of it below.
            Geometry shadowClip = new RectangleGeometry(new Rect(0, 0, Width, Height));
            foreach (Rect rect in rects.Values.Concat(extraRect.HasValue ? new[] { extraRect.Value } : Array.Empty<Rect>()))
            {
                // The frame grows by thickness plus margin on every side so the stroke stays
                // outside the control. Example: with thickness 2 and margin 3, a 100-wide
                // rectangle gets a 110-wide frame placed 5 units to its left.
                var frame = new Rectangle
                {
                    Width = rect.Width + 2 * (Constants.HighlightBorderThikness + Constants.HighlightBorderMargin),
                    Height = rect.Height + 2 * (Constants.HighlightBorderThikness + Constants.HighlightBorderMargin),
                    Stroke = Brushes.OrangeRed,
                    StrokeThickness = Constants.HighlightBorderThikness
                };
                System.Windows.Controls.Canvas.SetLeft(frame, rect.Left - Constants.HighlightBorderThikness - Constants.HighlightBorderMargin);
                System.Windows.Controls.Canvas.SetTop(frame, rect.Top - Constants.HighlightBorderThikness - Constants.HighlightBorderMargin);
                highlightCanvas.Children.Add(frame);
                // Exclude cuts the rectangle out of the shadow's clip, so no shade is drawn over
                // the control.
                shadowClip = Geometry.Combine(shadowClip, new RectangleGeometry(rect), GeometryCombineMode.Exclude, null);
            }
            shadow.Clip = shadowClip;
        }

        public void HighlightRect(int x, int y, int width, int height)
        {
            // Replaces any earlier extra rectangle, because only one is kept.
            extraRect = new Rect(x, y, Math.Max(0, width), Math.Max(0, height));
            Highlight();
        }

        /// <summary>
        /// Tells the info window where the highlights are now, in screen units.
        /// </summary>
        public void UpdateInfoLayout()
        {
            Rect? area = null;
            foreach (Rect rect in rects.Values)
            {
                // Adding the window's Left and Top turns window-relative rectangles into screen
                // units. With no rectangles, area stays null and the event carries null.
                var onScreen = new Rect(Left + rect.Left, Top + rect.Top, rect.Width, rect.Height);
                area = area.HasValue ? Rect.Union(area.Value, onScreen) : onScreen;
            }
            HighlightAreaChanged?.Invoke(this, new HighlightAreaChangedEventArgs(area));
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Set before the base handling, so Closing handlers already see true. It stays true
            // even if a handler cancels the close.
            IsClosed = true;
            base.OnClosing(e);
        }

        private double ToUnits(double pixels)
        {
            // DpiScaleX is 1.0 at 96 DPI, so at standard scaling pixels and units are equal.
            return pixels / VisualTreeHelper.GetDpi(this).DpiScaleX;
        }

        private void Control_PositionOrSizeChanged(object sender, EventArgs e)
        {
            Redraw();
        }

        private void MarkerWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Other keys fall through, and e.Handled is never set, so every key still reaches the
            // focused element.
            switch (e.Key)
            {
                case Key.Right:
                    NavigateNext?.Invoke(this, EventArgs.Empty);
                    break;
                case Key.Left:
                    NavigateBack?.Invoke(this, EventArgs.Empty);
                    break;
                case Key.Escape:
                    Canceled?.Invoke(this, EventArgs.Empty);
                    break;
            }
        }

        /// <summary>
        /// Has the same effect as pressing Escape.
        /// </summary>
        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            Canceled?.Invoke(this, EventArgs.Empty);
        }
    }
}
