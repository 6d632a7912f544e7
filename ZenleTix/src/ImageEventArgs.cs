/*
 * Carries a title, a product name and an image to event handlers; the constructor sets all three,
 * and the private setters keep them read-only outside.
 */
using System;
using System.Windows.Media;

namespace agent_ui
{
    public class ImageEventArgs : EventArgs
    {
        public ImageEventArgs(string title, string productName, ImageSource image)
        {
            Title = title;
            ProductName = productName;
            Image = image;
        }

        public string Title { get; private set; }
        public string ProductName { get; private set; }
        public ImageSource Image { get; private set; }
    }
}
