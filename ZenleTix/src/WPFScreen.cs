using System.Windows;
using System.Windows.Interop;

namespace ZenleTix
{
    /// <summary>
    /// A screen as WPF code wants it, with its rectangles in screen pixels.
    /// </summary>
    public class WPFScreen
    {
        private readonly System.Windows.Forms.Screen screen;

        private WPFScreen(System.Windows.Forms.Screen screen)
        {
            this.screen = screen;
        }

        /// <summary>
        /// The screen that holds the largest part of the window.
        /// </summary>
        public static WPFScreen GetScreenFrom(Window window)
        {
            return new WPFScreen(System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(window).Handle));
        }

        public Rect WorkingArea
        {
            get
            {
                System.Drawing.Rectangle area = screen.WorkingArea;
                return new Rect(area.X, area.Y, area.Width, area.Height);
            }
        }
    }
}
