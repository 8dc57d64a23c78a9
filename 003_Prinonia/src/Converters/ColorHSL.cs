/*
 * Holds a color as hue, saturation, lightness and alpha, each on a 0..1 scale, and converts it to
 * and from WPF's byte-based Color. The static adjusters return a new value with one component
 * shifted and clamped to 0..1, leaving the original untouched, which lets the converters chain
 * them. Equals first compares a hash packed from the four components at construction, then checks
 * each component within 0.0001.
 */
using System;
using System.Linq;
using System.Windows.Media;

namespace Prinonia.Converters
{
    public struct ColorHSL
    {
        /// <summary>
        /// Set once in the four-argument constructor; a default-constructed value keeps 0.
        /// </summary>
        private int _hashCode;

        public ColorHSL(double h, double s, double l)
            : this(h, s, l, 1.0)
        {
        }

        /// <summary>
        /// Calling this() zeroes the auto-property backing fields so the struct constructor may
        /// assign them.
        /// </summary>
        public ColorHSL(double h, double s, double l, double alpha)
            : this()
        {
            this.H = h;
            this.S = s;
            this.L = l;
            this.A = alpha;

            _hashCode = (((byte)(this.A * 127.0)) << 25) + (((byte)(this.H * 2047.0)) << 16) + (((byte)(this.L * 256.0)) << 8) + ((byte)(this.S * 255.0));
        }

        public double A { get; private set; }

        public double H { get; private set; }
        
        public double S { get; private set; }
        
        public double L { get; private set; }

        /// <summary>
        /// Brighten/Darken a color's luminosity by a given amount (+ / -)
        /// </summary>
        public static ColorHSL Brighten(ColorHSL originalColor, double amount)
        {
            // Example: L 0.9 brightened by 0.2 gives 1.0, not 1.1; a negative amount darkens the
            // same way.
            return new ColorHSL(originalColor.H, originalColor.S, Math.Max(Math.Min((originalColor.L + amount), 1.0), 0.0), originalColor.A);
        }

        public static ColorHSL Darken(ColorHSL originalColor, double amount)
        {
            return new ColorHSL(originalColor.H, originalColor.S, Math.Max(Math.Min((originalColor.L - amount), 1.0), 0.0), originalColor.A);
        }

        /// <summary>
        /// Saturate/Desaturate a color by a given amount (+/-)
        /// </summary>
        public static ColorHSL Saturate(ColorHSL originalColor, double amount)
        {
            return new ColorHSL(originalColor.H, Math.Max(Math.Min((originalColor.S + amount), 1.0), 0.0), originalColor.L, originalColor.A);
        }
        
        public static ColorHSL Desaturate(ColorHSL originalColor, double amount)
        {
            return new ColorHSL(originalColor.H, Math.Max(Math.Min((originalColor.S - amount), 1.0), 0.0), originalColor.L, originalColor.A);
        }

        /// <summary>
        /// Rotate Hue around color-wheel by amount of degrees (converted to -1,1 range + overflow for math-sanity)
        /// </summary>
        public static ColorHSL RotateHue(ColorHSL originalColor, int degrees)
        {
            // Example: H 0.9 rotated by 90 degrees gives 0.9 + 0.25 = 1.15, wrapped to 0.15.
            // Degrees beyond a full turn reduce modulo 360 and keep their sign, so -450 acts as
            // -90.
            double dH = originalColor.H + (degrees % 360 / 360.0);
            
            if (dH > 1)
            {
                dH--;
            }
            else if (dH < 0)
            {
                dH++;
            }

            // The clamp only matters for hues that start outside 0..1.
            return new ColorHSL(Math.Max(Math.Min(dH, 1.0), 0.0), originalColor.S, originalColor.L, originalColor.A);
        }

        public override bool Equals(object obj)
        {
            if (obj == null || obj.GetHashCode() != this._hashCode)
                return false;

            if (obj is ColorHSL)
            {   // Epsilon check
                // The AND of the 0/1 flags is 1 only when all four components agree within 0.0001.
                return (1
                    & (Math.Abs(((ColorHSL)obj).H - this.H) < 0.0001 ? 1 : 0)
                    & (Math.Abs(((ColorHSL)obj).S - this.S) < 0.0001 ? 1 : 0)
                    & (Math.Abs(((ColorHSL)obj).L - this.L) < 0.0001 ? 1 : 0)
                    & (Math.Abs(((ColorHSL)obj).A - this.A) < 0.0001 ? 1 : 0)) != 0;
            }

            return false;
        }

        public override int GetHashCode()
        {
            return this._hashCode;
        }

        /// <summary>
        /// Helper function converts HSL color rotation to RGB color value for a specific color component
        /// </summary>
        private static double Hue2RGBComponent(double p, double q, double t)
        {
            // t is one channel's position on the hue wheel, wrapped once into 0..1. The ramp rises
            // from p to q over the first sixth, stays at q up to one half, falls back to p by two
            // thirds, and stays at p after that.
            if (t < 0.0)
                t += 1.0;
            if (t > 1.0)
                t -= 1.0;
            if (t < (1.0 / 6.0))
                return p + (q - p) * 6.0 * t;
            if (t < 0.5)
                return q;
            if (t < (2.0 / 3.0))
                return p + (q - p) * ((2.0 / 3.0) - t) * 6.0;
            return p;
        }

        /// <summary>
        /// Convert to an RGB byte-based color using this color's alpha
        /// </summary>
        public System.Windows.Media.Color ToRGB()
        {
            double dRed = 0;
            double dGreen = 0;
            double dBlue = 0;

            // Zero saturation means grey: all three channels equal the lightness.
            if (Math.Abs(this.S) < double.Epsilon)
            {
                // Grey
                dRed = this.L;
                dGreen = this.L;
                dBlue = this.L;
            }
            else
            {
                // q and p are the highest and lowest channel levels for this lightness. Example: L
                // 0.5, S 1 gives q 1 and p 0; at H 0 red reads t = 1/3, giving q = 1, green reads
                // t = 0, giving 0, and blue reads t = -1/3, wrapped to 2/3, giving p = 0, so the
                // result is pure red.
                double q = this.L < 0.5 ? this.L * (1.0 + this.S) : this.L + this.S - this.L * this.S;
                double p = 2.0 * this.L - q;
                dRed = Hue2RGBComponent(p, q, this.H + (1.0 / 3.0));
                dGreen = Hue2RGBComponent(p, q, this.H);
                dBlue = Hue2RGBComponent(p, q, this.H - (1.0 / 3.0));
            }

            // Each channel is truncated rather than rounded: 0.5 becomes 127, not 128.
            return System.Windows.Media.Color.FromArgb((byte)(this.A * 255), (byte)(dRed * 255), (byte)(dGreen * 255), (byte)(dBlue * 255));
        }

        /// <summary>
        /// Convert to an color converting to an ARGB byte-based color (arbitrary alpha)
        /// </summary>
        public System.Windows.Media.Color ToARGB(double alpha)
        {
            double dRed = 0;
            double dGreen = 0;
            double dBlue = 0;

            if (Math.Abs(this.S) < double.Epsilon)
            {
                // Grey
                dRed = this.L;
                dGreen = this.L;
                dBlue = this.L;
            }
            else
            {
                double q = this.L < 0.5 ? this.L * (1.0 + this.S) : this.L + this.S - this.L * this.S;
                double p = 2.0 * this.L - q;
                dRed = Hue2RGBComponent(p, q, this.H + (1.0 / 3.0));
                dGreen = Hue2RGBComponent(p, q, this.H);
                dBlue = Hue2RGBComponent(p, q, this.H - (1.0 / 3.0));
            }

            // Same as ToRGB except that alpha comes from the argument instead of A.
            return System.Windows.Media.Color.FromArgb((byte)(alpha * 255), (byte)(dRed * 255), (byte)(dGreen * 255), (byte)(dBlue * 255));
        }

        /// <summary>
        /// Create a new ColorHSL from a given RGBA color.
        /// </summary>
        public static ColorHSL FromRGB(System.Windows.Media.Color rgbCol)
        {
            double r = rgbCol.R / 255.0;
            double g = rgbCol.G / 255.0;
            double b = rgbCol.B / 255.0;

            // Determine Min and Max
            double dMax = Math.Max(Math.Max(r, g), b);
            double dMin = Math.Min(Math.Min(r, g), b);

            // Calculate the lightness by the midpoint between min and max
            double h = (dMax + dMin) / 2.0;
            // h holds the lightness at this point, which is why s and l copy it before h and s are
            // recomputed.
            double s = h;
            double l = h;

            // Equal channels have no hue or saturation, so only the lightness carries over.
            if (dMax == dMin)
            {
                // Achromatic
                h = s = 0.0;
            }
            else
            {
                double dChrom = dMax - dMin;

                // Saturation X is related to L
                if (l < 0.5)
                {
                    s = dChrom / (dMax + dMin);
                }
                else
                {
                    s = dChrom / (2.0 - dMax - dMin);
                }

                // Hue is related to R, G, B and max color component
                if (Math.Abs(r - dMax) < double.Epsilon)
                {
                    // Adding 6 when g < b keeps a red-led hue positive: (255,0,128) gives (1/6) *
                    // (-0.502 + 6), about 0.916.
                    h = (1.0 / 6.0) * ((g - b) / dChrom + (g < b ? 6.0 : 0.0));
                }
                else if (Math.Abs(g - dMax) < double.Epsilon)
                {
                    // Example: pure green (0,1,0) has dChrom 1 and gives (1/6) * (0 + 2) = 1/3.
                    h = (1.0 / 6.0) * ((b - r) / dChrom + 2.0);
                }
                else if (Math.Abs(b - dMax) < double.Epsilon)
                {
                    h = (1.0 / 6.0) * ((r - g) / dChrom + 4.0);
                }

                // Force specific value bounds
                if (h < 0.0)
                    h++;
                if (h > 1.0)
                    h--;
            }

            // Alpha 255 maps to 1.0.
            return new ColorHSL(h, s, l, rgbCol.A / 255.0);
        }

        public override string ToString() // Debugging aid
        {
            // Alpha is printed only when it is below 1.0.
            if (this.A < 1.0)
                return String.Format("(H:{0:0.000}, S:{1:0.000}, L:{2:0.000}, A:{3:0.000})", this.H, this.S, this.L, this.A);
            else
                return String.Format("(H:{0:0.000}, S:{1:0.000}, L:{2:0.000})", this.H, this.S, this.L);
        }
    }
}
