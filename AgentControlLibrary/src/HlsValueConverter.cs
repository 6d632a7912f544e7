/*
 * Changes a solid brush's lightness. Convert turns the colour into hue, lightness and saturation,
 * multiplies lightness by the binding parameter and clamps it to 0–1, then rebuilds the colour
 * through HlsToRgb and SetColor. Hue, saturation and alpha pass through, so a parameter below 1
 * darkens and one above 1 brightens. ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace AgentControlLibrary
{
    /// <summary>
    /// ValueConverter to brigthen or darken a color
    /// 
    /// Converter to be used like this
    /// <Application.Resources>
    ///  <local:HlsValueConverter x:Key="DarkerConverter" />
    /// </Application.Resources>
    /// 
    /// <LinearGradientBrush.GradientStops>
    ///    <GradientStop Color="{Binding ElementName=ContentPresenter,
    ///                                        Path=Content.Background.(SolidColorBrush.Color),
    ///                                   Converter={StaticResource DarkerConverter},
    ///                                   ConverterParameter=0.9}"
    ///                        Offset="0.0" />
    ///    <GradientStop Color="{Binding ElementName=ContentPresenter,
    ///                                        Path=Content.Background.(SolidColorBrush.Color),
    ///                                   Converter={StaticResource DarkerConverter},
    ///                                   ConverterParameter=1.1}"
    ///                        Offset="1.0" />
    /// </LinearGradientBrush.GradientStops>
    /// </summary>
    [ValueConversion(typeof(SolidColorBrush), typeof(SolidColorBrush))]
    public class HlsValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A missing value or parameter yields null instead of a brush.
            if (value == null)
                return null;
            if (parameter == null)
                return null;

            HlsColor hlsColor = RgbToHls(((SolidColorBrush)value).Color);
            // The parameter is parsed from its string form with the invariant culture, so "0.9"
            // reads the same under any UI locale.
            double multiplicator = System.Convert.ToDouble(parameter.ToString(), CultureInfo.InvariantCulture);

            hlsColor.L *= multiplicator;
            // Example: L 0.5 with parameter 0.9 becomes 0.45, while L 0.95 with 1.1 becomes 1.045
            // and is clamped to 1.0, which gives white.
            hlsColor.L = Math.Max(0.0, Math.Min(1.0, hlsColor.L));
            Color rgbColor = HlsToRgb(hlsColor);

            return new SolidColorBrush { Color = rgbColor };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Channels are scaled to 0–1, and hue comes out in degrees. Example: red (255,0,0) gives
        /// max 1, min 0, L 0.5, S 1/(2-1) = 1 and H 0.
        /// </summary>
        private static HlsColor RgbToHls(Color rgbColor)
        {
            var hlsColor = new HlsColor();

            double r = rgbColor.R / 255.0;
            double g = rgbColor.G / 255.0;
            double b = rgbColor.B / 255.0;
            double a = rgbColor.A / 255.0;

            double min = Math.Min(r, Math.Min(g, b));
            double max = Math.Max(r, Math.Max(g, b));
            double delta = max - min;

            // Equal channels make a grey, and returning here also avoids dividing by a zero delta.
            if (max == min)
            {
                hlsColor.H = 0;
                hlsColor.S = 0;
                hlsColor.L = max;
                hlsColor.A = a;

                return hlsColor;
            }

            hlsColor.L = (min + max) / 2;
            if (hlsColor.L < 0.5)
                hlsColor.S = delta / (max + min);
            else
                hlsColor.S = delta / (2.0 - max - min);

            // The checks are not exclusive, so on a tie the later one wins. For yellow (1,1,0)
            // both give 1, which is 60 degrees after scaling.
            if (r == max)
                hlsColor.H = (g - b) / delta;
            if (g == max)
                hlsColor.H = 2 + (b - r) / delta;
            if (b == max)
                hlsColor.H = 4 + (r - g) / delta;
            hlsColor.H *= 60;

            // A red maximum with blue above green gives a negative hue, and it is wrapped into
            // 0–360 here.
            if (hlsColor.H < 0)
                hlsColor.H += 360;

            hlsColor.A = a;

            return hlsColor;
        }

        /// <summary>
        /// Example: red at L 0.45, S 1 gives t2 0.9 and t1 0. The red offset lands on the plateau,
        /// so R = 0.9*255 = 229.5, truncated to 229, while G and B stay 0.
        /// </summary>
        private static Color HlsToRgb(HlsColor hlsColor)
        {
            var rgbColor = new Color();

            // With zero saturation each channel is just lightness scaled to 0–255.
            if (hlsColor.S == 0)
            {
                rgbColor.R = (byte)(hlsColor.L * 255.0);
                rgbColor.G = (byte)(hlsColor.L * 255.0);
                rgbColor.B = (byte)(hlsColor.L * 255.0);
                rgbColor.A = (byte)(hlsColor.A * 255.0);

                return rgbColor;
            }

            double t2;
            if (hlsColor.L < 0.5)
                t2 = hlsColor.L * (1.0 + hlsColor.S);
            else
                t2 = (hlsColor.L + hlsColor.S) - (hlsColor.L * hlsColor.S);

            double t1 = 2.0 * hlsColor.L - t2;
            double h = hlsColor.H / 360.0;
            // The three channels sample one curve at hue plus a third, hue, and hue minus a third.
            double tr = h + (1.0 / 3.0);
            double r = SetColor(t1, t2, tr);
            double tg = h;
            double g = SetColor(t1, t2, tg);
            double tb = h - (1.0 / 3.0);
            double b = SetColor(t1, t2, tb);

            rgbColor.R = (byte)(r * 255.0);
            rgbColor.G = (byte)(g * 255.0);
            rgbColor.B = (byte)(b * 255.0);
            rgbColor.A = (byte)(hlsColor.A * 255.0);

            return rgbColor;
        }

        /// <summary>
        /// The ±1/3 offsets are wrapped into 0–1 once. The curve rises from t1 to t2 over the first
        /// sixth, holds t2 to one half, falls over the next sixth, and stays at t1 for the last
        /// third.
        /// </summary>
        private static double SetColor(double t1, double t2, double t3)
        {
            if (t3 < 0)
                t3 += 1.0;
            if (t3 > 1)
                t3 -= 1.0;

            double color;
            if ((6.0 * t3) < 1)
                color = t1 + (t2 - t1) * 6.0 * t3;
            else if ((2.0 * t3) < 1)
                color = t2;
            else if ((3.0 * t3) < 2)
                color = t1 + (t2 - t1) * ((2.0 / 3.0) - t3) * 6.0;
            else
                color = t1;

            return color;
        }

        #region Nested type: HlsColor

        /// <summary>
        /// H holds degrees, while A, L and S hold fractions from 0 to 1.
        /// </summary>
        private struct HlsColor
        {
            public double A;
            public double H;
            public double L;
            public double S;
        }

        #endregion
    }
}
