/*
 * Declares the Win32 functions this program calls through P/Invoke: window enumeration, focus,
 * placement and styles, window titles, DWM frame bounds, display devices and modes, system DPI,
 * and the Magnification API. Through that API, Magnifier renders a window into a control and
 * copies its pixels out in a scaling callback. The structs these calls take come from
 * NativeStructures, and the class keeps no state of its own.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ZenleTix
{
    public class NativeMethods
    {
        public const uint MONITOR_DEFAULTTONEAREST = 2;

        /// <summary>
        /// EnumWindows calls this once per top-level window and stops early if it returns false;
        /// OurWindows always returns true, so it sees every window.
        /// </summary>
        public delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr param);

        [DllImport("user32.dll")]
        public static extern IntPtr GetShellWindow();

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern IntPtr GetParent(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool EnumWindows(EnumWindowsProc enumProc, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetWindowTextLength(IntPtr hWnd);

        /// <summary>
        /// Private so that outside code uses the string-returning overload below, which sizes the
        /// buffer itself.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "GetWindowText")]
        private static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        /// <summary>
        /// The window's title, empty when it has none.
        /// </summary>
        public static string GetWindowText(IntPtr hWnd)
        {
            // The length leaves out the terminating null, so one is added. A window with no title
            // gives length 0, a capacity of 1, and an empty string.
            StringBuilder title = new StringBuilder(GetWindowTextLength(hWnd) + 1);
            GetWindowText(hWnd, title, title.Capacity);
            return title.ToString();
        }

        [DllImport("user32.dll")]
        public static extern bool GetClientRect(IntPtr hWnd, ref NativeStructures.RECT lpRect);

        [DllImport("user32.dll")]
        public static extern bool GetWindowRect(IntPtr hWnd, ref NativeStructures.RECT lpRect);

        [DllImport("dwmapi.dll")]
        public static extern int DwmGetWindowAttribute(IntPtr hwnd, NativeStructures.DWMWINDOWATTRIBUTE dwAttribute, out bool pvAttribute, int cbAttribute);

        /// <summary>
        /// Returns an HRESULT, 0 on success, and the out RECT holds screen pixels without the
        /// invisible resize border. cbAttribute is the RECT's size, 16 bytes.
        /// </summary>
        [DllImport("dwmapi.dll")]
        public static extern int DwmGetWindowAttribute(IntPtr hwnd, int dwAttribute, out NativeStructures.RECT pvAttribute, int cbAttribute);

        [DllImport("user32.dll")]
        public static extern bool IsWindowVisible(IntPtr hWnd);

        /// <summary>
        /// True for a minimized window: AnnotatorWindow hides its overlay then, and
        /// FocusChangeNofityDlg restores the window before bringing it forward.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern IntPtr MonitorFromWindow(IntPtr hwnd, uint dwFlags);

        /// <summary>
        /// iDevNum counts from 0, and a zero return means no device at that index. The struct's cb
        /// must hold its size before the call.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int EnumDisplayDevices(string lpDevice, int iDevNum, ref NativeStructures.DisplayDevice lpDisplayDevice, int dwFlags);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern bool EnumDisplaySettings(string deviceName, int modeNum, ref NativeStructures.DEVMODE devMode);

        [DllImport("user32.dll")]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr LoadIcon(IntPtr hInstance, IntPtr lpIconName);

        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// This is the 64-bit entry point; the 32-bit user32 exports only GetClassLong, which is
        /// declared below.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetClassLongPtr")]
        public static extern IntPtr GetClassLongPtr64(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", EntryPoint = "GetClassLong")]
        public static extern uint GetClassLongPtr32(IntPtr hWnd, int nIndex);

        /// <summary>
        /// With GWL_EXSTYLE, these read and write the extended style bits. AnnotatorWindow ORs its
        /// flags into the value it reads so that the existing bits stay.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll")]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        /// <summary>
        /// Returns 96 at 100% scaling and 120 at 125%.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern uint GetDpiForSystem();

        #region Magnification API

        /// <summary>
        /// MAGIMAGEHEADER: the size and layout of the pixels that a magnifier control renders.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MAGIMAGEHEADER
        {
            public uint width;
            public uint height;
            public Guid format;
            /// <summary>
            /// Bytes per row, which may be more than the width times four. OnImageScaled copies
            /// stride × height bytes and hands the stride to BitmapSource.Create.
            /// </summary>
            public uint stride;
            public uint offset;
            public UIntPtr cbSize;
        }

        /// <summary>
        /// srcdata holds the unscaled pixels as srcheader describes them, and they are valid only
        /// during the call, so OnImageScaled copies them out.
        /// </summary>
        public delegate bool MagImageScalingCallback(IntPtr hwnd, IntPtr srcdata, MAGIMAGEHEADER srcheader, IntPtr destdata, MAGIMAGEHEADER destheader, NativeStructures.RECT unclipped, NativeStructures.RECT clipped, IntPtr dirty);

        /// <summary>
        /// In this mode the listed windows are left out of what the control renders.
        /// </summary>
        public const int MW_FILTERMODE_EXCLUDE = 0;

        [DllImport("Magnification.dll")]
        public static extern bool MagInitialize();

        [DllImport("Magnification.dll")]
        public static extern bool MagSetWindowSource(IntPtr hwnd, NativeStructures.RECT rect);

        [DllImport("Magnification.dll")]
        public static extern bool MagSetWindowFilterList(IntPtr hwnd, int dwFilterMode, int count, IntPtr[] pHWND);

        [DllImport("Magnification.dll")]
        public static extern bool MagSetImageScalingCallback(IntPtr hwnd, MagImageScalingCallback callback);

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error report why creation returned IntPtr.Zero.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr CreateWindowEx(int dwExStyle, string lpClassName, string lpWindowName, int dwStyle, int x, int y, int nWidth, int nHeight, IntPtr hWndParent, IntPtr hMenu, IntPtr hInstance, IntPtr lpParam);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr GetModuleHandle(string lpModuleName);

        /// <summary>
        /// A null lpRect invalidates the whole client area. UpdateWindow then paints at once, so
        /// the scaling callback has run before Magnifier reads its pixels.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool InvalidateRect(IntPtr hWnd, IntPtr lpRect, bool bErase);

        [DllImport("user32.dll")]
        public static extern bool UpdateWindow(IntPtr hWnd);

        #endregion
    }
}
