using System;
using System.Runtime.InteropServices;

namespace ZenleTix
{
    /// <summary>
    /// What the borderless dashboard needs to be dragged by Windows' own caption drag.
    /// </summary>
    public class WinAPI
    {
        public const int WM_NCLBUTTONDOWN = 0xA1;
        public const int HT_CAPTION = 0x2;

        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();

        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);
    }
}
