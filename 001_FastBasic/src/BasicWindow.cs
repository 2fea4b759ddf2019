/*
 * Gives a WPF window custom chrome from a shared style whose template supplies named parts: title
 * and info labels, an icon, close, minimize, maximize and restore buttons, a title bar grid,
 * border strips and a resize grip. OnApplyTemplate looks these parts up by name and wires them.
 * Public properties keep their value in a private field and push it to the matching part when one
 * exists. OnApplyTemplate replays those fields, so values set before the template exists still
 * take effect. The button handlers raise the window's routed Cick* events and then change
 * WindowState, and whether BtnRestore or BtnMaximize is visible records the maximized state.
 * Resizing is done by WindowResizer on the border parts, and a hook added at SourceInitialized
 * answers WM_GETMINMAXINFO so a maximized window fills its monitor's work area.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;

namespace FastBasic
{
    /// <summary>
    /// Template parts are fetched with GetTemplateChild on each use rather than cached. Before the
    /// template is applied they come back null, and nearly every step then does nothing.
    /// </summary>
    public class BasicWindow  : System.Windows.Window
    {
        #region Constructors
        /// <summary>
        /// Bubbling routed events raised on the window itself by the title-bar button handlers,
        /// before the window state changes. Only the close event can cancel its action, by setting
        /// Handled.
        /// </summary>
        public static RoutedEvent CickBtnCloseEvent = EventManager.RegisterRoutedEvent("CickBtnClose", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BasicWindow));
        public static RoutedEvent CickBtnMinimizeEvent = EventManager.RegisterRoutedEvent("CickBtnMinimize", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BasicWindow));
        public static RoutedEvent CickBtnMaximizeEvent = EventManager.RegisterRoutedEvent("CickBtnMaximize", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BasicWindow));
        public static RoutedEvent CickBtnRestoreEvent= EventManager.RegisterRoutedEvent("CickBtnRestore", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BasicWindow));
        

        /// <summary>
        /// Loaded on the first construction and reused by every later instance. Seal makes it
        /// read-only so all windows can share one Style object.
        /// </summary>
        private static Style basicWindowStyle;

        public BasicWindow()
        {
            // BasicWindowStyle.xaml holds the template with the parts looked up below. A style
            // set on the window in XAML replaces it.
            if (basicWindowStyle == null)
            {
                // Loads the compiled XAML from the FastBasic assembly by pack URI, and the style
                // is taken from it under the key BasicWindowStyle.
                ResourceDictionary styles = (ResourceDictionary)Application.LoadComponent(new Uri("/FastBasic;component/src/basicwindowstyle.xaml", UriKind.Relative));
                basicWindowStyle = (Style)styles["BasicWindowStyle"];
                basicWindowStyle.Seal();
            }
            this.Style = basicWindowStyle;

            this.Loaded += new RoutedEventHandler(win_Loaded);
            // The native handle exists only from SourceInitialized on, so the window-procedure
            // hook is added in that handler rather than here.
            this.SourceInitialized += new EventHandler(win_SourceInitialized);

            // Keeps the title label in step with later Title changes. The label does not exist at
            // construction, so OnApplyTemplate sets its first value.
            DependencyPropertyDescriptor.FromProperty(TitleProperty, typeof(Window)).AddValueChanged(this, (o, e) => 
            {
                UpdateTitle();
            });
        }

        /// <summary>
        /// Does nothing until the template has been applied, or when WindowTitle is missing or not
        /// a Label.
        /// </summary>
        private void UpdateTitle()
        {
            object comp = this.GetTemplateChild("WindowTitle");
            if ((comp != null)  && (comp is Label))
            {
                (comp as Label).Content = this.Title;
            }
           
        }


        //----------------------------------------------------

        #endregion

        #region Public properties

        public Grid TitleBarContent
        {
            get { return (Grid)GetValue (TitleBarContentProperty); }
            set { SetValue(TitleBarContentProperty, value); }
        }

        public Grid TitleBarInfoContent
        {
            get { return (Grid)GetValue(TitleBarInfoContentProperty); }
            set { SetValue(TitleBarInfoContentProperty, value); }
        }
   
        /// <summary>
        /// Derived from the restore button's visibility, not from WindowState. It is false while
        /// the template is absent.
        /// </summary>
        public bool IsMaximized
        {
            get
            {
                object btnRestore = GetTemplateChild("BtnRestore");
                if ((btnRestore != null) && (btnRestore is Button) && ((btnRestore as Button).Visibility == Visibility.Visible))
                {                    
                    return true;
                }
                return false;
            }
            set
            {
                // Only true is acted on, and only when both buttons exist. It then maximizes and
                // swaps the buttons as OnMaximize does, but raises no event.
                if (value == true)
                {
                    object btnRestore = GetTemplateChild("BtnRestore");
                    object btnMaximize = GetTemplateChild("BtnMaximize");
                    if ((btnRestore != null) && (btnRestore is Button) && (btnMaximize != null) && (btnMaximize is Button))
                    {
                        this.WindowState = WindowState.Maximized;
                        (btnMaximize as Button).Visibility = Visibility.Collapsed;
                        (btnRestore as Button).Visibility = Visibility.Visible;
                    }
                }
            }
        }
        #endregion

        #region Events

        public event RoutedEventHandler CickBtnClose
        {
            add { AddHandler(CickBtnCloseEvent, value); }
            remove { RemoveHandler(CickBtnCloseEvent, value); }
        }

        public event RoutedEventHandler CickBtnMinimize
        {
            add { AddHandler(CickBtnMinimizeEvent, value); }
            remove { RemoveHandler(CickBtnMinimizeEvent, value); }
        }

        public event RoutedEventHandler CickBtnMaximize
        {
            add { AddHandler(CickBtnMaximizeEvent, value); }
            remove { RemoveHandler(CickBtnMaximizeEvent, value); }
        }

        public event RoutedEventHandler CickBtnRestore
        {
            add { AddHandler(CickBtnRestoreEvent, value); }
            remove { RemoveHandler(CickBtnRestoreEvent, value); }
        }
        //----------------------------------------------------

        #endregion

        #region Public methods

        #region buttons' events

        // Template_apply
        public override void OnApplyTemplate()
        {
           // Runs each time the template is applied. It subscribes the click and mouse handlers,
           // copies the stored property values into the new parts, and turns the window's
           // ResizeMode into custom resizers.
           base.OnApplyTemplate();
              object BtnClose = GetTemplateChild("BtnClose");
              if ((BtnClose!= null) && (BtnClose is Button))
              {
                  (BtnClose as Button).Click += new RoutedEventHandler(OnClose);
              }

              object BtnMinimize   = GetTemplateChild("BtnMinimize");
              if ((BtnMinimize != null) && (BtnMinimize is Button))
              {
                  (BtnMinimize as Button).Click += new RoutedEventHandler(OnMinimize);
              }

              object BtnMaximize   = GetTemplateChild("BtnMaximize");
              if ((BtnMaximize != null) && (BtnMaximize is Button))
              {
                  (BtnMaximize as Button).Click += new RoutedEventHandler(OnMaximize);
              }

              object BtnRestore = GetTemplateChild("BtnRestore");
              if ((BtnRestore != null) && (BtnRestore is Button))
              {
                  (BtnRestore as Button).Click += new RoutedEventHandler(OnRestore);
              }

              // A left press on the title bar reaches both handlers: MouseDown starts a drag, and
              // MouseLeftButtonDown toggles maximize on a double-click.
              object bar = GetTemplateChild("GridTitleBar");
              if ((bar != null) && (bar is Grid))
              {
                  (bar as Grid).MouseDown += new MouseButtonEventHandler(BasicWindow_MouseDown);
                  (bar as Grid).MouseLeftButtonDown += new MouseButtonEventHandler(BasicWindow_MouseLeftButtonDown);
              }

              object title = GetTemplateChild("WindowTitle");
              if ((title != null) && (title is Label))
              {
                  (title as Label).Content = this.Title;
              }

              object titleinfo = GetTemplateChild("LabelTitleInfo");
              if ((titleinfo != null) && (titleinfo is Label))
              {
                  (titleinfo as Label).Content = _TitleInfo;
              }

              object icon = GetTemplateChild("TitleIcon");
              if ((icon != null) && (icon is Image))
              {
                  // With no Icon set, the template's own image source stays in place.
                  if (this.Icon != null)
                      (icon as Image).Source = this.Icon;
                  (icon as Image).Visibility = _HideTitleIcon? Visibility.Collapsed : Visibility.Visible;
              }

              object btnclose = GetTemplateChild("BtnClose");
              if ((btnclose != null) && (btnclose is Button))
              {
                  (btnclose as Button).Visibility = _HasCloseButton? Visibility.Visible : Visibility.Collapsed;
              }

              object btnminimize = GetTemplateChild("BtnMinimize");
              if ((btnminimize != null) && (btnminimize is Button))
              {
                  (btnminimize as Button).Visibility = _HasMinimizeButton? Visibility.Visible : Visibility.Collapsed;
              }

              object btnmaximize = GetTemplateChild("BtnMaximize");
              if ((btnmaximize != null) && (btnmaximize is Button))
              {
                  (btnmaximize as Button).Visibility = _HasMaximizeButton? Visibility.Visible : Visibility.Collapsed;
              }

              // Re-running the setters applies the stored flags to the template's title and info
              // labels.
              CenterTitle = _CenterTitle;
              HideTitle = _HideTitle;

              // The restore button always starts collapsed, so the chrome first shows the
              // not-maximized state.
              object btnrestore = GetTemplateChild("BtnRestore");
              if ((btnrestore != null) && (btnrestore is Button))
              {
                  (btnrestore as Button).Visibility = Visibility.Collapsed;
              }

              ResizeGrip ResizeGripBottomRight = GetTemplateChild("ResizeGripBottomRight") as ResizeGrip;
              Border WindowBorderLeft = GetTemplateChild("WindowBorderLeft") as Border;
              Border WindowBorderRight = GetTemplateChild("WindowBorderRight") as Border;
              Border WindowBorderTop = GetTemplateChild("WindowBorderTop") as Border;
              Border WindowBorderBottom = GetTemplateChild("WindowBorderBottom") as Border;            

              // For example, CanResizeWithGrip sets both flags, CanResize sets only
              // windowIsResizable, and CanMinimize or NoResize set neither.
              bool windowIsResizable = this.ResizeMode == ResizeMode.CanResize || this.ResizeMode == ResizeMode.CanResizeWithGrip;
              bool windowHasGrip = this.ResizeMode == ResizeMode.CanResizeWithGrip;

                // Native resizing is switched off and replaced by WindowResizer on the template
                // borders. Both flags must be read before this overwrite, because afterwards the
                // mode is NoResize.
                this.ResizeMode = ResizeMode.NoResize;

                if (windowIsResizable)
                {
                    WindowResizer resizer = new WindowResizer(this);
                    if (WindowBorderLeft != null) resizer.addResizerLeft(WindowBorderLeft);
                    if (WindowBorderRight != null) resizer.addResizerRight(WindowBorderRight);
                    if (WindowBorderTop != null) resizer.addResizerUp(WindowBorderTop);
                    if (WindowBorderBottom != null) resizer.addResizerDown(WindowBorderBottom);
                    // The grip gets the combined right and down resizer, so dragging it changes
                    // width and height together.
                    if (ResizeGripBottomRight != null) resizer.addResizerRightDown(ResizeGripBottomRight);
                }

                if (ResizeGripBottomRight != null)
                {
                    // With CanResize the grip still has its resizer attached but stays collapsed;
                    // only CanResizeWithGrip shows it.
                    ResizeGripBottomRight.Visibility = windowHasGrip ? Visibility.Visible : Visibility.Collapsed;
              }

        }

        void BasicWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A double-click toggles between maximized and normal. It uses the visible button as
            // the current state: restore visible means maximized.
            if (e.ClickCount == 2)
            {
                object btnRestore = GetTemplateChild("BtnRestore");
                object btnMaximize = GetTemplateChild("BtnMaximize");
                if ((btnRestore != null) && (btnRestore is Button) && ((btnRestore as Button).Visibility == Visibility.Visible))
                {
                    WindowState = WindowState.Normal;
                    (btnMaximize as Button).Visibility = Visibility.Visible;
                    (btnRestore as Button).Visibility = Visibility.Collapsed;
                }
                else
                    if ((btnMaximize != null) && (btnMaximize is Button) && ((btnMaximize as Button).Visibility == Visibility.Visible))
                    {
                        WindowState = WindowState.Maximized;
                        (btnMaximize as Button).Visibility = Visibility.Collapsed;
                        // Unlike the branch above, this one checks that BtnRestore exists before
                        // showing it.
                        if (btnRestore is Button)
                            (btnRestore as Button).Visibility = Visibility.Visible;
                    }
            }
        }

        void BasicWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove requires the left button to be down, so presses of other buttons are
            // filtered out before it is called.
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }

        void OnClose(object sender, RoutedEventArgs e)
        {
            RoutedEventArgs arg = new RoutedEventArgs(CickBtnCloseEvent);
            RaiseEvent(arg);
            // A subscriber that sets Handled keeps the window open; otherwise Close runs after all
            // handlers return.
            if (!arg.Handled)
            {
                Close();
            }
        }

        void OnMinimize(object sender, RoutedEventArgs e)
        {
            RoutedEventArgs arg = new RoutedEventArgs(CickBtnMinimizeEvent);
            RaiseEvent(arg);
            // Handled is not checked here, so the window minimizes whatever the handlers do.
            WindowState = WindowState.Minimized;
        }

        void OnMaximize(object sender, RoutedEventArgs e)
        {
            RoutedEventArgs arg = new RoutedEventArgs(CickBtnMaximizeEvent);
            RaiseEvent(arg);
            // Maximizes and then shows restore in place of maximize, which is the state
            // IsMaximized and the double-click handler read.
            WindowState = WindowState.Maximized;
            object btnrestore = GetTemplateChild("BtnRestore");
            if ((btnrestore != null) && (btnrestore is Button))
            {
                (btnrestore as Button).Visibility = Visibility.Visible;
            }
            object btnMaximize = GetTemplateChild("BtnMaximize");
            if ((btnMaximize != null) && (btnMaximize is Button))
            {
                (btnMaximize as Button).Visibility = Visibility.Collapsed;
            }
        }

        void OnRestore(object sender, RoutedEventArgs e)
        {
            RoutedEventArgs arg = new RoutedEventArgs(CickBtnRestoreEvent);
            RaiseEvent(arg);
            // Mirrors OnMaximize: returns to Normal and shows maximize again in place of restore.
            WindowState = WindowState.Normal;
            object btnrestore = GetTemplateChild("BtnRestore");
            if ((btnrestore != null) && (btnrestore is Button))
            {
                (btnrestore as Button).Visibility = Visibility.Collapsed;
            }
            object btnMaximize = GetTemplateChild("BtnMaximize");
            if ((btnMaximize != null) && (btnMaximize is Button))
            {
                (btnMaximize as Button).Visibility = Visibility.Visible;
            }
        }
        

        #endregion

        #endregion

        #region Activated
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // Activation and deactivation switch which title bar background part is shown.
            ActiveTitlebar = true;
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            ActiveTitlebar = false;

        }

        /// <summary>
        /// Write-only. It does nothing unless both parts exist and are FrameworkElements.
        /// </summary>
        protected bool ActiveTitlebar
        {
            set
            {
                object active = GetTemplateChild("InactiveTitleBarBackground");
                object inactive = GetTemplateChild("background_top");

                if ((active == null) || (!(active is FrameworkElement)))
                    return;

                if ((inactive == null) || ((!(inactive is FrameworkElement))))
                    return;

                // True (activated) hides InactiveTitleBarBackground and shows background_top;
                // false does the reverse. Hidden keeps each part's layout space.
                if (value)
                {
                    (active as FrameworkElement).Visibility = Visibility.Hidden;
                    (inactive as FrameworkElement).Visibility = Visibility.Visible;
                }
                else
                {
                    (active as FrameworkElement).Visibility = Visibility.Visible;
                    (inactive as FrameworkElement).Visibility = Visibility.Hidden;
                }
                }
        }

        #endregion



        /// <summary>
        /// Registered with no metadata, so both default to null, and nothing in this class reacts
        /// to their changes.
        /// </summary>
        public static readonly DependencyProperty TitleBarContentProperty = DependencyProperty.Register("TitleBarContent", typeof(Grid), typeof(BasicWindow));
        public static readonly DependencyProperty TitleBarInfoContentProperty = DependencyProperty.Register("TitleBarInfoContent", typeof(Grid), typeof(BasicWindow));

        /// <summary>
        /// Starts empty. OnApplyTemplate copies it into LabelTitleInfo, so a value set before the
        /// template exists is not lost.
        /// </summary>
        private string _TitleInfo = "";
        public string TitleInfo
        {
            set 
            {
                _TitleInfo = value; 
                object template = GetTemplateChild("LabelTitleInfo");
                if ((template != null) && (template is Label))
                {
                    (template as Label).Content = value;
                }
                return;
            }
            get { return _TitleInfo; }
        }

        /// <summary>
        /// The close, minimize and maximize buttons show unless their properties are set to false.
        /// </summary>
        private bool _HideTitleIcon;
        /// <summary>
        /// Defaults to false, so the icon shows unless this is set to true.
        /// </summary>
        public bool HideTitleIcon
        { 
            get { return _HideTitleIcon; }
            set
            {
                 _HideTitleIcon= value;
                 object template = GetTemplateChild("TitleIcon");
                 if ((template != null) && (template is Image))
                 {
                     (template as Image).Visibility = _HideTitleIcon? Visibility.Collapsed : Visibility.Visible;
                 }
            }
        }

        /// <summary>
        /// All three button flags default to true. Setting one false collapses its button, so it
        /// takes no layout space.
        /// </summary>
        private bool _HasCloseButton = true;
        public bool HasCloseButton
        { 
            get { return _HasCloseButton; }
            set
            {
                _HasCloseButton= value;
                object btnclose = GetTemplateChild("BtnClose");
                if ((btnclose != null) && (btnclose is Button))
                {
                    (btnclose as Button).Visibility = _HasCloseButton? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        private bool _HasMinimizeButton = true;
        public bool HasMinimizeButton
        {
            get { return _HasMinimizeButton; }
            set
            {
                _HasMinimizeButton = value;
                object btnminimize = GetTemplateChild("BtnMinimize");
                if ((btnminimize != null) && (btnminimize is Button))
                {
                    (btnminimize as Button).Visibility = _HasMinimizeButton? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        private bool _HasMaximizeButton = true; 
        public bool HasMaximizeButton
        {
            get { return _HasMaximizeButton; }
            set
            {
                _HasMaximizeButton= value;
                object btnmaximaze = GetTemplateChild("BtnMaximize");
                if ((btnmaximaze != null) && (btnmaximaze is Button))
                {
                    (btnmaximaze as Button).Visibility = _HasMaximizeButton? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Centering the title also collapses LabelTitleInfo, so the info text shows only with a
        /// left-aligned title.
        /// </summary>
        private bool _CenterTitle;
        public bool CenterTitle
        { 
            get { return _CenterTitle; }
            set
            {
                _CenterTitle= value;
                object title = GetTemplateChild("WindowTitle");
                if ((title != null)  && (title is Label))
                {
                    // VerticalAlignment is set only in the left-aligned branch. Centering keeps
                    // whatever vertical alignment the label already had.
                    if (_CenterTitle)
                        (title as Label).HorizontalAlignment = HorizontalAlignment.Center;
                    else
                    {
                        (title as Label).HorizontalAlignment = HorizontalAlignment.Left;
                        (title as Label).VerticalAlignment = VerticalAlignment.Center;
                    }
                }
                object titleinfo = GetTemplateChild("LabelTitleInfo");
                if ((titleinfo != null) && (titleinfo is Label))
                {
                    (titleinfo as Label).Visibility = _CenterTitle? Visibility.Collapsed : Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Defaults to false. Hiding collapses the title label, so it frees its layout space as
        /// well.
        /// </summary>
        private bool _HideTitle;
        public bool HideTitle
        { 
            get { return _HideTitle; }
            set
            {
                 _HideTitle = value;
                object template = GetTemplateChild("WindowTitle");
                if ((template != null) && (template is Label))
                {
                    (template as Label).Visibility = _HideTitle ? Visibility.Collapsed : Visibility.Visible;
                }
            }
        }

        #region Window resizing fix

        private void win_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void win_SourceInitialized(object sender, EventArgs e)
        {
            IntPtr handle = (new WindowInteropHelper(this)).Handle;
            // Attaches WindowProc to this window's HwndSource so Win32 messages reach it before
            // WPF's own handling.
            HwndSource.FromHwnd(handle).AddHook(new HwndSourceHook(WindowProc));
        }

        /// <summary>
        /// Static, because it uses only the handle and message data. It handles only
        /// WM_GETMINMAXINFO and returns zero for it; every other message passes on with handled
        /// left false.
        /// </summary>
        private static IntPtr WindowProc(
              IntPtr hwnd,
              int msg,
              IntPtr wParam,
              IntPtr lParam,
              ref bool handled)
        {
            switch (msg)
            {
                case 0x0024: /* WM_GETMINMAXINFO */
                    WmGetMinMaxInfo(hwnd, lParam);
                    handled = true;
                    break;
            }

            return (IntPtr)0;
        }

        private static void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam)
        {

            // Reads the MINMAXINFO that Windows passed by pointer, so the adjusted copy must be
            // written back to lParam at the end.
            var mmi = (Win32Tools.MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(Win32Tools.MINMAXINFO));

            // Adjust the maximized size and position to fit the work area of the correct monitor
            int MONITOR_DEFAULTTONEAREST = 0x00000002;
            // The nearest monitor is used, so a window that spans several monitors, or none, is
            // still given one.
            IntPtr monitor = Win32Tools.MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);

            // Without a monitor handle the structure is written back unchanged, leaving the
            // default maximize bounds.
            if (monitor != IntPtr.Zero)
            {

                Win32Tools.MONITORINFO monitorInfo = new Win32Tools.MONITORINFO();
                Win32Tools.GetMonitorInfo(monitor, monitorInfo);

                Win32Tools.RECT rcWorkArea = monitorInfo.rcWork;
                Win32Tools.RECT rcMonitorArea = monitorInfo.rcMonitor;

                // The maximized position is relative to the monitor's origin, so a taskbar on the
                // left 60 pixels wide gives ptMaxPosition.x = 60. On a 1920x1080 monitor with a
                // 40-pixel taskbar at the bottom, the work area is 0,0 to 1920,1040, giving
                // position 0,0 and size 1920x1040.
                mmi.ptMaxPosition.x = Math.Abs(rcWorkArea.left - rcMonitorArea.left);
                mmi.ptMaxPosition.y = Math.Abs(rcWorkArea.top - rcMonitorArea.top);
                mmi.ptMaxSize.x = Math.Abs(rcWorkArea.right - rcWorkArea.left);
                mmi.ptMaxSize.y = Math.Abs(rcWorkArea.bottom - rcWorkArea.top);

            }

            // The last argument true frees any old contents at lParam before the copy.
            Marshal.StructureToPtr(mmi, lParam, true);
        }


        #endregion
    }
}
