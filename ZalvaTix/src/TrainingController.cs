/*
 * Runs an interactive lesson overlay on top of other application windows. It loads a training
 * model, offers only the lessons whose license matches and whose entry windows are present, and
 * then walks one lesson's steps as a state machine. Each step names a context window, which is
 * resolved through GetContextCallback or requested with RequestContext. One MarkerWindow per
 * window handle draws the highlights, and a step info window is moved so it stays clear of them.
 * Clicks, Next/Back/Cancel buttons, newly opened windows and met conditions select a
 * LessonStepEvent whose NextLessonStep becomes current through SetStepOfEvent and ApplyLessonStep.
 * MappingTree must be set before lessons are shown or started, and Close tears down every window
 * and all per-lesson state.
 */
using ZalvaTix.Classes;
using ZalvaTix.Enums;
using System;
using System.Collections.Generic;
using ZalvaTix.Classes.LessonStepEvents;
using ZalvaTix.Classes.CustomEventArgs;
using WpfScreenHelper;
using ZalvaTix.Interfaces;
using ZalvaTix.Views;
using System.Windows;
using System.Windows.Interop;
using System.Linq;
using System.Windows.Media.Animation;
using System.Collections.ObjectModel;
using System.Globalization;

namespace ZalvaTix
{
    public class TrainingController : ITrainingController
    {
        #region member variable

        /// <summary>
        /// Loaded lazily by ModelAvailable on first use and reused afterwards. It supplies the
        /// categories, lessons and language texts, and it also loads lessons from files.
        /// </summary>
        private IntegratedTrainingModel model = new IntegratedTrainingModel();
        /// <summary>
        /// One overlay per overlaid window, keyed by that window's handle. Entries are added by
        /// MarkerWindowAvailable and removed by WindowClosed or Close, so a handle never maps to
        /// two overlays.
        /// </summary>
        private Dictionary<IntPtr, MarkerWindow> markerWindows = new Dictionary<IntPtr, MarkerWindow>();
        /// <summary>
        /// Created by the first StartLesson and reused by later ones, with its Lesson swapped.
        /// Close sets it back to null, so it is non-null while a lesson step is being applied.
        /// </summary>
        private StepInfoWindowBase infoWindow;
        /// <summary>
        /// History stack for the Back navigation. SetStepOfEvent pushes only decision steps, and
        /// PreviousStep pops entries from the end.
        /// </summary>
        private List<LessonStep> previousLessonSteps = new List<LessonStep>();
        /// <summary>
        /// Null whenever no lesson is running; most public handlers check it and then do nothing.
        /// </summary>
        private LessonStep currentLessonStep;
        /// <summary>
        /// Handle of the marker window whose highlights ClearHighlights removes before the next
        /// step is applied.
        /// </summary>
        private IntPtr currentContextHandle;
        /// <summary>
        /// Starts with an empty rectangle; UpdateInfoWindowPosition resets it to the current
        /// screen's working area before each placement.
        /// </summary>
        private RectangleSpaceAllocator spaceAllocator = new RectangleSpaceAllocator(default(Rect));

        #endregion member variable
        #region properties

        public MappingTree MappingTree { get; set; }
        /// <summary>
        /// Windows whose highlighted controls are currently shown, keyed by handle. A non-window
        /// control is represented here by its Parent window.
        /// </summary>
        public Dictionary<IntPtr, WinControl> ObservedWinControls { get; } = new Dictionary<IntPtr, WinControl>();
        /// <summary>
        /// True only while Close runs, so that WindowClosed skips its per-window cleanup during
        /// teardown.
        /// </summary>
        public bool IsClosing { get; private set; }
        /// <summary>
        /// Resolves a step's context name to a live window. While it is null, ApplyLessonStep does
        /// nothing for non-completed steps.
        /// </summary>
        public GetContext GetContextCallback { get; set; }
        /// <summary>
        /// Resolves a root handle to a WinControl inside GetRootWindow. While it is null, a root
        /// that is not top-level cannot be resolved.
        /// </summary>
        public GetWinControl GetWinControlCallback { get; set; }

        #endregion properties
        #region public events

        /// <summary>
        /// Raised by ApplyLessonStep for each highlighted control of the step that MappingTree
        /// cannot find, so the host can supply it later through ReportControl.
        /// </summary>
        public event RequestControlEventHandler RequestControl;
        /// <summary>
        /// Raised when the current step's context window cannot be resolved; ContextOpened
        /// reapplies the step once a window with that name opens.
        /// </summary>
        public event RequestContextEventHandler RequestContext;
        public event EventHandler LessonClosed;
        public event ControlClickedEventHandler ControlHighlighted;
        public event ControlClickedEventHandler ControlUnhighlighted;

        #endregion public events

        #region construction
        public TrainingController()
        {
            // Subscribed before the model is loaded, so log messages produced during loading are
            // already forwarded.
            model.ReportLog += Model_ReportLog;
            if (ModelAvailable())
            {
                // The stored language is applied only after a successful load; if loading fails,
                // no language is loaded here.
                model.LoadLanguage(Properties.Settings.Default.Language);
            }
        }

        #endregion construction

        public void ShowWelcome(IntPtr ownerHwnd)
        {
        }

        /// <summary>
        /// Builds the control tree on first use. The lesson list is shown only when a non-zero
        /// owner handle is given and the model is loaded; otherwise the call has no visible effect.
        /// </summary>
        public void ShowLessons(IntPtr ownerHwnd, IntPtr startupOrigin)
        {
            if (!MappingTree.IsInitialized)
            {
                MappingTree.GetInitialControlTree();
            }
            if (ownerHwnd != IntPtr.Zero && ModelAvailable())
            {
                // ShowLessonWindow has already shown the window, so the owner is attached
                // afterwards through the interop helper; that makes the window owned by the
                // caller's native window.
                WindowInteropHelper helper = new System.Windows.Interop.WindowInteropHelper(ShowLessonWindow());
                helper.Owner = ownerHwnd;
                Logging.LogTrainingOpened(startupOrigin);
            }
        }

        private WindowLessons ShowLessonWindow()
        {
            WindowLessons lessonWindow = new WindowLessons(GetAvailableTrainings());
            lessonWindow.LessonSelected += LessonSelectionWindow_LessonSelected;
            // Centers the window on the primary screen's working area: for example, a working area
            // 1920 wide and a window 600 wide give Left = 960 - 300 = 660.
            lessonWindow.Left = Screen.PrimaryScreen.WorkingArea.Width / 2d - lessonWindow.Width / 2d;
            lessonWindow.Top = Screen.PrimaryScreen.WorkingArea.Height / 2d - lessonWindow.Height / 2d;
            lessonWindow.Show();
            // This handler only logs that the training was closed; choosing a lesson goes through
            // LessonSelected instead.
            lessonWindow.ClosedManually += LessonWindow_ClosedManually;
            return lessonWindow;
        }

        private void LessonWindow_ClosedManually(object sender, EventArgs e)
        {
            Logging.LogTrainingClosed();
        }

        /// <summary>
        /// Returns true when the lesson lists no target licenses, and also when no "LicenseType"
        /// entry is stored in the application properties yet. Otherwise it returns true only if
        /// some target license has the stored Type.
        /// </summary>
        private static bool LessonMatchesLicense(Lesson lesson)
        {
            bool matched = true;
            if (lesson.TargetLicenses.Count > 0)
            {
                if (Application.Current.Properties.Contains("LicenseType"))
                {
                    LicenseType licType = (LicenseType)Application.Current.Properties["LicenseType"];
                    matched = lesson.TargetLicenses.FirstOrDefault(licVal => { return licVal.Type == licType; }) != null;
                    Log(string.Format(CultureInfo.InvariantCulture, "lesson: {0}. Current LicenseType: {1}", lesson.Header, Application.Current.Properties["LicenseType"]), LogMsgType.TrainingController);
                }
                else
                {
                    Log("License type not set yet.", LogMsgType.TrainingController);
                }
            }
            return matched;
        }

        /// <summary>
        /// Builds new category objects that hold only the lessons passing the license check and
        /// having an entry available now. Categories left without lessons are dropped. The lesson
        /// objects are shared with the model, so setting Completed here also changes the model's
        /// lessons.
        /// </summary>
        private Collection<TrainingCategory> GetAvailableTrainings()
        {
            bool displayProgress = Properties.Settings.Default.DisplayUserProgress;
            UserProgress userProgress = null;
            if (displayProgress)
            {
                // User progress is read only when the DisplayUserProgress setting is on; otherwise
                // Completed is left as it was.
                userProgress = new UserProgress();
            }
            Collection<TrainingCategory> availableTrainings = new Collection<TrainingCategory>();
            foreach (TrainingCategory trainingCategory in model.TrainingCategories)
            {
                TrainingCategory availableTrainingCategory = new TrainingCategory();
                availableTrainingCategory.HeaderStrings.ClearAndRefillWith(trainingCategory.HeaderStrings);
                availableTrainingCategory.DescriptionStrings.ClearAndRefillWith(trainingCategory.DescriptionStrings);
                
                foreach (Lesson lesson in trainingCategory.Lessons)
                {
                    // The entry check depends on which windows and controls exist at this moment,
                    // so the list can differ between calls.
                    if (LessonMatchesLicense(lesson) && TryGetFirstAvailableEntry(lesson, out _))
                    {
                        availableTrainingCategory.Lessons.Add(lesson);
                        if (displayProgress && userProgress != null)
                        {
                            lesson.Completed = userProgress.IsLessonCompleted(lesson.ID);
                        }
                    }
                }
                if (availableTrainingCategory.Lessons.Count > 0)
                {
                    availableTrainings.Add(availableTrainingCategory);
                }
            }
            return availableTrainings;
        }

        /// <summary>
        /// Scans the entry points in order. The first allowed entry whose control is found becomes
        /// the entry. A forbidden entry whose control is found and visible stops the scan. If
        /// nothing allowed matched and no forbidden control was visible, the lesson's own Context
        /// decides. For example, [allowed A found, forbidden B visible] returns true with A, while
        /// [forbidden B visible, allowed A] returns false.
        /// </summary>
        private bool TryGetFirstAvailableEntry(Lesson lesson, out LessonEntryPoint entry)
        {
            RuntimeLogger.Instance.Log(string.Format(CultureInfo.InvariantCulture, "TryGetFirstAvailableEntry() lesson: {0}", lesson.Header), LogMsgType.TrainingController);
            entry = null;
            bool allContextsAreVisible = true;
            bool contextFound = false;
            if (lesson.EntryPoints.Count > 0)
            {
                foreach (LessonEntryPoint entryItem in lesson.EntryPoints)
                {
                    RuntimeLogger.Instance.Log(string.Format(CultureInfo.InvariantCulture, "entry: Allowed = {0}, Contex = {1}, Control = {2}", entryItem.Allowed, entryItem.Context, entryItem.Control), LogMsgType.TrainingController);
                    if (entryItem.Allowed)
                    {
                        // After the first allowed match, later allowed entries are skipped, but
                        // forbidden entries are still checked until one stops the scan.
                        if (!contextFound)
                        {
                            if (!string.IsNullOrEmpty(entryItem.Context))
                            {
                                // The context window must be known to MappingTree before the
                                // control is searched inside it; a missing context leaves
                                // contextFound false.
                                if (MappingTree.TryGetWinControlByName(entryItem.Context, out WinControl wincon))
                                {
                                    contextFound = MappingTree.TryGetControlOfContext(entryItem.Context, entryItem.Control, out _, out _);
                                }
                            }
                            else
                            {
                                // An entry without a context names a window directly, so that
                                // window's existence is enough.
                                contextFound = MappingTree.TryGetWinControlByName(entryItem.Control, out _);
                            }
                            if (contextFound)
                            {
                                entry = entryItem;
                            }
                        }
                    }
                    else //forbidden
                    {
                        bool controlFound = false;
                        TControl control = null;
                        if (!string.IsNullOrEmpty(entryItem.Context))
                        {
                            if (MappingTree.TryGetWinControlByName(entryItem.Context, out WinControl contextWincon))
                            {
                                controlFound = MappingTree.TryGetControlOfContext(entryItem.Context, entryItem.Control, out _, out control);
                            }
                        }
                        else
                        {
                            controlFound = MappingTree.TryGetWinControlByName(entryItem.Control, out WinControl wincon);
                            if (controlFound)
                            {
                                control = wincon;
                            }
                        }
                        // Despite its name, this flag stays true only while no forbidden control
                        // has been found visible. A missing or hidden forbidden control keeps it
                        // true; control is non-null whenever controlFound is true.
                        allContextsAreVisible = allContextsAreVisible && (!controlFound || !control.Visible);
                        if (!allContextsAreVisible)
                        {
                            break;
                        }
                    }
                }
            }
            // Fallback to the lesson-level context. In this case entry stays null, which makes
            // StartLesson begin at the first step.
            if (allContextsAreVisible && !contextFound)
            {
                if (!string.IsNullOrEmpty(lesson.Context))
                {
                    // Here the context window must also be visible, unlike the allowed entry
                    // points, which only need to exist.
                    contextFound = MappingTree.TryGetWinControlByName(lesson.Context, out WinControl context) && context.Visible;
                }
                else
                {
                    contextFound = true; // allow lesson without context = lessons in menues
                }
            }
            RuntimeLogger.Instance.Log(string.Format(CultureInfo.InvariantCulture, "entry found: {0}", contextFound), LogMsgType.TrainingController);
            return contextFound;
        }

        public void ShowTrainingOverview()
        {
            // Shows every category unfiltered; no LessonSelected handler is attached here, unlike
            // in ShowLessonWindow.
            WindowLessons overviewWindow = new WindowLessons(model.TrainingCategories);
            overviewWindow.Show();
        }

        public void StartLesson(Guid lessonID)
        {
            // Guid.Empty is ignored. An ID that matches no lesson yields null, which the private
            // StartLesson overload also ignores.
            if (lessonID != Guid.Empty)
            {
                if (!MappingTree.IsInitialized) MappingTree.GetInitialControlTree();
                if (ModelAvailable())
                {
                    Log(string.Format(CultureInfo.InvariantCulture, "TC.StartLesson() xml loaded. LessonID: {0}", lessonID), LogMsgType.TrainingController);
                    // Looks up the lesson in every category.
                    var lesson = model.TrainingCategories.SelectMany(category => category.Lessons).FirstOrDefault(item => item.ID == lessonID);
                    StartLesson(lesson);
                }
            }
        }

        public void ReportControl(IntPtr contextHwnd, TControl control)
        {
            if (control == null)
            {
                RuntimeLogger.Instance.Log("WARNING in TrainingController.ReportControl(): control is null", LogMsgType.TrainingController, LogMsgLevel.Default);
                throw new ArgumentNullException(nameof(control));
            }
            if (currentLessonStep != null)
            {
                RuntimeLogger.Instance.Log(string.Format(CultureInfo.InvariantCulture, "Control to be highlighted: {0}", control.Name), LogMsgType.TrainingController, LogMsgLevel.Default);
                // Names are matched with wildcards against each highlighted-control event of the
                // step, and the first match wins. A control that the step does not mention is not
                // highlighted.
                var highlightedControlItem = currentLessonStep.StepEvents.OfType<LseHighlightedControl>().FirstOrDefault(item => WildcardMatch.EqualsWildcard(control.Name, item.ControlName));
                if (highlightedControlItem != null)
                {
                    // Copies the step's relative offsets, sizes and edge locks onto the control
                    // before highlighting, so the marker window draws the highlight with the
                    // step's adjustments.
                    control.PointerEventsDisabled = highlightedControlItem.PointerEventsDisabled;
                    control.RelativeLeft = highlightedControlItem.RelativeLeft;
                    control.RelativeTop = highlightedControlItem.RelativeTop;
                    control.RelativeRight = highlightedControlItem.RelativeRight;
                    control.RelativeBottom = highlightedControlItem.RelativeBottom;
                    control.RelativeWidth = highlightedControlItem.RelativeWidth;
                    control.RelativeHeight = highlightedControlItem.RelativeHeight;
                    control.LockLeft = highlightedControlItem.LockLeft;
                    control.LockTop = highlightedControlItem.LockTop;
                    control.LockRight = highlightedControlItem.LockRight;
                    control.LockBottom = highlightedControlItem.LockBottom;
                    HighlightControl(control);
                }
            }
        }

        /// <summary>
        /// Creates the marker window for the control's context on first use and shows it. With
        /// hideShadow true the shadow is Collapsed; otherwise it is Visible.
        /// </summary>
        public void ShowMarkerWindowOfControl(TControl control, bool hideShadow = true)
        {
            if (control == null)
            {
                throw new ArgumentNullException(nameof(control));
            }
            WinControl contextWindow = control.GetContext();
            if (contextWindow != null && MarkerWindowAvailable(contextWindow))
            {
                if (markerWindows.TryGetValue(contextWindow.Handle, out MarkerWindow markerWindow))
                {
                    markerWindow.ShadowVisible = hideShadow ? Visibility.Collapsed : Visibility.Visible;
                    markerWindow.Show();
                }
            }
        }

        public void HighlightControl(TControl control)
        {
            if (control == null)
            {
                throw new ArgumentNullException(nameof(control));
            }
            // GetContext supplies the window that holds the control; a control without one is not
            // highlighted.
            WinControl contextWindow = control.GetContext();
            if (contextWindow != null && MarkerWindowAvailable(contextWindow))
            {
                // Recorded so that the next step change clears the highlights from this marker
                // window.
                currentContextHandle = contextWindow.Handle;
                //add control to MarkerWindow
                if (control != null && markerWindows.TryGetValue(contextWindow.Handle, out MarkerWindow markerWindow))
                {
                    control.IsHighlighted = true;
                    markerWindow.AddControl(control);
                    ObserveControl(control);
                    // Redraws the overlay at once and tells MappingTree the window moved, so the
                    // new highlight appears without waiting for a real move.
                    ContextHwndIsMoving(contextWindow.Handle);
                    MappingTree?.WndMoved(contextWindow.Handle);
                    ControlHighlighted?.Invoke(this, new ControlClickedEventArgs(control));
                }
            }
        }

        public void UnHighlightControl(IntPtr contextHwnd, TControl control)
        {
            if (control == null)
            {
                throw new ArgumentNullException(nameof(control));
            }
            // For a handle without a marker window, nothing changes, not even the control's
            // IsHighlighted flag.
            if (markerWindows.TryGetValue(contextHwnd, out MarkerWindow markerWindow))
            {
                control.IsHighlighted = false;
                markerWindow.RemoveControl(control);
                // For a subcontrol, IgnoreControl keeps its parent observed while that parent is
                // itself highlighted.
                IgnoreControl(control);
                ControlUnhighlighted?.Invoke(this, new ControlClickedEventArgs(control));
            }
        }

        /// <summary>
        /// Highlighted-control events take precedence; plain control events are searched only when
        /// no highlighted event has the same name. The click kind must match the event's
        /// DoubleClick flag, so a single click on a double-click event is ignored. Names are
        /// compared exactly here.
        /// </summary>
        public void ControlClicked(TControl control, bool isDoubleClick = false)
        {
            if (currentLessonStep != null)
            {
                var highlightedControlItem = currentLessonStep.StepEvents.OfType<LseHighlightedControl>().FirstOrDefault(item => item.ControlName == control.Name);
                if (highlightedControlItem != null)
                {
                    if (isDoubleClick == highlightedControlItem.DoubleClick)
                    {
                        SetStepOfEvent(highlightedControlItem);
                    }
                }
                else //find among non-highlighted controls
                {
                    var controlItem = currentLessonStep.StepEvents.OfType<LseControl>().FirstOrDefault(item => item.ControlName == control.Name);
                    if (controlItem != null)
                    {
                        if (isDoubleClick == controlItem.DoubleClick)
                        {
                            SetStepOfEvent(controlItem);
                        }
                    }
                }
            }
        }

        #region MarkerWindowHandling

        /// <summary>
        /// Walks up the Parent chain recursively to the topmost known WinControl. If that window is
        /// not top-level, it asks Win32 for the root ancestor of this level's handle and resolves
        /// it through GetWinControlCallback. It returns null when no callback is set.
        /// </summary>
        private WinControl GetRootWindow(WinControl winControl)
        {
            WinControl rootWindow = winControl;
            if (winControl.Parent != null)
            {
                rootWindow = GetRootWindow(winControl.Parent);
            }
            if (rootWindow != null && !WinApi.IsTopLevelWindow(rootWindow.Handle))
            {
                // GetAncestor with the root flag follows the native parent chain, which can reach
                // windows the WinControl tree does not contain.
                IntPtr rootHwnd = WinApi.GetAncestor(winControl.Handle, GetAncestorFlag.GetRoot);
                if (GetWinControlCallback != null)
                {
                    rootWindow = GetWinControlCallback.Invoke(rootHwnd);
                    return rootWindow;
                }
                return null;
            }
            else
            {
                return rootWindow;
            }
        }

        /// <summary>
        /// Returns true for any non-null window and creates its marker window on the first call; it
        /// returns false only for null.
        /// </summary>
        private bool MarkerWindowAvailable(WinControl rootWindow)
        {
            if (rootWindow != null)
            {
                if (!markerWindows.ContainsKey(rootWindow.Handle))
                {
                    RuntimeLogger.Instance.Log(string.Format("Create new MarkerWindow. Name: {0}, Handle: {1:X}", rootWindow.Name, rootWindow.Handle), LogMsgType.TrainingController, LogMsgLevel.Default);
                    MarkerWindow markerWindow = new MarkerWindow(rootWindow);
                    WindowInteropHelper mwHelper = new WindowInteropHelper(markerWindow);
                    // The native handle is created before Owner is set, so the owner relation is
                    // attached without showing the window. A Win32 owned window stays above its
                    // owner and is hidden with it.
                    mwHelper.EnsureHandle();
                    mwHelper.Owner = rootWindow.Handle;

                    // Navigation and cancel buttons on the overlay go to the same handlers as the
                    // info window's buttons.
                    markerWindow.NavigateNext += ContextWindow_NavigateNext;
                    markerWindow.NavigateBack += ContextWindow_NavigateBack;
                    markerWindow.Canceled += ContextWindow_Canceled;
                    markerWindow.HighlightAreaChanged += ContextWindow_HighlightAreaChanged;

                    if (!markerWindows.ContainsKey(rootWindow.Handle))
                    {
                        markerWindows.Add(rootWindow.Handle, markerWindow);
                    }
                    else
                    {
                        RuntimeLogger.Instance.Log("MarkerWindow already exists. Name: " + rootWindow.Name + ", Handle: " + rootWindow.HandleString, LogMsgType.TrainingController, LogMsgLevel.Warning);
                    }
                    // The overlaid window itself is observed as long as its marker exists;
                    // WindowClosed removes it again by handle.
                    ObserveControl(rootWindow);
                }
                return true;
            }
            return false;
        }

        #endregion MarkerWindowHandling

        #region MarkerWindow behavior

        private void ContextWindow_HighlightAreaChanged(object sender, HighlightAreaChangedEventArgs e)
        {
            if (sender is MarkerWindow markerWindow)
            {
                // Repositions the info window whenever the overlay's highlight area changes, using
                // the new area as reported.
                UpdateInfoWindowPosition(markerWindow, e.NewArea);
            }
        }

        /// <summary>
        /// Placement order: keep the current position if it overlaps no highlight. Otherwise try
        /// the lower-right corner, then a free area from the allocator (shifted relative to the
        /// highlights), and finally the largest free area. It does nothing without both windows.
        /// </summary>
        private void UpdateInfoWindowPosition(MarkerWindow markerWindow, Rect? newHighlightArea = null)
        {
            if (markerWindow != null && infoWindow != null)
            {
                IntPtr markerHandle = new WindowInteropHelper(markerWindow).Handle;
                Rect workingArea = Screen.FromHandle(markerHandle).WorkingArea;

                //target for placement: lower right corner,
                Rect targetPosition = new Rect(workingArea.Right - infoWindow.ActualWidth - 10, workingArea.Bottom - infoWindow.ActualHeight - 10, infoWindow.ActualWidth, infoWindow.ActualHeight);

                //target for placement: auto, at free position, if lower right corner is blocked
                Rect currentInfoWindowRect = infoWindow.GetRect();
                Rect newInfoWindowPosition = currentInfoWindowRect;
                double rectDist = 5;

                spaceAllocator.ResetWorkingArea(workingArea);
                Rect highlightedControlsRect = Rect.Empty;
                if (markerWindow.HighlightedControls.Count > 0)
                {
                    //first control must be 'control' member of lesson step
                    var hlRect = markerWindow.HighlightedControls[0].GetHighlightRect();
                    // Seeds the union with the first control's unpadded highlight, converted to
                    // screen coordinates by adding the marker window's Left and Top.
                    highlightedControlsRect = new Rect(
                        markerWindow.Left + hlRect.Left,
                        markerWindow.Top + hlRect.Top,
                        hlRect.Width,
                        hlRect.Height);
                    foreach (var cntrl in markerWindow.HighlightedControls)
                    {
                        var rectA = cntrl.GetHighlightRect();
                        // Each blocked area grows by 2 * rectDist = 10 in width and height, but
                        // its origin is not moved, so the margin only extends right and down. A
                        // highlight at (100, 50), 80 by 20, in a marker at (200, 100) becomes
                        // (300, 150, 90, 30).
                        var highlightRect = new Rect(
                            markerWindow.Left + rectA.Left,
                            markerWindow.Top + rectA.Top,
                            rectA.Width + rectDist * 2,
                            rectA.Height + rectDist * 2);
                        // These four values merge the padded rectangle into the running union of
                        // all highlights.
                        double minLeft = Math.Min(highlightedControlsRect.Left, highlightRect.Left);
                        double minTop = Math.Min(highlightedControlsRect.Top, highlightRect.Top);
                        double maxRight = Math.Max(highlightedControlsRect.Right, highlightRect.Right);
                        double maxBottom = Math.Max(highlightedControlsRect.Bottom, highlightRect.Bottom);
                        highlightedControlsRect = new Rect(minLeft, minTop, maxRight - minLeft, maxBottom - minTop);
                        spaceAllocator.AddBlockedArea(highlightRect);
                    }
                }

                // If the current position is clear, it is kept, and the move below animates to the
                // same place.
                if (spaceAllocator.IsIntersectingWithBlockedAreas(newInfoWindowPosition))
                {
                    if (!spaceAllocator.IsIntersectingWithBlockedAreas(targetPosition))
                    {
                        newInfoWindowPosition = targetPosition;
                    }
                    else if (spaceAllocator.TryGetFreeAreaFor(currentInfoWindowRect, out newInfoWindowPosition)) //Free area lookup independent of current location
                    {
                        // The union is non-empty only when the overlay had highlighted controls.
                        if (highlightedControlsRect != Rect.Empty)
                        {
                            // When the free area starts left of the highlights, Left becomes the
                            // free area's right edge minus the window width, clamped at 0. A free
                            // area from 0 to 500 with a 300-wide window gives Left = 200.
                            if (newInfoWindowPosition.Left < highlightedControlsRect.Left)
                            {
                                newInfoWindowPosition = new Rect(
                                    Math.Max(0, newInfoWindowPosition.Right - infoWindow.ActualWidth),
                                    newInfoWindowPosition.Top,
                                    newInfoWindowPosition.Width,
                                    newInfoWindowPosition.Height);
                            }
                            // When the free area starts above the highlights, Top moves up by a
                            // full window height, clamped at 0. A top of 400 with a height of 200
                            // gives 200.
                            if (newInfoWindowPosition.Top < highlightedControlsRect.Top)
                            {
                                newInfoWindowPosition = new Rect(
                                    newInfoWindowPosition.Left,
                                    Math.Max(0, newInfoWindowPosition.Top - infoWindow.ActualHeight),
                                    newInfoWindowPosition.Width,
                                    newInfoWindowPosition.Height);
                            }
                        }
                    }
                    else //No free Area
                    {
                        // Bottom-aligns the window in the largest free area: a free area whose
                        // bottom is 1040, with a window 200 high, gives Top = 840.
                        newInfoWindowPosition = spaceAllocator.GetLargestFreeArea();
                        newInfoWindowPosition = new Rect(newInfoWindowPosition.Left, newInfoWindowPosition.Bottom - infoWindow.ActualHeight, newInfoWindowPosition.Width, infoWindow.ActualHeight);
                    }
                }
                // Only Left and Top are animated; the window's size is unchanged.
                AnimatedWindowMove(newInfoWindowPosition.Left, newInfoWindowPosition.Top);
            }
        }

        private void AnimatedWindowMove(double left, double top)
        {
            // Both axes animate over the same 400 ms, starting from the current Left and Top.
            TimeSpan animDuration = TimeSpan.FromMilliseconds(400);

            DoubleAnimation leftAnimation = new DoubleAnimation(infoWindow.Left, left, animDuration);
            // The completion handlers remove the animation from the property, so Left and Top are
            // no longer held by the animation and can be set directly again.
            leftAnimation.Completed += AnimateLeft_Completed;
            infoWindow.BeginAnimation(Window.LeftProperty, leftAnimation);

            DoubleAnimation topAnimation = new DoubleAnimation(infoWindow.Top, top, animDuration);
            topAnimation.Completed += AnimateTop_Completed;
            infoWindow.BeginAnimation(Window.TopProperty, topAnimation);
        }

        private void AnimateLeft_Completed(object sender, EventArgs e)
        {
            // Close can null infoWindow during the 400 ms, so the completion handlers tolerate a
            // missing window.
            infoWindow?.BeginAnimation(Window.LeftProperty, null);
        }

        private void AnimateTop_Completed(object sender, EventArgs e)
        {
            infoWindow?.BeginAnimation(Window.TopProperty, null);
        }

        /// <summary>
        /// Removes both running animations at once by calling the completion handlers directly.
        /// </summary>
        public void CancelAnimations()
        {
            AnimateTop_Completed(this, EventArgs.Empty);
            AnimateLeft_Completed(this, EventArgs.Empty);
        }

        #endregion MarkerWindow behavior
        #region closing

        /// <summary>
        /// With nonLesson set, any opened window gets a marker window with its shadow hidden,
        /// whether or not a lesson is running. Otherwise it reacts only during a lesson: either it
        /// advances on a matching new-context event, or it reapplies the step when the step's own
        /// context window opens.
        /// </summary>
        public void ContextOpened(WinControl winControl, bool nonLesson = false)
        {
            if (winControl == null)
            {
                throw new ArgumentNullException(nameof(winControl));
            }
            if (nonLesson)
            {
                MarkerWindowAvailable(winControl);
                if (markerWindows.TryGetValue(winControl.Handle, out MarkerWindow markerWindow))
                {
                    // move marker windows on top of all other windows so they are visible
                    markerWindow.Topmost = true;
                    markerWindow.Topmost = false;
                    markerWindow.ShadowVisible = Visibility.Hidden;
                    markerWindow.Show();
                }
            }
            else
            {
                if (currentLessonStep != null)
                {
                    //check for NewContext
                    List<LseNewContext> newContextEvents = currentLessonStep.StepEvents.OfType<LseNewContext>().ToList();
                    // The counts are equal only when every event of the step is a new-context
                    // event. A step with no events also passes, but then no name matches and
                    // nothing happens.
                    if (newContextEvents.Count == currentLessonStep.StepEvents.Count)
                    {
                        var lseNewContext = newContextEvents.FirstOrDefault(item => item.Name == winControl.Name);
                        if (lseNewContext != null)
                        {
                            // If no root can be resolved, MarkerWindowAvailable returns false and
                            // the step does not advance.
                            WinControl rootWindow = WinApi.IsTopLevelWindow(winControl.Handle) ? winControl : GetRootWindow(winControl);
                            if (MarkerWindowAvailable(rootWindow))
                            {
                                SetStepOfEvent(lseNewContext);
                                // Set after SetStepOfEvent has already applied the next step, so
                                // it replaces whatever handle that call stored.
                                currentContextHandle = rootWindow.Handle;
                            }
                        }
                    }
                    else //react only on context window that is ment in current lesson step
                    {
                        // Names are compared exactly. The handle is stored before applying, so the
                        // next step change clears highlights on this window.
                        if (currentLessonStep.Context == winControl.Name)
                        {
                            currentContextHandle = winControl.Handle;
                            ApplyLessonStep();
                        }
                    }
                }
            }
        }

        public void WindowClosed(IntPtr hwnd)
        {
            //if a window has gone, it can't be part of the current lesson step
            if (!IsClosing && markerWindows.TryGetValue(hwnd, out MarkerWindow markerWindow))
            {
                foreach (var control in markerWindow.GetControls())
                {
                    IgnoreControl(control);
                }
                markerWindow.ClearControls();
                markerWindow.Close();
                //clear up            
                markerWindows.Remove(hwnd);
                // The overlaid window itself is removed from the observed set, since
                // ObserveControl added it when the marker was created.
                IgnoreControl(hwnd);
            }
        }

        public void ObjectShown(WinControl wControl)
        {
            if (currentLessonStep != null)
            {
                // Highlights a newly shown window when the current step has a highlighted-control
                // event with exactly its name.
                var highlightedControlItem = currentLessonStep.StepEvents.OfType<LseHighlightedControl>().FirstOrDefault(item => item.ControlName == wControl.Name);
                if (highlightedControlItem != null)
                {
                    HighlightControl(wControl);
                }
            }
        }

        /// <summary>
        /// Only redraws the overlay while the window moves; the info window is repositioned by
        /// ContextHwndMoved once the move ends.
        /// </summary>
        public void ContextHwndIsMoving(IntPtr contextHwnd)
        {
            if (markerWindows.TryGetValue(contextHwnd, out MarkerWindow markerWindow))
            {
                markerWindow.Redraw();
            }
        }

        public void ContextHwndMoved(IntPtr contextHwnd)
        {
            if (markerWindows.TryGetValue(contextHwnd, out MarkerWindow markerWindow))
            {
                UpdateInfoWindowPosition(markerWindow);
            }
        }

        public void SetLanguage(int localeID)
        {
            // Does nothing when the locale is unchanged. Otherwise the setting is saved and
            // reloaded, and the model reloads its texts only if it is already loaded.
            if (Properties.Settings.Default.Language != localeID)
            {
                Properties.Settings.Default.Language = localeID;
                Properties.Settings.Default.Save();
                Properties.Settings.Default.Reload();
                if (model.Loaded)
                {
                    model.LoadLanguage(localeID);
                }
            }
        }

        public void StartLessonFromFile(string path)
        {
            // A lesson loaded from a file goes through the same StartLesson checks, including the
            // entry-point availability check.
            Lesson lesson = model.LoadLessonFile(path);
            StartLesson(lesson);
        }

        /// <summary>
        /// Returns null rather than an empty sequence when the handle has no marker window, so
        /// callers must check for null.
        /// </summary>
        public IEnumerable<TControl> GetHighlightedControls(IntPtr contextHwnd)
        {
            IEnumerable<TControl> hlControls = null;
            if (markerWindows.TryGetValue(contextHwnd, out MarkerWindow markerWindow))
            {
                hlControls = markerWindow.HighlightedControls;
            }
            return hlControls;
        }

        #endregion closing
        #region eventhandler

        private void LessonSelectionWindow_LessonSelected(object sender, LessonSelectedEventArgs e)
        {
            // The selection window is closed before the lesson starts; a sender that is not a
            // Window starts nothing.
            if (sender is Window win)
            {
                win.Close();
                StartLesson(e.Lesson);
            }
        }

        /// <summary>
        /// Lessons that are null or have no steps are ignored. Progress and the start log are
        /// recorded before the entry check, so a lesson whose entry is unavailable is still logged
        /// as started. The entry step is matched by ID; if no step has that ID, nothing is shown.
        /// </summary>
        private void StartLesson(Lesson lesson)
        {
            if (lesson != null)
            {
                if (lesson.Steps.Count > 0)
                {
                    UserProgress userProgress = new UserProgress();
                    userProgress.BeginLesson(lesson.ID);
                    Logging.LogLessonStarted(lesson.ID.ToString());
                    if (TryGetFirstAvailableEntry(lesson, out LessonEntryPoint entry))
                    {
                        //let training start when entry contexts were open
                        if (entry != null)
                        {
                            currentLessonStep = lesson.Steps.FirstOrDefault(item => item.ID == entry.LessonStepID);
                        }
                        else
                        {
                            //use fist lesson step as entry point when entry points = 0. This allows to begin one lesson in the middle of another one
                            //lessons can thus be concatenated
                            currentLessonStep = lesson.Steps[0];
                        }
                        if (currentLessonStep != null)
                        {
                            if (infoWindow == null)
                            {
                                // The info window and its button handlers are created once; later
                                // lessons reuse the window and only replace its Lesson.
                                infoWindow = new WindowStepperA(lesson);
                                infoWindow.EditMode = false;
                                // EditMode stays false unless the "editmode" property text parses
                                // as a bool: "True" enables it, while "yes" leaves it false.
                                if (Application.Current.Properties["editmode"] != null)
                                {
                                    if (bool.TryParse(Application.Current.Properties["editmode"].ToString(), out bool editmode))
                                    {
                                        infoWindow.EditMode = editmode;
                                    }
                                }
                                infoWindow.ButtonNextClicked += InfoWindow_ButtonNextClicked;
                                infoWindow.ButtonBackClicked += InfoWindow_ButtonBackClicked;
                                infoWindow.ButtonCancelClicked += InfoWindow_ButtonCancelClicked;
                            }
                            else
                            {
                                infoWindow.Lesson = lesson;
                            }
                            // Applies the chosen entry step; everything that is shown comes from
                            // ApplyLessonStep.
                            ApplyLessonStep();
                        }
                    }
                }
            }
        }

        private void InfoWindow_ButtonSaveClicked(object sender, EventArgs e)
        {
            model.SaveToXML2();
        }

        private void InfoWindow_ButtonCancelClicked(object sender, EventArgs e)
        {
            ContextWindow_Canceled(sender, e);
        }

        private void InfoWindow_ButtonBackClicked(object sender, EventArgs e)
        {
            ContextWindow_NavigateBack(sender, e);
        }

        private void InfoWindow_ButtonNextClicked(object sender, EventArgs e)
        {
            ContextWindow_NavigateNext(sender, e);
        }

        private void ContextWindow_NavigateNext(object sender, EventArgs e)
        {
            if (currentLessonStep != null)
            {
                // Only the first navigate-next event counts; a step without one ignores Next.
                var navigateNextEvent = currentLessonStep.StepEvents.OfType<LseNavigateNext>().FirstOrDefault();
                if (navigateNextEvent != null)
                {
                    SetStepOfEvent(navigateNextEvent);
                }
            }
        }

        private void ContextWindow_NavigateBack(object sender, EventArgs e)
        {
            if (currentLessonStep != null)
            {
                //let completeMarkers disappear since action of back is always regarded as intendeed to go back along the former path
                currentLessonStep.SetDefault(false);
                // An explicit back event wins; without one, PreviousStep uses the recorded
                // history.
                var navigateBackEvent = currentLessonStep.StepEvents.OfType<LseNavigateBack>().FirstOrDefault();
                if (navigateBackEvent != null)
                {
                    SetStepOfEvent(navigateBackEvent);
                }
                else
                {
                    PreviousStep();
                }
            }
        }

        private void ContextWindow_Canceled(object sender, EventArgs e)
        {
            // With no lesson running, Close still runs and tears down any leftover windows.
            if (currentLessonStep != null)
            {
                var lseCancel = currentLessonStep.StepEvents.OfType<LseCancel>().FirstOrDefault();
                if (lseCancel != null)
                {
                    SetStepOfEvent(lseCancel);
                }
                else
                {
                    // Without a Cancel event the lesson is cancelled outright; CompleteLesson closes
                    // it. Close also runs after a Cancel event has moved the step on, so that
                    // step's state is torn down as well.
                    CompleteLesson(wasCanceled: true);
                    return;
                }
            }
            Close();
        }

        #endregion eventhandler

        /// <summary>
        /// Pops history until it reaches a step other than the current one, or the history is
        /// empty. Example: history [S1, S2, S3] with S3 current pops S3, then S2, making S2 current
        /// with [S1] left. With history [S3] and S3 current, S3 stays current and is reapplied.
        /// </summary>
        private void PreviousStep()
        {
            if (previousLessonSteps.Count > 0)
            {
                // Highlights must be cleared while currentContextHandle still points at the step
                // being left.
                ClearHighlights(currentContextHandle);
                LessonStep lessonStep;
                do //step over repetition of current step if logged as indivitual previous step
                {
                    lessonStep = previousLessonSteps.Last();
                    previousLessonSteps.RemoveAt(previousLessonSteps.Count - 1);
                }
                while (lessonStep == currentLessonStep && previousLessonSteps.Count > 0);

                currentLessonStep = lessonStep;
                ApplyLessonStep();
            }
        }

        /// <summary>
        /// Acts only when the event has a NextLessonStep. It clears the current highlights, records
        /// decision steps in the history, switches to the target step and applies it.
        /// </summary>
        private void SetStepOfEvent(LessonStepEvent stepEvent)
        {
            LessonStep stepOfEvent = stepEvent.NextLessonStep;
            if (stepEvent != null && stepOfEvent != null)
            {
                ClearHighlights(currentContextHandle);
                currentLessonStep.SetCompleted(false);
                //log as previous LessonStep if it does not come from PreviousStep(), with type Decision
                if (currentLessonStep.Type == LessonStepType.lstDecision)
                {
                    //if representation of current step does not occur already as previous step
                    if (previousLessonSteps.Count == 0 || previousLessonSteps.Last() != currentLessonStep)
                    {
                        previousLessonSteps.Add(currentLessonStep);
                    }
                }
                // When the context changes, the new context name is looked up in MappingTree
                // before switching; the result is discarded.
                if (currentLessonStep.Context != null && stepOfEvent.Context != currentLessonStep.Context)
                {
                    MappingTree.TryGetWinControlByName(stepOfEvent.Context, out _);
                }
                currentLessonStep = stepOfEvent;
                ApplyLessonStep();
            }
        }

        /// <summary>
        /// Completed steps end the lesson. Otherwise it resolves the step's context window, makes
        /// sure a marker window exists, shows highlights and step info, and evaluates conditions. A
        /// step can advance again from here through skipping or a met condition, which recurses
        /// through SetStepOfEvent.
        /// </summary>
        private void ApplyLessonStep()
        {
            if (currentLessonStep.Type == LessonStepType.lstCompleted)
            {
                CompleteLesson();
            }
            else
            {
                if (GetContextCallback != null)
                {
                    WinControl contextWindow = GetContextCallback.Invoke(currentLessonStep.Context);
                    if (contextWindow != null)
                    {
                        Log(string.Format(CultureInfo.InvariantCulture, "TC.ApplyLessonStep() contextWindow: {0} {1}", contextWindow.HandleString, contextWindow.Name), LogMsgType.TrainingController);
                        if (!WinApi.IsWindow(contextWindow.Handle))
                        {
                            // A handle that is no longer a window has its marker torn down, so the
                            // next check treats the context as unknown.
                            WindowClosed(contextWindow.Handle);
                        }
                        // An unknown context is replaced by its root window, which gets a marker
                        // window. If no root resolves, the lookup below finds nothing and the step
                        // shows nothing.
                        if (!markerWindows.ContainsKey(contextWindow.Handle)) //if contextwindow is not referring to this lesson step
                        {
                            Log(string.Format(CultureInfo.InvariantCulture, "WARNING: unknown contextWindow {0}", contextWindow.HandleString), LogMsgType.TrainingController);
                            WinControl rootWindow = GetRootWindow(contextWindow);
                            if (rootWindow != null)
                            {
                                Log(string.Format(CultureInfo.InvariantCulture, "RootHwnd: {0} {1}", rootWindow.HandleString, rootWindow.Name), LogMsgType.TrainingController);
                                if (MarkerWindowAvailable(rootWindow))
                                {
                                    contextWindow = rootWindow;
                                    currentContextHandle = contextWindow.Handle;
                                }
                            }
                        }
                        // show highlight in its context
                        if (markerWindows.TryGetValue(contextWindow.Handle, out MarkerWindow contextMarkerWindow))
                        {
                            if (!contextMarkerWindow.IsClosed)
                            {
                                contextMarkerWindow.ShadowVisible = currentLessonStep.HideShadow ? Visibility.Hidden : Visibility.Visible;
                                contextMarkerWindow.CloseButtonLeft = currentLessonStep.CloseButtonLeft;
                                contextMarkerWindow.Show();

                                Screen s = Screen.FromHandle(new WindowInteropHelper(contextMarkerWindow).Handle);
                                // Left and Top are NaN until the window has been placed, so this
                                // is read before Show. ActualWidth is only valid after Show, so
                                // the placement happens afterwards. Example: a working area with
                                // right edge 1920 and bottom 1040 and a 320 by 180 window give
                                // (1590, 850).
                                bool initializeInfoPosition = double.IsNaN(infoWindow.Left) || double.IsNaN(infoWindow.Top);
                                infoWindow.Show();
                                if (initializeInfoPosition)
                                {
                                    infoWindow.Left = s.WorkingArea.Right - infoWindow.ActualWidth - 10;
                                    infoWindow.Top = s.WorkingArea.Bottom - infoWindow.ActualHeight - 10;
                                }

                                //register all controls that are to work in the events of current lesson step
                                //for event handling                       
                                var hlControlItems = currentLessonStep.StepEvents.OfType<LseHighlightedControl>();
                                if (hlControlItems.Any())
                                {
                                    bool contextHlControlFound = false;
                                    foreach (var item in hlControlItems)
                                    {
                                        // Controls found in the context are highlighted at once
                                        // through ReportControl; missing ones are requested so the
                                        // host can report them later.
                                        if (MappingTree.TryGetControlOfContext(currentLessonStep.Context, item.ControlName, out IntPtr hwnd, out TControl tcontrol))
                                        {
                                            contextHlControlFound = true;
                                            ReportControl(hwnd, tcontrol);
                                        }
                                        else
                                        {
                                            RequestControl?.Invoke(this, new RequestControlEventArgs(item.ControlName, currentLessonStep.Context));
                                        }
                                    }
                                    // The step is skipped only when it is skippable and none of
                                    // its highlighted controls was found; if even one is found,
                                    // the lesson stays on this step.
                                    if (!contextHlControlFound && currentLessonStep.Skippable)
                                    {
                                        //if skippable flag is set and hightlicghted controls missing from context, then follow NextLessonStep from present Step
                                        //can be a "hack", because a RequestControl was expected
                                        var navigateNextItems = currentLessonStep.StepEvents.OfType<LseNavigateNext>();
                                        if (navigateNextItems.Any())
                                        {
                                            SetStepOfEvent(navigateNextItems.First());
                                            return;
                                        }
                                    }
                                }
                                //SetCurrentStepInfo
                                if (currentLessonStep.StepEvents.OfType<LseNewContext>().Count() != currentLessonStep.StepEvents.Count)
                                {
                                    //Move marker windows on top of all other windows so they are visible
                                    //Dirty hack to work around Windows Stack problem.
                                    contextMarkerWindow.Topmost = true;
                                    contextMarkerWindow.Topmost = false;
                                    SetCurrentStepInfo();
                                }
                                // Set after the marker window has been raised, so the info window
                                // stays above the overlay.
                                infoWindow.Topmost = true;
                                var lseConditions = currentLessonStep.StepEvents.OfType<LseCondition>().ToList();
                                if (lseConditions.Count > 0)
                                {
                                    // Conditions are checked in their declared order, and the
                                    // first one that is met advances the lesson.
                                    foreach (LseCondition condition in lseConditions)
                                    {
                                        if (ConditionMet(condition))
                                        {
                                            SetStepOfEvent(condition);
                                            return;
                                        }
                                    }
                                }
                            }//if marker window is not currently closing
                        }//if marker window of context exists
                    }//if contextwindow is not null
                    else
                    {
                        // Both navigation buttons are disabled while the context is missing;
                        // ContextOpened reapplies the step once the window appears.
                        infoWindow.ButtonBackward = false;
                        infoWindow.ButtonForward = false;
                        if (currentLessonStep.Context != null)
                        {
                            RequestContext?.Invoke(this, new RequestContextEventArgs(currentLessonStep.Context));
                        }
                    }
                } //if Getcontext
            } //if currentLesson is not complete
        }

        /// <summary>
        /// Evaluates one condition by its type; anything that fails to parse or look up counts as
        /// not met. An undefined type counts as met and is logged as critical.
        /// </summary>
        private bool ConditionMet(LseCondition condition)
        {
            bool met = false;
            TControl control = null;
            switch (condition.ConditionType)
            {
                case LessonStepEventConditionType.lsectUndefined:
                    RuntimeLogger.Instance.Log("TC.ConditionMet(): ConditionType is undefined", LogMsgType.TrainingController, LogMsgLevel.Critical);
                    met = true;
                    break;
                case LessonStepEventConditionType.lsectBasic:
                    // The object is looked up as a window first and then as any control by name.
                    if (MappingTree.TryGetWinControlByName(condition.ObjectName, out WinControl wincon))
                    {
                        control = wincon;
                    }
                    else
                    {
                        MappingTree.TryGetTControlByName(condition.ObjectName, out control);
                    }
                    if (control != null && bool.TryParse(condition.Value, out bool bProp))
                    {
                        // Properties are refreshed before reading. Only "Visible" and "Enabled"
                        // are compared, so other property names are never met. Example: Visible
                        // with Value "false" is met when the control is hidden.
                        Classes.MappingTree.GetProperties(control);
                        //support for convenience lessons unaware of -Not at end of Property names
                        met = (condition.Property == "Visible" && control.Visible == bProp)
                        || (condition.Property == "Enabled" && control.Enabled == bProp);
                    }
                    break;
                case LessonStepEventConditionType.lsectChecked:
                    RuntimeLogger.Instance.Log("ConditionType is lsectChecked", LogMsgType.TrainingController, LogMsgLevel.Default);
                    // wincon is the variable declared in the basic case, since switch sections
                    // share one scope. The window result is preferred, which matters because
                    // checked state is read differently for windows.
                    if (MappingTree.TryGetWinControlByName(condition.ObjectName, out wincon) || MappingTree.TryGetTControlByName(condition.ObjectName, out control))
                    {
                        control = wincon ?? control; // ControlChecked uses window style, when it is a wincon
                        if (bool.TryParse(condition.Value, out bool bValue))
                        {
                            met = Classes.MappingTree.IsControlChecked(control) == bValue;
                        }
                    }
                    break;
                case LessonStepEventConditionType.lsectCustom:
                    RuntimeLogger.Instance.Log("ConditionType is lsectCustom", LogMsgType.TrainingController, LogMsgLevel.Default);
                    // The named window is checked directly. Otherwise the check goes through its
                    // parent window, with the object name passed along to locate the object inside
                    // it.
                    if (MappingTree.TryGetWinControlByName(condition.ObjectName, out WinControl myWindow))
                    {
                        met = Classes.MappingTree.CheckCustomCondition(myWindow, condition, "");
                    }
                    else if (!string.IsNullOrEmpty(condition.ParentName) && MappingTree.TryGetWinControlByName(condition.ParentName, out WinControl parWindow))
                    {
                        met = Classes.MappingTree.CheckCustomCondition(parWindow, condition, condition.ObjectName);
                    }
                    break;
                case LessonStepEventConditionType.lsectChildCount:
                    // An unparsable Value leaves the condition unmet.
                    if (int.TryParse(condition.Value, out int countValue))
                    {
                        if (MappingTree.TryGetWinControlByName(condition.ObjectName, out WinControl wndCtrl))
                        {
                            // Metadata is refreshed before Children is counted. "smaller" tests <,
                            // "bigger" tests >, and any other Property tests ==. Example: Value
                            // "3", "bigger", with 4 children is met.
                            Classes.MappingTree.GetMetaData(wndCtrl.Handle);
                            switch (condition.Property)
                            {
                                case "smaller":
                                    met = (wndCtrl.Children.Count < countValue);
                                    break;
                                case "bigger":
                                    met = (wndCtrl.Children.Count > countValue);
                                    break;
                                case "match":
                                default:
                                    met = (wndCtrl.Children.Count == countValue);
                                    break;
                            }
                        }
                    }
                    break;
            }
            return met;
        }

        private void SetCurrentStepInfo()
        {
            currentLessonStep.SetActive(false); //to give it a well defined state in case it has been used before
            List<LessonStep> pathToCurrentStep = infoWindow.Lesson.GetVisiblePath().ToList();
            // The index is 1-based: the third step on a visible path of 7 shows "Step 3 of 7", and
            // a step missing from the path shows "Step 0 of 7".
            int visibleIndex = pathToCurrentStep.IndexOf(currentLessonStep) + 1;
            infoWindow.StepHeader = currentLessonStep.Header;
            infoWindow.StepDescription = currentLessonStep.Description;
            infoWindow.ProgressText = string.Format(CultureInfo.InvariantCulture, "Step {0} of {1}", visibleIndex, pathToCurrentStep.Count());
            infoWindow.ButtonCancelVisible = true;
            infoWindow.ButtonForwardText = "Next";
            // If any event leads straight to a completed step, Cancel is hidden and the forward
            // button reads "Finish Lesson".
            foreach (LessonStepEvent lseEvent in currentLessonStep.StepEvents)
            {
                if (lseEvent.NextLessonStep != null && lseEvent.NextLessonStep.Type == LessonStepType.lstCompleted)
                {
                    infoWindow.ButtonCancelVisible = false;
                    infoWindow.ButtonForwardText = "Finish Lesson";
                    break;
                }
            }

            infoWindow.ButtonForward = currentLessonStep.StepEvents.OfType<LseNavigateNext>().Any(item => item.NextLessonStep != null);
            // Back is enabled only when there is history, the last recorded step has the same
            // context, and the step either allows stepping back or has a back event with a target.
            infoWindow.ButtonBackward = previousLessonSteps.Count > 0
                                     && previousLessonSteps.Last().Context == currentLessonStep.Context
                                     && (currentLessonStep.StepBackAllowed || currentLessonStep.StepEvents.OfType<LseNavigateBack>().Any(item => item.NextLessonStep != null));
        }

        /// <summary>
        /// Hides the info window, then either logs the cancellation or, for a completed step,
        /// offers a follow-up lesson and records completion. Close runs at the end in both cases,
        /// and the message window is not among the windows Close tears down.
        /// </summary>
        private void CompleteLesson(bool wasCanceled = false)
        {
            infoWindow.Hide();

            if (wasCanceled)
            {
                Logging.LogLessonCanceled(currentLessonStep.Owner.ID.ToString(), currentLessonStep.ID.ToString());
            }
            else
            {
                if (!wasCanceled && currentLessonStep.Type == LessonStepType.lstCompleted)
                {
                    List<LseNextLesson> nextLessonList = currentLessonStep.StepEvents.OfType<LseNextLesson>().ToList();

                    List<Lesson> nextLessons = new List<Lesson>();
                    if (nextLessonList != null && nextLessonList.Count > 0)
                    {
                        // Categories form the outer loop, so the candidates are ordered by
                        // category first. Only the first candidate is offered: with next lessons
                        // [L2, L5], where L5 sits in an earlier category, L5 is offered.
                        foreach (TrainingCategory category in model.TrainingCategories)
                        {
                            foreach (LseNextLesson lessonItem in nextLessonList)
                            {
                                var availableLesson = category.Lessons.FirstOrDefault(item => item.ID == lessonItem.LessonID);
                                if (availableLesson != null && LessonMatchesLicense(availableLesson))
                                {
                                    nextLessons.Add(availableLesson);
                                }
                            }
                        }
                    }
                    // A null lesson is passed when no follow-up lesson is available and licensed.
                    MessageWindow nextWin = new MessageWindow(nextLessons.Count > 0 ? nextLessons[0] : null);
                    nextWin.ButtonNextLessonClicked += CompWindow_ButtonNextLessonClicked;
                    nextWin.ButtonReturnClicked += CompWindow_ButtonReturnClicked;
                    nextWin.Show();
                    if (!string.IsNullOrEmpty(currentLessonStep.Description))
                    {
                        nextWin.Message = currentLessonStep.Description;
                    }
                    UserProgress userProgress = new UserProgress();
                    userProgress.CompleteLesson(currentLessonStep.Owner.ID, true);
                    Logging.LogLessonCompleted(currentLessonStep.Owner.ID.ToString());
                }
            }
            Close();
        }

        private void CompWindow_ButtonReturnClicked(object sender, EventArgs e)
        {
            if (sender is MessageWindow nextWin)
            {
                nextWin.Close();
                // Reopens lesson selection directly, without an owner window and without the open
                // log written by ShowLessons.
                ShowLessonWindow();
            }
        }

        private void CompWindow_ButtonNextLessonClicked(object sender, EventArgs e)
        {
            if (sender is MessageWindow nextWin)
            {
                nextWin.Close();
                // By now Close has run, so the lesson starts with fresh state and a new info
                // window.
                StartLesson(nextWin.NextLesson);
            }
        }

        /// <summary>
        /// Sets IsClosing until all marker windows are closed together; WindowClosed checks it to
        /// skip per-window cleanup meanwhile.
        /// </summary>
        public void Close()
        {
            IsClosing = true;
            foreach (MarkerWindow markerWindow in markerWindows.Values)
            {
                markerWindow.Close();
            }
            // Cleared after the loop rather than per window, so the dictionary is not modified
            // while it is being enumerated.
            markerWindows.Clear();
            if (infoWindow != null)
            {
                infoWindow.Close();
                infoWindow = null;
            }
            //clean up
            currentLessonStep = null;
            currentContextHandle = IntPtr.Zero;
            ObservedWinControls.Clear();
            previousLessonSteps.Clear();
            // Raised after the state reset, so handlers see no current lesson while IsClosing is
            // still true.
            LessonClosed?.Invoke(this, EventArgs.Empty);
            IsClosing = false;
        }

        public void ClearHighlights(IntPtr contextHwnd)
        {
            // Removes highlights and observation but keeps the marker window open; an unknown
            // handle changes nothing.
            if (markerWindows.TryGetValue(contextHwnd, out MarkerWindow markerWindow))
            {
                foreach (var control in markerWindow.GetControls())
                {
                    IgnoreControl(control);
                }
                markerWindow.ClearControls();
            }
        }

        private void ObserveControl(TControl control)
        {
            // A non-window control is observed through its Parent, which must then be non-null. A
            // handle that is already observed is not added again.
            WinControl controlToObserve = (control as WinControl) ?? control.Parent;
            if (!ObservedWinControls.ContainsKey(controlToObserve.Handle))
            {
                ObservedWinControls.Add(controlToObserve.Handle, controlToObserve);
            }
        }

        private void IgnoreControl(TControl control)
        {
            WinControl rootControl;
            // A window is unobserved directly. A subcontrol unobserves its parent, unless that
            // parent is still highlighted itself.
            if (control is WinControl winControl)
            {
                rootControl = winControl;
            }
            else
            {
                rootControl = control.Parent;
                if (rootControl.IsHighlighted) //e.g. subcontrol of context window is still highlighted
                {
                    return;
                }
            }
            IgnoreControl(rootControl.Handle);
        }

        private void IgnoreControl(IntPtr hwnd)
        {
            // Removing a handle that is not present leaves the dictionary unchanged.
            ObservedWinControls.Remove(hwnd);
        }

        private bool ModelAvailable(bool forceReload = false)
        {
            // Loads from XML on first need, or when forceReload is set. The returned Loaded flag
            // lets callers skip their work after a failed load.
            if (!model.Loaded || forceReload)
            {
                model.LoadFromXML2();
            }
            return model.Loaded;
        }

        private static void Log(string msg, LogMsgType type = LogMsgType.Undefined)
        {
            // Every message is logged at Default level; the call is skipped when no logger
            // instance exists.
            RuntimeLogger.Instance?.Log(msg, type, LogMsgLevel.Default);
        }

        private void Model_ReportLog(object sender, ReportLogEventArgs e)
        {
            // Model messages get a "Model: " prefix and no message type.
            Log(string.Format(CultureInfo.InvariantCulture, "Model: {0}", e.Msg));
        }
    }
}
