using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ZenleTix;

namespace agent_ui
{
    /// <summary>
    /// Takes thumbnails of application windows through a Windows Magnification API control placed
    /// in a host window, with this program's own windows filtered out.
    /// </summary>
    public class Magnifier
    {
        private const string WC_MAGNIFIER = "Magnifier"; //No I18N
        private const int WS_CHILD = 0x40000000;
        private const int WS_VISIBLE = 0x10000000;
        private const uint SWP_NOZORDER = 0x4;
        private const uint SWP_NOACTIVATE = 0x10;
        private const int OFF_SCREEN = -32000;

        private Window host;
        private NativeStructures.RECT primaryScreen;
        private IntPtr hostHandle = IntPtr.Zero;
        private IntPtr magnifierHandle = IntPtr.Zero;
        // Kept in a field, so the delegate lives as long as the control that calls it.
        private NativeMethods.MagImageScalingCallback scalingCallback;

        private readonly object captureLock = new object();
        private byte[] capturedPixels;
        private int capturedWidth;
        private int capturedHeight;
        private int capturedStride;

        public Magnifier(Window host, NativeStructures.RECT primaryScreen)
        {
            this.host = host;
            this.primaryScreen = primaryScreen;
        }

        /// <summary>
        /// Initializes the Magnification API and makes the magnifier control in the host; false,
        /// with the reason logged, when it cannot.
        /// </summary>
        public bool MagInitialize(Logger log)
        {
            try
            {
                if (!NativeMethods.MagInitialize())
                {
                    log.Error("MagInitialize failed"); //No I18N
                    return false;
                }
                hostHandle = new WindowInteropHelper(host).Handle;
                magnifierHandle = NativeMethods.CreateWindowEx(0, WC_MAGNIFIER, "MagnifierWindow", WS_CHILD | WS_VISIBLE, 0, 0, //No I18N
                    primaryScreen.right - primaryScreen.left, primaryScreen.bottom - primaryScreen.top, hostHandle, IntPtr.Zero, NativeMethods.GetModuleHandle(null), IntPtr.Zero);
                if (magnifierHandle == IntPtr.Zero)
                {
                    log.Error("Creating the magnifier control failed with error " + Marshal.GetLastWin32Error()); //No I18N
                    return false;
                }
                scalingCallback = OnImageScaled;
                if (!NativeMethods.MagSetImageScalingCallback(magnifierHandle, scalingCallback))
                {
                    log.Error("MagSetImageScalingCallback failed"); //No I18N
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                log.Error("Exception in MagInitialize: ", ex); //No I18N
                return false;
            }
        }

        /// <summary>
        /// A thumbnail of what hWnd shows within rects[hWnd], or null when it cannot be taken. It
        /// may be called from any thread; the image is not frozen yet.
        /// </summary>
        public ImageSource SetupMagnifier(IntPtr hWnd, Dictionary<IntPtr, NativeStructures.RECT> rects)
        {
            NativeStructures.RECT rect;
            if (magnifierHandle == IntPtr.Zero || !rects.TryGetValue(hWnd, out rect) || !IsCheckValidWindow(rect))
                return null;

            int width = rect.right - rect.left;
            int height = rect.bottom - rect.top;
            lock (captureLock)
            {
                capturedPixels = null;
                NativeMethods.SetWindowPos(hostHandle, IntPtr.Zero, OFF_SCREEN, OFF_SCREEN, width, height, SWP_NOZORDER | SWP_NOACTIVATE);
                NativeMethods.SetWindowPos(magnifierHandle, IntPtr.Zero, 0, 0, width, height, SWP_NOZORDER | SWP_NOACTIVATE);
                IntPtr[] ourWindows = OurWindows();
                NativeMethods.MagSetWindowFilterList(magnifierHandle, NativeMethods.MW_FILTERMODE_EXCLUDE, ourWindows.Length, ourWindows);
                if (!NativeMethods.MagSetWindowSource(magnifierHandle, rect))
                    return null;
                // Painting the control renders the source, and the scaling callback gets its
                // pixels.
                NativeMethods.InvalidateRect(magnifierHandle, IntPtr.Zero, true);
                NativeMethods.UpdateWindow(magnifierHandle);
                if (capturedPixels == null)
                    return null;
                return BitmapSource.Create(capturedWidth, capturedHeight, 96, 96, PixelFormats.Bgr32, null, capturedPixels, capturedStride);
            }
        }

        /// <summary>
        /// False when the window is larger than the primary screen. The window is measured by its
        /// DWM extended frame bounds, without the invisible resize border, so a maximized window
        /// fits.
        /// </summary>
        public bool IsValidSharingApplication(IntPtr hWnd)
        {
            NativeStructures.RECT rect;
            NativeMethods.DwmGetWindowAttribute(hWnd, (int)NativeStructures.DWMWINDOWATTRIBUTE.ExtendedFrameBounds, out rect, Marshal.SizeOf(typeof(NativeStructures.RECT)));
            return rect.right - rect.left <= primaryScreen.right - primaryScreen.left
                && rect.bottom - rect.top <= primaryScreen.bottom - primaryScreen.top;
        }

        /// <summary>
        /// True when the rect has a width and a height and overlaps the primary screen.
        /// </summary>
        public bool IsCheckValidWindow(NativeStructures.RECT rect)
        {
            return rect.right > rect.left && rect.bottom > rect.top
                && rect.left < primaryScreen.right && rect.right > primaryScreen.left
                && rect.top < primaryScreen.bottom && rect.bottom > primaryScreen.top;
        }

        private static IntPtr[] OurWindows()
        {
            List<IntPtr> windows = new List<IntPtr>();
            uint ourProcess = (uint)Environment.ProcessId;
            NativeMethods.EnumWindows((hWnd, param) =>
            {
                uint processId;
                NativeMethods.GetWindowThreadProcessId(hWnd, out processId);
                if (processId == ourProcess)
                    windows.Add(hWnd);
                return true;
            }, IntPtr.Zero);
            return windows.ToArray();
        }

        private bool OnImageScaled(IntPtr hwnd, IntPtr srcdata, NativeMethods.MAGIMAGEHEADER srcheader, IntPtr destdata, NativeMethods.MAGIMAGEHEADER destheader, NativeStructures.RECT unclipped, NativeStructures.RECT clipped, IntPtr dirty)
        {
            int size = (int)(srcheader.stride * srcheader.height);
            byte[] pixels = new byte[size];
            Marshal.Copy(srcdata + (int)srcheader.offset, pixels, 0, size);
            capturedWidth = (int)srcheader.width;
            capturedHeight = (int)srcheader.height;
            capturedStride = (int)srcheader.stride;
            capturedPixels = pixels;
            return true;
        }
    }
}
