/*
 * Declares the structs and constants that the calls in NativeMethods fill or read, laid out
 * sequentially so that their fields match the native order. The display structs hold their strings
 * as fixed-size Unicode buffers.
 */
using System.Runtime.InteropServices;

namespace ZenleTix
{
    public class NativeStructures
    {
        /// <summary>
        /// Asks EnumDisplaySettings for the mode the display is in now.
        /// </summary>
        public const int ENUM_CURRENT_SETTINGS = -1;

        /// <summary>
        /// A struct, so Equals compares the four fields.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            /// <summary>
            /// Edges in screen pixels, with right and bottom exclusive, so right minus left is the
            /// width: 100, 50, 740, 530 gives 640 by 480.
            /// </summary>
            public int left;
            public int top;
            public int right;
            public int bottom;

            public RECT(int left, int top, int right, int bottom)
            {
                this.left = left;
                this.top = top;
                this.right = right;
                this.bottom = bottom;
            }
        }

        /// <summary>
        /// DISPLAY_DEVICE; cb must hold its size before it is passed.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DisplayDevice
        {
            /// <summary>
            /// With Unicode strings the struct takes 4 + 64 + 256 + 4 + 256 + 256 = 840 bytes.
            /// </summary>
            public int cb;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string DeviceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceString;
            public int StateFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceKey;
        }

        /// <summary>
        /// DEVMODE with the display members of its unions.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DEVMODE
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmDeviceName;
            public short dmSpecVersion;
            public short dmDriverVersion;
            public short dmSize;
            public short dmDriverExtra;
            public int dmFields;
            /// <summary>
            /// The display's top-left corner on the virtual desktop; the primary display sits at
            /// 0,0.
            /// </summary>
            public int dmPositionX;
            public int dmPositionY;
            public int dmDisplayOrientation;
            public int dmDisplayFixedOutput;
            public short dmColor;
            public short dmDuplex;
            public short dmYResolution;
            public short dmTTOption;
            public short dmCollate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmFormName;
            public short dmLogPixels;
            public int dmBitsPerPel;
            /// <summary>
            /// The current mode's resolution in physical pixels, before any DPI scaling.
            /// </summary>
            public int dmPelsWidth;
            public int dmPelsHeight;
            public int dmDisplayFlags;
            public int dmDisplayFrequency;
            public int dmICMMethod;
            public int dmICMIntent;
            public int dmMediaType;
            public int dmDitherType;
            public int dmReserved1;
            public int dmReserved2;
            public int dmPanningWidth;
            public int dmPanningHeight;

            /// <summary>
            /// EnumDisplaySettings reads dmSize to know which version of the struct it fills.
            /// </summary>
            public DEVMODE()
            {
                // Only an explicit new DEVMODE() runs this; default(DEVMODE) or an array element
                // leaves dmSize at 0.
                dmSize = (short)Marshal.SizeOf(typeof(DEVMODE));
            }
        }

        public enum DWMWINDOWATTRIBUTE
        {
            /// <summary>
            /// These are DWM's own attribute numbers and must keep their values.
            /// </summary>
            ExtendedFrameBounds = 9,
            /// <summary>
            /// Nonzero when DWM hides a window that still reports itself visible, as a window on
            /// another virtual desktop does.
            /// </summary>
            Cloaked = 14
        }
    }
}
