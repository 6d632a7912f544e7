using System;
using System.ComponentModel;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Threading;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Collections.ObjectModel;
using agent_ui;
using System.Windows.Media.Imaging;

namespace ZenleTix
{
    /// <summary>
    /// Interaction logic for AppSharingUI.xaml
    /// </summary>
    public partial class AppSharingUI : Window
    {
        #region Fields
        /// <summary>
        /// Receives errors from failed product-name lookups and captures, plus the OS version
        /// logged at the start of each producer run.
        /// </summary>
        private Logger log;
        /// <summary>
        /// Result of SendButtonClick and returned by GetWindowDetails: a newline-separated command,
        /// either SHARE_MONITOR with four coordinates or SHARE_APPLICATION with a window handle.
        /// </summary>
        public string windowsDetails;
        /// <summary>
        /// Handle of this window, set in AddItemsToListBox once the window exists. It is used to
        /// leave our own windows out of the list and to find the monitor under this window in
        /// getScreenDpi. Being static, the most recent instance overwrites it.
        /// </summary>
        public static IntPtr ourWndHnd = IntPtr.Zero;
        /// <summary>
        /// Handle passed in by the caller; windows whose root is this handle are left out of the
        /// application list.
        /// </summary>
        public static IntPtr ourUIHnd = IntPtr.Zero;

        /// <summary>
        /// Handle of the chosen application window, set on Send and when the application tab is
        /// selected with an item chosen; read back through SharingWindowHandle.
        /// </summary>
        public static IntPtr hWndToShare = IntPtr.Zero;
        /// <summary>
        /// Class indexes passed to GetClassLongPtr by GetAppIcon when WM_GETICON yields no icon.
        /// </summary>
        public const int GCL_HICONSM = -34;
        public const int GCL_HICON = -14;

        /// <summary>
        /// WM_GETICON wParam values; GetAppIcon tries ICON_SMALL2 first, then ICON_SMALL, then
        /// ICON_BIG.
        /// </summary>
        public const int ICON_SMALL = 0;
        public const int ICON_BIG = 1;
        public const int ICON_SMALL2 = 2;

        public const int WM_GETICON = 0x7f;
        /// <summary>
        /// Appended to TransparentWindow_ to form the window title that AddItemsToListBox leaves
        /// out of WndRect and applicationItems.
        /// </summary>
        private string SessionKey;
        /// <summary>
        /// Monitor rectangles rebuilt from screenRect by getScreenInfo and sorted by left edge, so
        /// index i+1 is the next monitor to the right in GetWindowRectIndex. The list is empty
        /// until getScreenInfo runs, and Window_LocationChanged checks for that.
        /// </summary>
        private List<NativeStructures.RECT> monitorPRect = new List<NativeStructures.RECT>();
        /// <summary>
        /// Monitor the caller says is currently shared, parsed in the constructor; the Screen entry
        /// with exactly this rectangle is preselected.
        /// </summary>
        private NativeStructures.RECT currMonitorRect = new NativeStructures.RECT(0, 0, 0, 0);
        /// <summary>
        /// Rectangle of the display whose X position is 0, in EnumDisplaySettings pixels. It is
        /// handed to the Magnifier and is the denominator of the magnifier ratios.
        /// </summary>
        private NativeStructures.RECT primaryScreenRect = new NativeStructures.RECT(0, 0, 0, 0);
        /// <summary>
        /// Origin-based rectangle with the width and height of the primary Windows Forms screen
        /// bounds, compared with primaryScreenRect to derive the magnifier ratios.
        /// </summary>
        private NativeStructures.RECT pWorkingAreaRect = new NativeStructures.RECT(0, 0, 0, 0);

        /// <summary>
        /// Application entries keyed by root window handle, so several enumerated windows that
        /// share a root end up as the entry of the last one seen. Images start null and are filled
        /// in by the capture paths, so a later pass reuses them.
        /// </summary>
        private Dictionary<IntPtr, MyImageClass> applicationItems = new Dictionary<IntPtr, MyImageClass>();
        /// <summary>
        /// Monitor rectangles, first keyed by the display-name suffix and then re-keyed as Screen1,
        /// Screen2 and so on from left to right; Send looks up the selected item's title here.
        /// </summary>
        private Dictionary<string, NativeStructures.RECT> screenRect = new Dictionary<string, NativeStructures.RECT>();
        /// <summary>
        /// Window rectangles clamped to their monitor, keyed by the enumerated window handle rather
        /// than its root; handed to the Magnifier and checked when the application tab is selected.
        /// </summary>
        private Dictionary<IntPtr, NativeStructures.RECT> WndRect = new Dictionary<IntPtr, NativeStructures.RECT>();
        /// <summary>
        /// Monitor thumbnails keyed by display X position, so enumeration yields them from left to
        /// right; two displays with the same X keep only the later one.
        /// </summary>
        private SortedDictionary<int, MyImageClass> sortedImageClass = new SortedDictionary<int, MyImageClass>();

        /// <summary>
        /// Distinct product names for the filter combo box, with All Applications first; a window
        /// title stands in when the product description can't be read.
        /// </summary>
        private List<string> productNames = new List<string>();

        private static object isFull = new object();
        private static object isEmpty = new object();
        private static AutoResetEvent imageCaptured = new AutoResetEvent(true);
        /// <summary>
        /// One list entry used by both list boxes: a title, a product name matched by the combo
        /// filter, a thumbnail or icon, and the window handle Send reports. Monitor entries and
        /// OnImageEncoded entries carry IntPtr.Zero.
        /// </summary>
        public class MyImageClass
        {
            ~MyImageClass()
            {
                Image = null;
                WndHandle = IntPtr.Zero;
            }
            public MyImageClass(string title, string productName, ImageSource image, IntPtr wndHandle)
            {
                Title = title;
                ProductName = productName;
                Image = image;
                WndHandle = wndHandle;
            }

            public string Title { get; set; }
            public string ProductName { get; set; }

            public ImageSource Image { get; set; }

            public IntPtr WndHandle { get; set; }
        }

        /// <summary>
        /// Created in the constructor only when the application tab is used with a single monitor;
        /// the capture paths and ChangeTabControl call into it.
        /// </summary>
        private static Magnifier mag;
        public Thread _thread;
        /// <summary>
        /// Started by ComboBox_SelectionChanged for All Applications. A non-null value only means a
        /// run was started; StopThread signals the run but does not wait for it.
        /// </summary>
        public Thread consumerThread;
        public Thread producerThread;
        /// <summary>
        /// Window returned by the CaptureWindow dialog, handed to the Magnifier and closed in
        /// EndDialog.
        /// </summary>
        public Window window;

        /// <summary>
        /// Last measured width of the monitor under this window divided by 1920; -1 means not yet
        /// measured or no monitor recorded. Drives template choice and resizing.
        /// </summary>
        double preUIWindowDpi = -1f;
        /// <summary>
        /// Number of monitors listed by SetCurrSharingMonitorRect; the application tab is only set
        /// up when it is 1.
        /// </summary>
        int monitorCount = -1;
        /// <summary>
        /// Whether the application tab was requested; EndDialog only stops threads and closes the
        /// capture window when it is true.
        /// </summary>
        bool bApplicationSharing = true;
        /// <summary>
        /// Set to true in the constructor and returned by IsValidTransparentWindow; nothing in this
        /// class sets it to false.
        /// </summary>
        bool bIsValidTransparentWindow = true;
        /// <summary>
        /// One-based position, as text, of the monitor chosen on Send.
        /// </summary>
        public string currSharingMonitorIndex;
        /// <summary>
        /// Window the caller chose earlier. Its application entry is selected when added, and a
        /// non-zero value stops the monitor list from preselecting. Cleared when a monitor is sent.
        /// </summary>
        private static IntPtr preWindow = IntPtr.Zero;
        /// <summary>
        /// _locker serialises captures in TestThread, _buffer guards imageQueue between producer
        /// and consumer, and _lockerUI wraps every addition to RBox.
        /// </summary>
        private static readonly object _locker = new object();
        /// <summary>
        /// Images passed from producer to consumer in the order of applicationItems. The consumer
        /// assigns each image to the entry at the same position, so exactly one image per entry has
        /// to be queued.
        /// </summary>
        private static Queue<ImageSource> imageQueue = new Queue<ImageSource>();
        private static object _buffer = new object();
        /// <summary>
        /// Stop signal of the current All Applications run, replaced by a fresh unsignalled event
        /// on every start; each thread keeps its own reference.
        /// </summary>
        private ManualResetEvent _stopEvent;
        public static AppSharingUI AppWindow;
        delegate void FillListBox();
        private static readonly object _lockerUI = new object();
        /// <summary>
        /// Width and height ratios of the Forms primary bounds to the display rectangle; they stay
        /// 1 unless the Forms bounds are smaller, and are read through the two getters.
        /// </summary>
        float curSharingWindowMagnifierWidth = 1f;
        float curSharingWindowMagnifierHeight = 1f;
        public delegate void UpdateTextCallback(IntPtr WHnd, string WName);
        #endregion
        /// <summary>
        /// Only loads the XAML; it wires no handlers, builds no monitor list and creates no
        /// Magnifier.
        /// </summary>
        public AppSharingUI()
        {
            InitializeComponent();
        }

        ~AppSharingUI()
        {
        }

        /// <summary>
        /// Statics and handlers are set before SetCurrSharingMonitorRect fills and counts the
        /// monitor list. The Magnifier and the Loaded handlers that fill the application list are
        /// wired only when that count is 1 and MagInitialize succeeds, so if initialisation fails
        /// the application list is never filled.
        /// </summary>
        public AppSharingUI(Logger logobj, IntPtr wndUIHwnd, bool ApplicationSharingTab, string currMonitorInfo, string sessionKey = "", IntPtr preWindowSeleted = default)
        {
            InitializeComponent();
            Topmost = true;
            bIsValidTransparentWindow = true;
            AppWindow = this;
            ourUIHnd = wndUIHwnd;
            preWindow = preWindowSeleted;
            SessionKey = sessionKey;
            bApplicationSharing = ApplicationSharingTab;
            log = logobj;
            this.Closing += new CancelEventHandler(Window_Closing);
            this.LocationChanged += new EventHandler(this.Window_LocationChanged);
            this.SizeChanged += new SizeChangedEventHandler(window_SizeChanged);
            if (ApplicationSharingTab)
            {
                tabItem2.IsSelected = true;
                Nofity.Content = "Note* : The application should stay in foreground to be able to be shared.";
            }
            else
            {
                tabItem1.IsSelected= true;
            }
            // Send is enabled only while a monitor is selected; ChangeTabControl applies the same
            // rule on later tab changes.
            if (tabItem1.IsSelected)
            {
                if(LBox.SelectedItems.Count == 0)
                {
                    SendBtn.Style = (Style)(this.FindResource("DiableSend"));
                    SendBtn.IsEnabled = false;
                }
                else
                {
                    SendBtn.Style = (Style)(this.FindResource("RoundSend"));
                    SendBtn.IsEnabled = true;
                }
            }
            // Parses the shared-monitor rectangle, screenshots every display into LBox and returns
            // how many monitors were listed.
            monitorCount = SetCurrSharingMonitorRect(currMonitorInfo);
            // Only the primary screen's size is kept, and its origin is taken as 0,0.
            foreach (System.Windows.Forms.Screen s in System.Windows.Forms.Screen.AllScreens)
            {
                if (s.Primary)
                {
                    pWorkingAreaRect = new NativeStructures.RECT(0, 0, s.Bounds.Width, s.Bounds.Height);
                }
            }
            if (ApplicationSharingTab && monitorCount == 1)
            {
                tabItem2.Visibility = Visibility.Visible;
                tabItem2.IsEnabled = true;
                // ShowDialog blocks until the capture dialog closes; its window is then handed to
                // the Magnifier.
                CaptureWindow dialog = new CaptureWindow();
                dialog.ShowDialog();
                this.window = dialog.CaptureWnd();
                // Example: Forms bounds 1536 wide against a primary display 1920 wide gives a
                // width ratio of 0.8. Equal sizes leave both ratios at 1.
                if (pWorkingAreaRect.right < primaryScreenRect.right)
                {
                    curSharingWindowMagnifierWidth = ((float)pWorkingAreaRect.right / (float)primaryScreenRect.right);
                }
                if (pWorkingAreaRect.bottom < primaryScreenRect.bottom)
                {
                    curSharingWindowMagnifierHeight = ((float)pWorkingAreaRect.bottom/ (float)primaryScreenRect.bottom);
                }
                mag = new Magnifier(this.window, primaryScreenRect);

                if (mag.MagInitialize(log))
                {

                    // Window enumeration waits for Loaded because AddItemsToListBox reads this
                    // window's handle to exclude it.
                    Loaded += new RoutedEventHandler(this.Window1_Loaded);
                    cmbCustomer.Loaded += new RoutedEventHandler(this.CmbCustomer_Loaded);
                }
            }
            else
            {
                // With several monitors, or when the monitor tab was requested, the application
                // tab stays hidden and the Magnifier is never created.
                tabItem2.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Returns the monitor holding the widest top-level window that is titled, uncloaked,
        /// visible, not minimized and not the shell window, or a zero handle if none qualifies. The
        /// filters match those in AddItemsToListBox.
        /// </summary>
        IntPtr captureWindowHandle()
        {
            IntPtr hShellWnd = NativeMethods.GetShellWindow();
            IntPtr hMonitor = new IntPtr(0);
            int maxWidth = -1;
            NativeMethods.EnumWindowsProc ewp = delegate (IntPtr hWnd, IntPtr param)
            {
                if (hWnd == hShellWnd)
                {
                    return true;
                }

                if (NativeMethods.GetWindowTextLength(hWnd) == 0)
                {
                    return true;
                }

                bool isCloak;
                NativeMethods.DwmGetWindowAttribute(hWnd, NativeStructures.DWMWINDOWATTRIBUTE.Cloaked, out isCloak, System.Runtime.InteropServices.Marshal.SizeOf(typeof(bool)));
                if (isCloak)
                {
                    return true;
                }

                if (!NativeMethods.IsWindowVisible(hWnd))
                {
                    return true;
                }

                if (!NativeMethods.IsIconic(hWnd))
                {
                    NativeStructures.RECT rcWind = GetWindowRectangle(hWnd);
                    int width = rcWind.right - rcWind.left;

                    if (maxWidth < width)
                    {
                        hMonitor = NativeMethods.MonitorFromWindow(hWnd, NativeMethods.MONITOR_DEFAULTTONEAREST);
                        maxWidth = width;
                    }
                }

                return true;
            };

            NativeMethods.EnumWindows(ewp, IntPtr.Zero);
            return hMonitor;
        }

        /// <summary>
        /// Adds type-to-filter behaviour to the combo box's editable text box; ApplyTemplate has to
        /// run first so PART_EditableTextBox exists. prvText, shared by both handlers, holds the
        /// last text that matched at least one product.
        /// </summary>
        private void CmbCustomer_Loaded(object sender, RoutedEventArgs e)
        {

            cmbCustomer.ApplyTemplate();
            TextBox templateTextbox = cmbCustomer.Template.FindName("PART_EditableTextBox", cmbCustomer) as TextBox;
            Style CbputTextStyle = this.FindResource("SearchHint1") as Style;
            templateTextbox.Style = CbputTextStyle;
            templateTextbox.SelectionLength = 0;
            string prvText = "";

            if (templateTextbox != null)
            {
                // Leaving the box with text that is not a listed item falls back to index 0, All
                // Applications.
                templateTextbox.LostKeyboardFocus += (a, b) =>
                {
                    if (!(cmbCustomer.Items.Contains(templateTextbox.Text)))
                        cmbCustomer.SelectedIndex = 0;
                };

                // Each edit clears the selection, filters items by case-insensitive substring and
                // counts the items the predicate rejects in cnt. Example: with three products and
                // text zz that none contain, cnt reaches 3, equals productNames.Count, and the
                // text reverts to prvText; any match stores the new text instead.
                templateTextbox.TextChanged += (a, b) =>
                {
                    if ((cmbCustomer.SelectedItem != null) && (templateTextbox.Text == cmbCustomer.SelectedItem.ToString()))
                    {
                        cmbCustomer.IsDropDownOpen = false;
                    }
                    else
                    {
                        cmbCustomer.IsDropDownOpen = true;

                    }
                    int cnt = 0;
                    cmbCustomer.SelectedIndex = -1;
                    ItemCollection cmbcustomeritemcollection = cmbCustomer.Items;

                    cmbcustomeritemcollection.Filter += new Predicate<object>((object x) =>
                    {
                        if (x.ToString().ToUpper().Contains(templateTextbox.Text.ToUpper()))
                        {
                            return true;
                        }
                        cnt++;
                        return false;
                    });

                    if (cnt == productNames.Count())
                    {
                        cmbCustomer.Text = prvText;
                    }

                    else
                    {
                        prvText = templateTextbox.Text;
                    }

                    // Keeps the caret at the end so typing continues after the restored or new
                    // text.
                    templateTextbox.SelectionLength = 0;
                    templateTextbox.CaretIndex = templateTextbox.Text.Length;
                };
            }


        }

        /// <summary>
        /// Remeasures the ratio and chooses templates: exactly 1 uses the medium set, above 1 the
        /// high set, and anything else, including -1 when no monitor was recorded, the low set.
        /// </summary>
        private void window_SizeChanged(object sender, SizeChangedEventArgs e)
        {

            if (preUIWindowDpi != getScreenDpi())
            {
                preUIWindowDpi = getScreenDpi();
            }
            if (preUIWindowDpi == 1)
            {
                DpiChangeForMediumWindow();
            }
            else if (preUIWindowDpi > 1)
            {
                DpiChangeForHighWindow();
            }
            else
            {
                DpiChangeForLowWindow();
            }
        }
        /// <summary>
        /// Low set: medium items for monitors, low items for applications.
        /// </summary>
        private void DpiChangeForLowWindow()
        {
            DataTemplate template = (DataTemplate)(this.FindResource("MyImagesItemTemplateLow"));
            DataTemplate template2 = (DataTemplate)(this.FindResource("MyImagesItemTemplateMedium"));
            LBox.ItemTemplate = template2;
            RBox.ItemTemplate = template;

        }
        /// <summary>
        /// Medium set: medium items for monitors, the default item template for applications.
        /// </summary>
        private void DpiChangeForMediumWindow()
        {
            DataTemplate template = (DataTemplate)(this.FindResource("MyImagesItemTemplate"));
            DataTemplate template2 = (DataTemplate)(this.FindResource("MyImagesItemTemplateMedium"));
            LBox.ItemTemplate = template2;
            RBox.ItemTemplate = template;
        }
        /// <summary>
        /// Divides the width minus 131 by 360 and by 314, truncating; for example, a Width of 1000
        /// leaves 869 and gives 2 and 2. Both branches assign Heigh items to monitors and Medium
        /// items to applications.
        /// </summary>
        private void DpiChangeForHighWindow()
        {
            double width = this.Width - 131.0;
            int diff1 = (int)(width / 360.0);
            int diff2 = (int)(width / 314.0);

            DataTemplate template3 = (DataTemplate)(this.FindResource("MyImagesItemTemplateMedium"));
            DataTemplate template = (DataTemplate)(this.FindResource("MyImagesItemTemplateMedium"));
            DataTemplate template2 = (DataTemplate)(this.FindResource("MyImagesItemTemplateHeigh"));

            if (diff1 < diff2)
            {
                LBox.ItemTemplate = template2;
                RBox.ItemTemplate = template3;
            }
            else
            {
                LBox.ItemTemplate = template2;
                RBox.ItemTemplate = template;
            }
        }
        private void Window_LocationChanged(object sender, EventArgs e)
        {
            // Nothing is done until getScreenInfo has filled monitorPRect.
            if (monitorPRect.Count == 0)
            {
                return;
            }
            double currWindowDpi = getScreenDpi();
            // Moving onto a monitor with a ratio above 1 scales the size up by that ratio, after
            // undoing a previous ratio above 1. Coming back to a ratio of 1 divides by the
            // previous ratio. -1 means no ratio has been measured yet, so no division is done.
            if (currWindowDpi > 1 && preUIWindowDpi != currWindowDpi)
            {
                // Example: moving from a ratio of 1.5 to 2 scales the size by 2/1.5, about 1.33;
                // moving from 1 to 2 doubles it; returning from 2 to 1 halves it.
                double previousRatio = preUIWindowDpi > 1 ? preUIWindowDpi : 1;
                Width *= currWindowDpi / previousRatio;
                Height *= currWindowDpi / previousRatio;
                DpiChangeForHighWindow();
            }
            else if (currWindowDpi == 1 && preUIWindowDpi != currWindowDpi && preUIWindowDpi != -1)
            {
                Width /= preUIWindowDpi;
                Height /= preUIWindowDpi;
                DpiChangeForMediumWindow();
            }
            // Stored even when nothing changed, so the next move is compared with this monitor.
            preUIWindowDpi = currWindowDpi;

        }
        /// <summary>
        /// Rebuilds monitorPRect, finds the monitor under this window's rectangle and returns its
        /// width divided by 1920; a monitor 2560 wide gives about 1.33. With no monitors recorded,
        /// GetWindowRectIndex returns 0, which equals the count, so -1 is returned.
        /// </summary>
        double getScreenDpi()
        {
            getScreenInfo();
            NativeStructures.RECT WindowRect = new NativeStructures.RECT();
            NativeMethods.GetWindowRect(ourWndHnd, ref WindowRect);
            int windowsIndex = GetWindowRectIndex(WindowRect);
            if (windowsIndex == monitorPRect.Count)
                return -1;
            return ((double)Math.Abs(monitorPRect[windowsIndex].right - monitorPRect[windowsIndex].left) / 1920.0f);
        }
        #region transparentWindow
        /// <summary>
        /// Appends an already encoded image to the application list with a zero window handle, so
        /// sending that item reports handle 0.
        /// </summary>
        public void OnImageEncoded(object source, ImageEventArgs e)
        {
            RBox.Items.Add(new MyImageClass(e.Title, e.ProductName, e.Image, IntPtr.Zero));
        }
        #endregion
        /// <summary>
        /// AddItemsToListBox is queued on the dispatcher, so it runs after this handler sizes the
        /// window. Example: a 1920 by 1080 primary screen gives about 1371 by 771, which is also
        /// the minimum size.
        /// </summary>
        private void Window1_Loaded(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new FillListBox(this.AddItemsToListBox));
            this.Width = SystemParameters.PrimaryScreenWidth / 1.4;
            this.Height = SystemParameters.PrimaryScreenHeight / 1.4;
            this.MinWidth = SystemParameters.PrimaryScreenWidth / 1.4;
            this.MinHeight = SystemParameters.PrimaryScreenHeight / 1.4;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }
        void Window_Closing(object sender, CancelEventArgs e)
        {
            EndDialog();
        }

        /// <summary>
        /// When the application tab was used, it stops any capture run, closes the capture window
        /// and unhooks the Loaded handlers; it then clears the maps and both list boxes. The
        /// short-lived thread forces a garbage collection so the dropped images can be reclaimed.
        /// Cancel calls it and then Close, which raises Closing and runs it again.
        /// </summary>
        void EndDialog()
        {
            if (bApplicationSharing)
            {
                // _stopEvent exists whenever producer and consumer were started, because it is
                // created just before them.
                if (_thread != null || consumerThread != null || producerThread != null)
                {
                    StopThread();
                }
                if (window != null)
                    window.Close();
                this.Loaded -= new RoutedEventHandler(this.Window1_Loaded);
                cmbCustomer.Loaded -= new RoutedEventHandler(this.CmbCustomer_Loaded);
            }
            applicationItems.Clear();
            monitorPRect.Clear();
            screenRect.Clear();
            sortedImageClass.Clear();
            WndRect.Clear();
            RBox.Items.Clear();
            LBox.Items.Clear();
            Thread thread = new Thread(new ThreadStart(() =>
            {
                Thread.Sleep(10);
                GC.Collect();

            }));
            thread.Start();
        }
        /// <summary>
        /// Copies screenRect into monitorPRect sorted by left edge; left edges 1920, -1920 and 0
        /// come out as -1920, 0, 1920.
        /// </summary>
        void getScreenInfo()
        {
            monitorPRect.Clear();
            foreach (KeyValuePair<string, NativeStructures.RECT> entry in screenRect)
            {
                monitorPRect.Add(new NativeStructures.RECT(entry.Value.left, entry.Value.top, entry.Value.right, entry.Value.bottom));
            }
            monitorPRect.Sort(delegate (NativeStructures.RECT x, NativeStructures.RECT y)
            {
                return x.left.CompareTo(y.left);
            });
        }
        /// <summary>
        /// Returns the first monitor, left to right, that the window overlaps, moving to the next
        /// monitor when more of the window lies there. Example: monitors 0 to 1920 and 1920 to 3840
        /// with a window from 1800 to 2600 give left 120 and right 680, so the index is 1. Only the
        /// right-hand neighbour is compared, and 0 is returned when nothing overlaps.
        /// </summary>
        int GetWindowRectIndex(NativeStructures.RECT WindowRect)
        {
            int i = 0;
            int left = 0;
            int right = 0;
            for (i = 0; i < monitorPRect.Count; i++)
            {
                if (doOverlap(monitorPRect[i], WindowRect))
                {
                    left = monitorPRect[i].right - WindowRect.left;
                    // The last monitor has no right-hand neighbour, so it is kept.
                    if (i + 1 >= monitorPRect.Count)
                        break;
                    right = WindowRect.right - monitorPRect[i + 1].left;
                    if (left < right)
                    {
                        i ++;
                    }
                    break;
                }
            }
            if (i != monitorPRect.Count)
                return i;
            return 0;
        }
        /// <summary>
        /// Parses left, top, right and bottom from newline-separated text; int.Parse throws on
        /// missing or non-numeric parts, and null skips parsing. Display devices are then
        /// enumerated by index until EnumDisplayDevices returns 0, each is screenshotted and
        /// stored, and the thumbnails are renamed and listed from left to right.
        /// </summary>
        public int SetCurrSharingMonitorRect(string monitorRect)
        {
            if (monitorRect != null)
            {
                string[] strCordinate = monitorRect.Split('\n');
                currMonitorRect.left = int.Parse(strCordinate[0]);
                currMonitorRect.top = int.Parse(strCordinate[1]);
                currMonitorRect.right = int.Parse(strCordinate[2]);
                currMonitorRect.bottom = int.Parse(strCordinate[3]);
            }
            int devc = 0;
            while (true)
            {
                // The bounds are reset for each device, so each bitmap covers exactly that one
                // display, from its position to its position plus its size.
                int minX = Int32.MaxValue;
                int minY = Int32.MaxValue;
                int maxX = Int32.MinValue;
                int maxY = Int32.MinValue;

                var d = new NativeStructures.DisplayDevice(); d.cb = Marshal.SizeOf(d);

                if (NativeMethods.EnumDisplayDevices(null, devc, ref d, 0) == 0) break;

                NativeStructures.DEVMODE mode = new NativeStructures.DEVMODE();
                // Devices without current settings are skipped but still advance devc.
                if (NativeMethods.EnumDisplaySettings(d.DeviceName, NativeStructures.ENUM_CURRENT_SETTINGS, ref mode))
                {
                    minX = Math.Min(minX, mode.dmPositionX);
                    minY = Math.Min(minY, mode.dmPositionY);
                    maxX = Math.Max(maxX, mode.dmPositionX + mode.dmPelsWidth);
                    maxY = Math.Max(maxY, mode.dmPositionY + mode.dmPelsHeight);

                    using (Bitmap bitmap = new Bitmap(maxX - minX, maxY - minY))
                    {

                        using (Graphics gfxScreenshot = Graphics.FromImage(bitmap))
                        {
                            gfxScreenshot.CopyFromScreen(minX, minY, 0, 0, bitmap.Size);
                        }
                        // The key is the device name from its last D onward; it lasts only until
                        // the rename loop below.
                        string index = d.DeviceName.Substring(d.DeviceName.LastIndexOf("D"));

                        screenRect[index] = new NativeStructures.RECT(mode.dmPositionX, mode.dmPositionY, (mode.dmPositionX + mode.dmPelsWidth), (mode.dmPositionY + mode.dmPelsHeight));

                        using Bitmap newBitmap = new Bitmap(bitmap, new System.Drawing.Size((bitmap.Width / 3), (bitmap.Height / 3)));
                        // The thumbnail is a third of the display size, so 1920 by 1080 becomes
                        // 640 by 360. It is encoded into a frozen JPEG image, so it outlives both
                        // bitmaps.
                        MyImageClass objCaptured = new MyImageClass(index, "", BitmapToImageSource(newBitmap), IntPtr.Zero);
                        sortedImageClass[mode.dmPositionX] = objCaptured;
                        // The display at X 0 is taken as primary; its rectangle feeds the
                        // Magnifier and the ratio checks.
                        if (mode.dmPositionX == 0)
                        {
                            primaryScreenRect = screenRect[index];
                        }
                    }
                }
                devc++;
            }
            // Renames in X order, so the leftmost display becomes Screen1, and re-keys screenRect
            // to the new title so Send can find the rectangle from the list item. An item is
            // selected only when the caller's rectangle matches exactly and no earlier window was
            // chosen.
            int i = 0;
            foreach (var entry in sortedImageClass)
            {
                NativeStructures.RECT rect = screenRect[entry.Value.Title];
                screenRect.Remove(entry.Value.Title);
                entry.Value.Title = "Screen" + (++i).ToString();
                LBox.Items.Add(entry.Value);
                screenRect.Add(entry.Value.Title, rect);
                if (currMonitorRect.Equals(screenRect[entry.Value.Title]) && preWindow == IntPtr.Zero)
                {
                    LBox.SelectedItem = entry.Value;
                }
            }
            LBox.Focus();
            // Returns the number listed; the constructor compares it with 1.
            return i;
        }
        /// <summary>
        /// Enumerates top-level windows and keeps those that are titled, uncloaked, visible, not
        /// minimized and have a non-empty client area. It records their clamped rectangles, groups
        /// them by root window and product name, then binds the names to the combo box. No images
        /// are captured here; ComboBox_SelectionChanged and the threads do that.
        /// </summary>
        void AddItemsToListBox()
        {
            IntPtr shellWindow = NativeMethods.GetShellWindow();
            applicationItems.Clear();
            getScreenInfo();
            // Needs the window to exist; this handle is used below to exclude the dialog's own
            // windows.
            ourWndHnd = new WindowInteropHelper(this).Handle;
            // Added first, so All Applications heads the combo list and is the item the
            // LostKeyboardFocus fallback to index 0 selects.
            productNames.Add("All Applications");
            NativeMethods.EnumWindowsProc ewp = delegate (IntPtr hWnd, IntPtr param)
             {
                 if (hWnd == shellWindow)
                 {
                     return true;
                 }
                 if (NativeMethods.GetWindowTextLength(hWnd) == 0)
                 {
                     return true;
                 }
                 NativeStructures.RECT rcClient = new NativeStructures.RECT();
                 NativeMethods.GetClientRect(hWnd, ref rcClient);
                 bool isCloak = false;
                 NativeMethods.DwmGetWindowAttribute(hWnd, NativeStructures.DWMWINDOWATTRIBUTE.Cloaked, out isCloak, System.Runtime.InteropServices.Marshal.SizeOf(typeof(bool)));
                 if (isCloak)
                 {
                     return true;
                 }
                 if (!NativeMethods.IsWindowVisible(hWnd))
                 {
                     return true;
                 }
                 string title = NativeMethods.GetWindowText(hWnd);
                 // Minimized windows are skipped entirely, so they never enter applicationItems
                 // from here.
                 if (!NativeMethods.IsIconic(hWnd))
                 {
                     // The DWM frame is clipped to the monitor holding most of it; a frame from
                     // -10 to 1930 on a monitor from 0 to 1920 becomes 0 to 1920.
                     NativeStructures.RECT rcWind = GetWindowRectangle(hWnd);
                     int windowsIndex = GetWindowRectIndex(rcWind);
                     if (rcWind.left < monitorPRect[windowsIndex].left)
                         rcWind.left = monitorPRect[windowsIndex].left;
                     if (rcWind.top < monitorPRect[windowsIndex].top)
                         rcWind.top = monitorPRect[windowsIndex].top;
                     if (rcWind.right > monitorPRect[windowsIndex].right)
                         rcWind.right = monitorPRect[windowsIndex].right;
                     if(rcWind.bottom > monitorPRect[windowsIndex].bottom)
                         rcWind.bottom = monitorPRect[windowsIndex].bottom;

                     // A window whose client area has zero size is dropped after clamping, before
                     // anything is recorded.
                     if (rcClient.bottom - rcClient.top == 0 && rcClient.right - rcClient.left == 0)
                     {
                         return true;
                     }
                     if (title != "TransparentWindow_" + SessionKey)
                     {
                         WndRect[hWnd] = rcWind;
                     }
                     uint processId;
                     NativeMethods.GetWindowThreadProcessId(hWnd, out processId);
                     System.Diagnostics.Process p = GetProcByID((int)processId);
                     // GetParent is followed until it returns zero; the last non-zero handle is
                     // the root, and that handle keys the entry.
                     IntPtr hRoot = hWnd;
                     IntPtr hRootOwner = hRoot;
                     while (hRoot != IntPtr.Zero)
                     {
                         hRootOwner = hRoot;
                         hRoot = NativeMethods.GetParent(hRoot);
                     }
                     // Windows rooted at this dialog or at the caller's UI handle, and the
                     // session's transparent window, are left out.
                     if (hRootOwner != ourWndHnd && hRootOwner != ourUIHnd && title != "TransparentWindow_" + SessionKey)
                     {
                         try
                         {
                             // The product name is the main module's file description. If
                             // GetProcByID finds no process, or the module can't be read, the
                             // catch uses the window title as both title and product name.
                             string ProductName = p.MainModule.FileVersionInfo.FileDescription;
                             if (!productNames.Contains(ProductName))
                             {
                                 productNames.Add(ProductName);
                             }
                             applicationItems[hRootOwner] = new MyImageClass(title, ProductName, null, hRootOwner);

                         }
                         catch (Exception ex)
                         {
                             log.Error("Exception in Get product Name " + ex.ToString());
                             if (!productNames.Contains(title))
                             {
                                 productNames.Add(title);
                             }

                             applicationItems[hRootOwner] = new MyImageClass(title, title, null, hRootOwner);
                         }
                     }
                 }
                 return true;
             };
            NativeMethods.EnumWindows(ewp, IntPtr.Zero);
            log.Info("Application Image Caputure Completed");
            FilterViewModel filterViewModel = new FilterViewModel();

            filterViewModel.AddApplicationName(productNames);

            this.DataContext = filterViewModel;
            ObservableCollection<string> lstApp = new ObservableCollection<string>();
            foreach (string app in productNames)
            {
                lstApp.Add(app);
            }
            cmbCustomer.ItemsSource = lstApp;
            // Measures the ratio now that monitorPRect and this window's handle are set.
            preUIWindowDpi = getScreenDpi();
        }
        /// <summary>
        /// Linear search of all running processes; returns null when no process has the id.
        /// </summary>
        public System.Diagnostics.Process GetProcByID(int id)
        {
            return System.Diagnostics.Process.GetProcesses().FirstOrDefault(pr => pr.Id == id);

        }
        /// <summary>
        /// Reads the extended frame bounds that DWM reports, which can differ from GetWindowRect.
        /// </summary>
        private NativeStructures.RECT GetWindowRectangle(IntPtr hWnd)
        {
            NativeStructures.RECT rect;

            int size = Marshal.SizeOf(typeof(NativeStructures.RECT));

            NativeMethods.DwmGetWindowAttribute(hWnd, (int)NativeStructures.DWMWINDOWATTRIBUTE.ExtendedFrameBounds, out rect, size);

            return rect;
        }
        /// <summary>
        /// Uses strict comparisons, so rectangles that only share an edge, such as a monitor ending
        /// at 1920 and a window starting at 1920, do not overlap.
        /// </summary>
        bool doOverlap(NativeStructures.RECT MainWnd, NativeStructures.RECT FilterWnd)
        {
            return (MainWnd.left < FilterWnd.right && MainWnd.right > FilterWnd.left && MainWnd.top < FilterWnd.bottom && MainWnd.bottom > FilterWnd.top);

        }
        /// <summary>
        /// Captures each application entry that has no image yet, one at a time under _locker with
        /// a 50 ms pause after each, then freezes the image and adds the entry to RBox on the UI
        /// thread. A set _stopEvent skips the addition and ends the loop; any exception ends the
        /// pass and is logged.
        /// </summary>
        void TestThread()
        {
            MyImageClass objCapturedImage;
            try
            {
                foreach (var entry in applicationItems)
                {
                    objCapturedImage = applicationItems[entry.Key];
                    if (objCapturedImage.Image == null)
                    {
                        lock (_locker)
                        {
                            // Minimized windows get their icon, and a failed magnifier capture
                            // also falls back to the icon.
                            if (NativeMethods.IsIconic(entry.Key))
                            {
                                objCapturedImage.Image = ToImageSource(GetAppIcon(entry.Key));
                            }
                            else
                            {
                                objCapturedImage.Image = mag.SetupMagnifier(entry.Key, WndRect);
                                if (objCapturedImage.Image == null)
                                {
                                    objCapturedImage.Image = ToImageSource(GetAppIcon(entry.Key));
                                }
                            }
                        }
                        Thread.Sleep(50);
                    }


                    if (objCapturedImage.Image != null)
                    {
                        objCapturedImage.Image.Freeze();
                        Dispatcher.Invoke(
                            new Action(
                                () =>
                                {
                                    lock (_lockerUI)
                                    {
                                        if (_stopEvent.WaitOne(0))
                                        {
                                            return;
                                        }
                                        RBox.Items.Add(objCapturedImage);
                                        if (objCapturedImage.WndHandle == preWindow)
                                            RBox.SelectedItem = objCapturedImage;
                                    }
                                }
                                ));
                    }
                    if (_stopEvent.WaitOne(0))
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Exception in Rendering Image " + ex.ToString());
            }
        }
        /// <summary>
        /// Encodes the bitmap as JPEG at quality 60 in memory and decodes it with OnLoad, so the
        /// image is fully read before the stream is disposed; Freeze then lets other threads use
        /// it.
        /// </summary>
        private BitmapImage BitmapToImageSource(Bitmap bitmap)
        {
            BitmapImage bmpSource = new BitmapImage();
            using (MemoryStream memory = new MemoryStream())
            {
                System.Drawing.Imaging.Encoder myEncoder = System.Drawing.Imaging.Encoder.Quality;
                EncoderParameters myEncoderParameters = new EncoderParameters(1);
                EncoderParameter myEncoderParameter = new EncoderParameter(myEncoder, 60L);
                myEncoderParameters.Param[0] = myEncoderParameter;

                ImageCodecInfo myImageCodecInfo = GetEncoder(ImageFormat.Jpeg);
                bitmap.Save(memory, myImageCodecInfo, myEncoderParameters);
                memory.Position = 0;
                bmpSource.BeginInit();
                bmpSource.StreamSource = memory;
                bmpSource.CacheOption = BitmapCacheOption.OnLoad;
                bmpSource.EndInit();
                bmpSource.Freeze();
            }
            return bmpSource;
        }
        /// <summary>
        /// Returns the codec from the decoder list whose FormatID matches the format's GUID, or
        /// null when none matches.
        /// </summary>
        ImageCodecInfo GetEncoder(ImageFormat format)
        {

            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageDecoders();

            foreach (ImageCodecInfo codec in codecs)
            {
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }
            return null;
        }

        /// <summary>
        /// Tries the window's own icons, then its class icons, then LoadIcon with a null instance;
        /// null is returned only when every step gives zero.
        /// </summary>
        public Icon GetAppIcon(IntPtr hwnd)
        {

            IntPtr iconHandle = NativeMethods.SendMessage(hwnd, WM_GETICON, ICON_SMALL2, 0);

            if (iconHandle == IntPtr.Zero)
                iconHandle = NativeMethods.SendMessage(hwnd, WM_GETICON, ICON_SMALL, 0);
            if (iconHandle == IntPtr.Zero)
                iconHandle = NativeMethods.SendMessage(hwnd, WM_GETICON, ICON_BIG, 0);
            if (iconHandle == IntPtr.Zero)
                iconHandle = GetClassLongPtr(hwnd, GCL_HICON);
            if (iconHandle == IntPtr.Zero)
                iconHandle = GetClassLongPtr(hwnd, GCL_HICONSM);
            if (iconHandle == IntPtr.Zero)
                iconHandle = NativeMethods.LoadIcon(IntPtr.Zero, (IntPtr)32512);

            if (iconHandle == IntPtr.Zero)
                return null;

            return System.Drawing.Icon.FromHandle(iconHandle);
        }

        /// <summary>
        /// Copies the icon's bitmap into a WPF BitmapSource through an HBITMAP and then deletes
        /// that HBITMAP; a failed DeleteObject throws Win32Exception. A null icon throws when
        /// ToBitmap is called.
        /// </summary>
        public static ImageSource ToImageSource(Icon icon)
        {
            using Bitmap bitmap = icon.ToBitmap();
            IntPtr ptr = bitmap.GetHbitmap();

            ImageSource imageSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                ptr,
                IntPtr.Zero,
                Int32Rect.Empty,
                System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());

            if (!NativeMethods.DeleteObject(ptr))
            {
                throw new Win32Exception();
            }

            return imageSource;
        }
        /// <summary>
        /// Uses the 64-bit entry point when pointers are 8 bytes; otherwise the 32-bit result is
        /// widened into an IntPtr.
        /// </summary>
        public static IntPtr GetClassLongPtr(IntPtr hWnd, int nIndex)
        {
            if (IntPtr.Size > 4)
                return NativeMethods.GetClassLongPtr64(hWnd, nIndex);
            else
                return new IntPtr(NativeMethods.GetClassLongPtr32(hWnd, nIndex));
        }
        /// <summary>
        /// Builds the command for the selected tab, stores it in windowsDetails and sets
        /// DialogResult to true. i is 0 at each test, so each test only asks whether anything is
        /// selected. Example for a monitor: SHARE_MONITOR, 0, 0, 1920 and 1080, each followed by a
        /// newline; for an application: SHARE_APPLICATION and the handle in decimal.
        /// </summary>
        private void SendButtonClick(object sender, RoutedEventArgs e)
        {
            int i = 0;
            string windowdetails = "";
            var item = Tabs.SelectedItem as TabItem;
            if (item == tabItem1)
            {
                if (i < LBox.SelectedItems.Count)
                {
                    object elmt = LBox.SelectedItem;
                    // A monitor whose title is not in screenRect leaves the command empty, yet
                    // DialogResult is still set to true.
                    if (screenRect.ContainsKey((elmt as MyImageClass).Title))
                    {
                        NativeStructures.RECT tempRect = screenRect[(elmt as MyImageClass).Title];
                        windowdetails += "SHARE_MONITOR\n" + tempRect.left.ToString() + "\n" + tempRect.top.ToString() + "\n" + tempRect.right.ToString() + "\n" + tempRect.bottom.ToString() + "\n";
                        preWindow = IntPtr.Zero;
                        // One-based, so the second monitor in the list gives 2.
                        currSharingMonitorIndex = (LBox.SelectedIndex + 1).ToString();
                    }

                }
                else
                {
                    // With nothing selected, a message is shown and the dialog stays open.
                    Nofity.Content = lBoxName.Content + " Field Not Selected!";
                    return;
                }
            }
            else if (item == tabItem2)
            {
                if (i < RBox.SelectedItems.Count)
                {
                    hWndToShare = (RBox.SelectedItems[i++] as MyImageClass).WndHandle;
                    windowdetails += "SHARE_APPLICATION\n" + hWndToShare.ToString() + "\n";
                }
                else
                {
                    Nofity.Content = rBoxName.Content + " Field Not Selected!";
                    return;
                }
            }

            windowsDetails = windowdetails;
            DialogResult = true;
            EndDialog();
        }
        private void CancelButtonClick(object sender, RoutedEventArgs e)
        {
            EndDialog();
            Close();
        }

       public string GetWindowDetails()
        {
            return windowsDetails;
        }
        /// <summary>
        /// Ratios computed in the constructor; each is 1 unless the Forms primary bounds were
        /// smaller than the display rectangle.
        /// </summary>
        public float GetCurSharingWindowMagnifierHeight()
        {
            return curSharingWindowMagnifierHeight;
        }
        public float GetCurSharingWindowMagnifierWidth()
        {
            return curSharingWindowMagnifierWidth;
        }

        public IntPtr SharingWindowHandle()
        {
            return hWndToShare;
        }
        public bool IsValidTransparentWindow()
        {
            return bIsValidTransparentWindow;
        }


        /// <summary>
        /// A specific product stops any threaded run, waits 50 ms, then captures and lists the
        /// matching entries directly on the UI thread, reusing cached images. All Applications
        /// clears the list and queue and starts a new producer and consumer pair with a new stop
        /// event. Any other state, such as no selection with text other than All Applications,
        /// changes nothing.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbCustomer.SelectedItem != null && (cmbCustomer.SelectedItem.ToString() != "All Applications"))
            {
                string value = cmbCustomer.SelectedItem.ToString();
                if (consumerThread != null || producerThread != null)
                {
                    StopThread();
                    // StopThread only signals; the sleep gives the old threads time to see the
                    // event before RBox is cleared.
                    Thread.Sleep(50);
                }
                RBox.Items.Clear();
                foreach (var entry in applicationItems)
                {
                    MyImageClass objCapturedImage = applicationItems[entry.Key];
                    if (objCapturedImage.ProductName == value)
                    {
                        if (objCapturedImage.Image == null)
                        {
                            if (NativeMethods.IsIconic(entry.Key))
                            {
                                objCapturedImage.Image = ToImageSource(GetAppIcon(entry.Key));
                            }
                            else
                            {
                                objCapturedImage.Image = mag.SetupMagnifier(entry.Key, WndRect);
                                if (objCapturedImage.Image == null)
                                {
                                    objCapturedImage.Image = ToImageSource(GetAppIcon(entry.Key));
                                }
                            }

                        }

                        objCapturedImage.Image.Freeze();
                        // This already runs on the UI thread, so Invoke runs the action directly;
                        // the lock matches the threads' additions.
                        Dispatcher.Invoke(
                            new Action(
                                () =>
                                {
                                    lock (_lockerUI)
                                    {
                                        RBox.Items.Add(objCapturedImage);
                                        if (objCapturedImage.WndHandle == preWindow)
                                            RBox.SelectedItem = objCapturedImage;
                                    }
                                }
                                ));
                    }
                }

            }
            else if (cmbCustomer.Text == "All Applications")
            {
                if (consumerThread != null || producerThread != null)
                {
                    StopThread();
                    Thread.Sleep(50);
                }
                RBox.Items.Clear();
                imageQueue.Clear();
                // A new event for every run; the old threads keep their reference to the previous
                // event, which StopThread has set.
                _stopEvent = new ManualResetEvent(false);
                consumerThread = new Thread(new ThreadStart(consumer));
                producerThread = new Thread(new ThreadStart(producer));
                consumerThread.Start();
                producerThread.Start();
            }
        }

        /// <summary>
        /// Pairs each queued image with the entry at the same position in applicationItems. This
        /// relies on producer walking the same dictionary in the same order and queueing one image
        /// per entry. It polls every 10 ms until an image arrives or the run stops, then adds the
        /// entry to RBox through the dispatcher unless the stop event is set by then.
        /// </summary>
        private void consumer()
        {
            MyImageClass objCapturedImage;
            // The run's own stop event, so a later run's fresh event cannot restart this one.
            ManualResetEvent stopEvent = _stopEvent;
            foreach (var entry in applicationItems)
            {
                while (!(imageQueue.Any()) && !stopEvent.WaitOne(0))
                {
                    Thread.Sleep(10);
                }
                if (stopEvent.WaitOne(0))
                {
                    return;
                }
                objCapturedImage = applicationItems[entry.Key];
                lock (_buffer)
                {
                    objCapturedImage.Image = imageQueue.Dequeue();
                }
                if (objCapturedImage.Image != null)
                {
                    Dispatcher.Invoke(
                        new Action(
                            () =>
                            {
                                lock (_lockerUI)
                                {
                                    if (stopEvent.WaitOne(0))
                                    {
                                        return;
                                    }
                                    RBox.Items.Add(objCapturedImage);
                                    if (objCapturedImage.WndHandle == preWindow)
                                        RBox.SelectedItem = objCapturedImage;

                                }
                            }
                            ));
                }
                if (stopEvent.WaitOne(0))
                {
                    return;
                }
            }

        }
        /// <summary>
        /// Walks applicationItems in the same order as consumer, capturing missing images and
        /// queueing one image per entry. Minimized windows, and 32-bit processes on OS version 6.2,
        /// get the window icon; all others use the magnifier and fall back to the icon.
        /// </summary>
        private void producer()
        {
            MyImageClass objCapturedImage;
            ManualResetEvent stopEvent = _stopEvent;
            var v = Environment.OSVersion.Version;
            log.Info("vs.Major : " + v.Major.ToString() +" vs.Minor : " + v.Minor.ToString() + " Size : " + IntPtr.Size.ToString());
            foreach (var entry in applicationItems)
            {
                if (stopEvent.WaitOne(0))
                {
                    return;
                }
                objCapturedImage = applicationItems[entry.Key];
                if (objCapturedImage.Image == null)
                {
                    if (NativeMethods.IsIconic(entry.Key) || ((v.Major == 6 && v.Minor == 2) && (IntPtr.Size == 4)))
                    {
                        objCapturedImage.Image = ToImageSource(GetAppIcon(entry.Key));
                    }
                    else
                    {
                        objCapturedImage.Image = mag.SetupMagnifier(entry.Key, WndRect);
                        if (objCapturedImage.Image == null)
                        {
                            objCapturedImage.Image = ToImageSource(GetAppIcon(entry.Key));
                        }
                    }
                }
                if (stopEvent.WaitOne(0))
                {
                    return;
                }
                // Cached images are queued too, so consumer gets one image per entry. Freezing
                // lets the image cross from this thread to the dispatcher. The _buffer lock guards
                // the queue shared with consumer.
                lock (_buffer)
                {
                    objCapturedImage.Image.Freeze();
                    imageQueue.Enqueue(objCapturedImage.Image);
                }
            }
        }
        /// <summary>
        /// Signals the current run without waiting. Each thread notices at its next check of its
        /// own event. Callers check the thread fields first, because _stopEvent stays null until
        /// the first run.
        /// </summary>
        void StopThread()
        {
            _stopEvent.Set();
        }
        /// <summary>
        /// Monitor tab: hides the product filter and enables Send only while a monitor is selected.
        /// Application tab: shows the filter and, with an item selected, records its handle and
        /// asks the Magnifier whether it can be shared; failing the size check disables Send, and
        /// only a passing rectangle check enables it.
        /// </summary>
        private void ChangeTabControl(object sender, SelectionChangedEventArgs e)
        {
            if (tabItem1.IsSelected)
            {
                cmbCustomer.Visibility = Visibility.Hidden;
                if (LBox.SelectedItems.Count == 0)
                {
                    SendBtn.Style = (Style)(this.FindResource("DiableSend"));
                    SendBtn.IsEnabled = false;
                }
                else
                {
                    SendBtn.Style = (Style)(this.FindResource("RoundSend"));
                    SendBtn.IsEnabled = true;
                }

            }
            if (tabItem2.IsSelected)
            {
                cmbCustomer.Visibility = Visibility.Visible;
                if (RBox.SelectedItems.Count == 0)
                {
                    SendBtn.Style = (Style)(this.FindResource("DiableSend"));
                    SendBtn.IsEnabled = false;
                }
                else
                {
                    hWndToShare = (RBox.SelectedItems[0] as MyImageClass).WndHandle;
                    if (!mag.IsValidSharingApplication(hWndToShare))
                    {
                        Nofity.Content = "Note* : Application Window size should be less then primary monitor size.";
                        SendBtn.Style = (Style)(this.FindResource("DiableSend"));
                        SendBtn.IsEnabled = false;
                    }
                    else
                    {
                        // If IsValidSharingApplication passes but this check fails, or no rect was
                        // recorded for the root window, the button keeps whatever state it had
                        // before.
                        NativeStructures.RECT rect;
                        if (WndRect.TryGetValue(hWndToShare, out rect) && mag.IsCheckValidWindow(rect))
                        {
                            Nofity.Content = "Note* : The application should stay in foreground to be able to be shared.";
                            SendBtn.Style = (Style)(this.FindResource("RoundSend"));
                            SendBtn.IsEnabled = true;
                            e.Handled = true;
                        }
                    }
                }
            }
        }

        private void ComboBoxDropDownOpend(object sender, System.EventArgs e)
        {
            // Clearing the text gives the TextChanged filter an empty string, which every product
            // contains.
            cmbCustomer.Text = "";
        }
        private void ComboBoxDropDownCloased(object sender, System.EventArgs e)
        {
            // Moves focus to the application list once the drop-down closes.
            RBox.Focus();
        }
        private void RListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Keeps the selected application in view, including one preselected as the threads add
            // it.
            RBox.ScrollIntoView(RBox.SelectedItem);
        }

        /// <summary>
        /// Data context exposing the product names. AsEnumerable returns the same list object, so
        /// names added to productNames later show through DataSource, though no change notification
        /// is raised.
        /// </summary>
        public class FilterViewModel
        {
            public IEnumerable<string> DataSource { get; set; }
            public FilterViewModel()
            {
            }
            public void AddApplicationName(List<string> appNames)
            {
                DataSource = appNames.AsEnumerable();
            }
        }
    }
}
