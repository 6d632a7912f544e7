using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace ZenleTix
{
    /// <summary>
    /// The annotation overlay kept over a shared application: a transparent, topmost, click-through
    /// window titled "TransparentWindow_" + session key, which follows the shared window's frame.
    /// </summary>
    public class AnnotatorWindow
    {
        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_TRANSPARENT = 0x20;
        private const int WS_EX_TOOLWINDOW = 0x80;
        private const int WS_EX_NOACTIVATE = 0x08000000;
        private const int FOLLOW_INTERVAL_MS = 100;

        private Logger log;
        private IntPtr uiWindow;
        private IntPtr sharedWindow = IntPtr.Zero;
        private float widthRatio = 1f;
        private float heightRatio = 1f;
        private Window overlay;
        private Canvas drawing;
        private NativeStructures.RECT lastRect;
        private DispatcherTimer followTimer;

        /// <summary>
        /// uiWindow, the dashboard, owns the overlay, so the overlay goes when the dashboard does.
        /// </summary>
        public AnnotatorWindow(Logger logobj, IntPtr uiWindow)
        {
            log = logobj;
            this.uiWindow = uiWindow;
        }

        /// <summary>
        /// The ratios scale the shared window's screen pixels to this program's units, as
        /// AppSharingUI measured them.
        /// </summary>
        public void CreateAnotatorWindow(IntPtr sharedWindow, string sessionKey, float widthRatio, float heightRatio)
        {
            this.widthRatio = widthRatio;
            this.heightRatio = heightRatio;
            drawing = new Canvas();
            overlay = new Window
            {
                Title = "TransparentWindow_" + sessionKey, //No I18N
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                Background = Brushes.Transparent,
                ResizeMode = ResizeMode.NoResize,
                Topmost = true,
                ShowInTaskbar = false,
                ShowActivated = false,
                Content = drawing
            };
            overlay.SourceInitialized += Overlay_SourceInitialized;
            new WindowInteropHelper(overlay).Owner = uiWindow;

            followTimer = new DispatcherTimer();
            followTimer.Interval = TimeSpan.FromMilliseconds(FOLLOW_INTERVAL_MS);
            followTimer.Tick += (sender, e) => FollowSharedWindow();

            log.Info("Creating the annotation overlay for window " + sharedWindow);
            ReCreateTransparentWindow(sharedWindow, true);
            SubscribeToWindowEvents();
        }

        /// <summary>
        /// Lays the overlay over window, and shows it again when bShow is set.
        /// </summary>
        public void ReCreateTransparentWindow(IntPtr window, bool bShow)
        {
            sharedWindow = window;
            lastRect = new NativeStructures.RECT();
            if (bShow)
            {
                FollowSharedWindow();
            }
        }

        public void SubscribeToWindowEvents()
        {
            followTimer.Start();
        }

        public void StopWindowEvents()
        {
            followTimer.Stop();
        }

        public void EraseOverlay()
        {
            drawing.Children.Clear();
            overlay.Hide();
        }

        /// <summary>
        /// Mouse input passes through the overlay to the windows below it, and it never takes the
        /// focus.
        /// </summary>
        private void Overlay_SourceInitialized(object sender, EventArgs e)
        {
            IntPtr handle = new WindowInteropHelper(overlay).Handle;
            int exStyle = NativeMethods.GetWindowLong(handle, GWL_EXSTYLE);
            NativeMethods.SetWindowLong(handle, GWL_EXSTYLE, exStyle | WS_EX_TRANSPARENT | WS_EX_TOOLWINDOW | WS_EX_NOACTIVATE);
        }

        /// <summary>
        /// Hidden while the shared window is minimized or gone; otherwise laid over its frame
        /// whenever that has moved or changed size.
        /// </summary>
        private void FollowSharedWindow()
        {
            try
            {
                if (NativeMethods.IsIconic(sharedWindow) || !NativeMethods.IsWindowVisible(sharedWindow))
                {
                    overlay.Hide();
                    return;
                }
                NativeStructures.RECT rect;
                NativeMethods.DwmGetWindowAttribute(sharedWindow, (int)NativeStructures.DWMWINDOWATTRIBUTE.ExtendedFrameBounds, out rect, System.Runtime.InteropServices.Marshal.SizeOf(typeof(NativeStructures.RECT)));
                if (!rect.Equals(lastRect) || !overlay.IsVisible)
                {
                    lastRect = rect;
                    overlay.Left = rect.left * widthRatio;
                    overlay.Top = rect.top * heightRatio;
                    overlay.Width = (rect.right - rect.left) * widthRatio;
                    overlay.Height = (rect.bottom - rect.top) * heightRatio;
                    overlay.Show();
                }
            }
            catch (Exception ex)
            {
                log.Error("Exception in following the shared window: ", ex); //No I18N
            }
        }
    }
}
