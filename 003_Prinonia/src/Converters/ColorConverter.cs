/*
 * Reads a bound string, Color or SolidColorBrush as a Color, can shift it in HSL space, and
 * returns it as a Color, a string or a new SolidColorBrush depending on the binding's target type.
 * Convert applies the property adjustments (lightness, saturation, hue) first, then the codes in
 * the converter parameter, then the saturation clamp; ConvertBack reverses only the three property
 * adjustments. Both directions pass through ColorHSL.FromRGB and ToRGB. When Debug is on they
 * build a trace string, and the finally block hands it to Log at level 4.
 */
using System;
using System.Windows.Data;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows;

namespace Prinonia.Converters
{
    public class ColorConverter : IValueConverter
    {
        #region Fields

        /// <summary>
        /// Shared by all instances and created once in the static constructor; numbers are parsed
        /// in en-US so the decimal point is a period whatever culture the binding passes in.
        /// </summary>
        private static System.Globalization.CultureInfo usEnglishCulture;
        private static System.Text.RegularExpressions.Regex paramSplit;

        #endregion

        #region Constructor

        static ColorConverter()
        {
            // Each match is one of H, L or S, then at most one of + = -, then an unsigned number
            // such as 12, 0.5 or .5. Example: "L+0.1 S=.4" yields ("L","+","0.1") and
            // ("S","=",".4"); any text between matches is ignored, so the separator can be
            // anything.
            paramSplit = new System.Text.RegularExpressions.Regex(@"([HLS])([+=-]{0,1})(\d*\.\d+|\d+)", RegexOptions.Compiled);
            usEnglishCulture = new System.Globalization.CultureInfo("en-US");
        }

        /// <summary>
        /// The color argument is not used; this overload builds the same converter as the
        /// parameterless one.
        /// </summary>
        public ColorConverter(System.Windows.Media.Color defaultColor)
            : this()
        {
        }

        public ColorConverter()
        {
            // NaN switches an adjustment off, as does a hue rotation of 0; Convert and ConvertBack
            // check these before converting to HSL at all.
            this.LuminosityAdjustment = double.NaN;
            this.SaturationAdjustment = double.NaN;
            this.HueRotation = 0;
            // The saturation clamp in Convert runs only when both SaturationMin and SaturationMax
            // are numbers.
            this.SaturationMin = double.NaN;
            this.SaturationMax = double.NaN;
            this.Debug = false;
        }


        #endregion

        #region Properties

        /// <summary>
        /// Added to lightness in Convert and subtracted in ConvertBack, on the 0..1 lightness
        /// scale.
        /// </summary>
        public double LuminosityAdjustment { get; set; }

        public double SaturationAdjustment { get; set; }

        /// <summary>
        /// In degrees; ColorHSL.RotateHue reduces it modulo 360.
        /// </summary>
        public int HueRotation { get; set; }

        public double SaturationMin { get; set; }

        public double SaturationMax { get; set; }

        /// <summary>
        /// Gates every trace append and the call to Log.
        /// </summary>
        public bool Debug { get; set; }

        /// <summary>
        /// Receives the trace text with level 4, only while Debug is true; when null the trace is
        /// dropped.
        /// </summary>
        public Action<int, string> Log { get; set; }

        #endregion

        /// <summary>
        /// Returns adjust HSL color amounts based on a parameter passed in
        /// </summary>
        private ColorHSL ApplyParameterizedAdjustments(ColorHSL color, string parameters, ref string debugInfo)
        {
            // The matches are applied left to right, each acting on the color left by the one
            // before, so the order of codes in the parameter matters. debugInfo is passed by ref
            // so the caller's trace string picks up the notes for each match.
            MatchCollection parameterMatchCollection;
            parameterMatchCollection = paramSplit.Matches(parameters.ToUpper());
            // Uppercasing first makes "l+0.1" act the same as "L+0.1".
            if (parameterMatchCollection != null && parameterMatchCollection.Count > 0)
            {
                if (this.Debug) debugInfo += "(" + parameterMatchCollection.Count + " param matches;";

                foreach (System.Text.RegularExpressions.Match autoMatch in parameterMatchCollection)
                {
                    if (this.Debug) debugInfo += "\"" + autoMatch.Value + "\": ";

                    if (autoMatch.Groups.Count > 3
                        && autoMatch.Groups[1].Success
                        && autoMatch.Groups[3].Success)
                    {
                        Double vAmount = 0.0;
                        // When parsing fails the match is skipped and leaves no trace note.
                        if (Double.TryParse(autoMatch.Groups[3].Value, System.Globalization.NumberStyles.AllowDecimalPoint, usEnglishCulture, out vAmount))
                        {
                            if (this.Debug) debugInfo += "amount=" + vAmount.ToString("0.000") + "; ";

                            // A + or - makes the amount relative: "L-0.2" lowers lightness by 0.2
                            // and "H+30" rotates the hue by 30 degrees, the same unit as
                            // HueRotation. With no sign, or with '=', the component is set
                            // outright.
                            if (autoMatch.Groups[2].Success
                                && (autoMatch.Groups[2].Value == "+" || autoMatch.Groups[2].Value == "-"))
                            {
                                int addMultiply = 1;

                                if (autoMatch.Groups[2].Value == "-")
                                    addMultiply = -1;

                                // Example: "S-0.25" parses to 0.25, and the sign turns it into
                                // -0.25 before Saturate.
                                vAmount *= addMultiply;

                                if (this.Debug) debugInfo += "sign=" + (addMultiply == -1 ? "-" : "+") + "; adj.amount=" + vAmount.ToString("0.000") + "; ";

                                if (autoMatch.Groups[1].Value == "H")
                                {   // Rotate the hue
                                    if (this.Debug) debugInfo += "hue-roation; result=";
                                    // The cast drops any fraction, so "H+12.7" rotates by 12
                                    // degrees.
                                    color = ColorHSL.RotateHue(color, (int)vAmount);

                                    if (this.Debug) debugInfo += color.ToString() + "; ";
                                }
                                else if (autoMatch.Groups[1].Value == "L")
                                {   // Adjust luminosity
                                    if (this.Debug) debugInfo += "brighten; result=";
                                    color = ColorHSL.Brighten(color, vAmount);

                                    if (this.Debug) debugInfo += color.ToString() + "; "; ;
                                }
                                else if (autoMatch.Groups[1].Value == "S")
                                {   // Adjust saturation
                                    if (this.Debug) debugInfo += "saturate; result=";
                                    color = ColorHSL.Saturate(color, vAmount);

                                    if (this.Debug) debugInfo += color.ToString() + "; ";
                                }
                            }
                            else
                            {
                                // Absolute form: "H=180" or "H180" sets the hue to 0.5, while L
                                // and S values are clamped to 0..1, so "L=1.5" gives 1.0.
                                if (autoMatch.Groups[1].Value == "H")
                                {   // Rotate the hue
                                    // The degrees are divided by 360, so an absolute hue becomes
                                    // a fraction like the other H values.
                                    if (this.Debug) debugInfo += "set-hue=" + ((int)vAmount % 360) + "; result=";
                                    // Degrees of 360 or more wrap, so "H=450" gives 90 / 360 =
                                    // 0.25.
                                    color = new ColorHSL(((int)vAmount % 360) / 360.0, color.S, color.L, color.A);
                                    if (this.Debug) debugInfo += color.ToString() + "; ";
                                }
                                else if (autoMatch.Groups[1].Value == "L")
                                {   // Adjust luminosity
                                    double setVal = Math.Max(0.0, Math.Min(vAmount, 1.0));
                                    if (this.Debug) debugInfo += "set-light=" + setVal.ToString("0.000") + "; result=";
                                    color = new ColorHSL(color.H, color.S, setVal, color.A);
                                    if (this.Debug) debugInfo += color.ToString() + "; ";
                                }
                                else if (autoMatch.Groups[1].Value == "S")
                                {   // Adjust saturation

                                    double setVal = Math.Max(0.0, Math.Min(vAmount, 1.0));
                                    if (this.Debug) debugInfo += "set-saturation=" + setVal.ToString("0.000") + "; result=";
                                    color = new ColorHSL(color.H, setVal, color.L, color.A);
                                    if (this.Debug) debugInfo += color.ToString() + "; ";
                                }
                            }
                        }
                    }
                    else
                    {
                        if (this.Debug) debugInfo += "not valid; ";
                    }
                }

                if (this.Debug) debugInfo += ") ";
            }
            else if (this.Debug) debugInfo += "( no match; no params adjusted) ";
            // With no matches the color comes back unchanged.
            return color;
        }

        #region IValueConverter Members

        /// <summary>
        /// Converts a color to another color or brush with optional automated brightness adjustment
        /// </summary>
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // Sanity check
            System.Windows.Media.Color convertColor = System.Windows.Media.Colors.Black;
            // Only this prefix is built when Debug is off; every later append checks Debug first.
            string sLog = "ColorConverter.Convert(";

            // A value of any other type, null included, leaves convertColor black, and that black
            // still goes through the adjustments and out to the target.
            try
            {
                // Convert the incoming value into a Color
                if (value is String)
                {
                    // A string that ConvertFromString cannot parse throws here; the finally block
                    // still logs the partial trace before the exception leaves Convert.
                    convertColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(value as String);
                    if (this.Debug) sLog += "from:\"" + (value == null ? value : value.ToString()) + "\"(string) -> to: \"" + convertColor.ToString() + "\"(color)";
                }
                else if (value is System.Windows.Media.Color)
                {
                    convertColor = (System.Windows.Media.Color)value;
                    if (this.Debug) sLog += "from:\"" + (value == null ? value : value.ToString()) + "\"(color) -> to: \"" + convertColor.ToString() + "\"(color)";
                }
                else if (value is System.Windows.Media.SolidColorBrush)
                {
                    convertColor = ((System.Windows.Media.SolidColorBrush)value).Color;
                    if (this.Debug) sLog += "from:\"" + value.ToString() + "\"(SolidColorBrush) -> to: \"" + convertColor.ToString() + "\"(color)";
                }

                // adjust by luminosity?
                if (!Double.IsNaN(this.LuminosityAdjustment)
                    || !Double.IsNaN(this.SaturationAdjustment)
                    || this.HueRotation != 0
                    || parameter != null)
                {
                    if (this.Debug) sLog += "; adjustments{";

                    ColorHSL hslColor = ColorHSL.FromRGB(convertColor);

                    if (this.Debug) sLog += "HSL: " + hslColor.ToString();

                    // The order is fixed: lightness, saturation, hue rotation, parameter codes,
                    // then the clamp. Example: LuminosityAdjustment 0.1 on L 0.45 gives 0.55, and
                    // a later parameter "L=0.3" overwrites that with 0.3.
                    if (!Double.IsNaN(this.LuminosityAdjustment))
                    {   // Brighten
                        if (this.Debug) sLog += "; brighten: " + this.LuminosityAdjustment.ToString();
                        hslColor = ColorHSL.Brighten(hslColor, this.LuminosityAdjustment);
                    }

                    if (!Double.IsNaN(this.SaturationAdjustment))
                    {   // Saturation
                        if (this.Debug) sLog += "; saturate: " + this.SaturationAdjustment.ToString();
                        hslColor = ColorHSL.Saturate(hslColor, this.SaturationAdjustment);
                    }

                    if (this.HueRotation != 0)
                    {   // Hue Rotate
                        if (this.Debug) sLog += "; hue-rotation: " + this.HueRotation.ToString();
                        hslColor = ColorHSL.RotateHue(hslColor, this.HueRotation);
                    }

                    if (parameter != null)
                    {   // manual parameters?
                        if (this.Debug) sLog += "; applying parameterized adjustments: " + parameter.ToString();
                        // Only the parameter's ToString text is read, so any object whose text
                        // carries the codes works.
                        hslColor = ApplyParameterizedAdjustments(hslColor, parameter.ToString(), ref sLog);
                    }

                    // Limit Max Saturation
                    if (!Double.IsNaN(this.SaturationMin) && !Double.IsNaN(this.SaturationMax))
                    {
                        // The saturation is clamped between the two limits. Example: min 0.2,
                        // max 0.6, S 0.5 gives 0.5.
                        double setSat = Math.Max(SaturationMin, Math.Min(hslColor.S, SaturationMax));
                        if (this.Debug) sLog += "; clamping saturation: " + hslColor.S.ToString("0.000") + " to: " + setSat.ToString("0.000");
                        // The clamp runs after the parameter codes, so it also limits a saturation
                        // set by an "S=" code.
                        hslColor = new ColorHSL(hslColor.H, setSat, hslColor.L, hslColor.A);
                    }

                    // Convert back
                    convertColor = hslColor.ToRGB();

                    if (this.Debug) sLog += "; final color: " + hslColor.ToString() + " -> \"" + convertColor.ToString() + "\"";
                }

                // Convert the color presented to the target type - simply handles known target types by spitting out a color / string / brush
                if (targetType == typeof(System.Windows.Media.Color))
                {
                    if (this.Debug) sLog += "; targetType: Color)";
                    return convertColor;
                }
                else if (targetType == typeof(System.String))
                {
                    if (this.Debug) sLog += "; targetType: String)";
                    return convertColor.ToString();
                }
                else if (targetType == typeof(System.Windows.Media.Brush))
                {
                    if (this.Debug) sLog += "; targetType: Brush)";
                    // A new, unfrozen brush is built on every call, even when no adjustment ran.
                    return new System.Windows.Media.SolidColorBrush(convertColor);
                }
                else
                {
                    if (this.Debug) sLog += "; NO RETURN/DO NOTHING)";
                    // Types are compared exactly, so a target declared as SolidColorBrush or
                    // Object lands here and the binding keeps its current target value.
                    return Binding.DoNothing;
                }
            }
            finally
            {
                // Runs whether the method returns or throws, so a failed conversion is still
                // traced while Debug is on.
                if (this.Log != null && this.Debug)
                {
                    this.Log(4, sLog);
                }
            }
        }

        /// <summary>
        /// Reverses only the property adjustments, using negated amounts in reverse order of
        /// meaning. The parameter codes and the saturation clamping are not undone.
        /// </summary>
        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // Sanity check
            System.Windows.Media.Color convertColor = System.Windows.Media.Colors.Black;
            string sLog = "ColorConverter.ConvertBack(";

            try
            {
                // Convert the incoming value into a Color
                if (value is String)
                {
                    convertColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(value as String);
                    if (this.Debug) sLog += "from:\"" + (value == null ? value : value.ToString()) + "\"(string) -> to: \"" + convertColor.ToString() + "\"(color)";
                }
                else if (value is System.Windows.Media.Color)
                {
                    convertColor = (System.Windows.Media.Color)value;
                    if (this.Debug) sLog += "from:\"" + (value == null ? value : value.ToString()) + "\"(color) -> to: \"" + convertColor.ToString() + "\"(color)";
                }
                else if (value is System.Windows.Media.SolidColorBrush)
                {
                    convertColor = ((System.Windows.Media.SolidColorBrush)value).Color;
                    if (this.Debug) sLog += "from:\"" + value.ToString() + "\"(SolidColorBrush) -> to: \"" + convertColor.ToString() + "\"(color)";
                }

                // adjust by luminosity?
                if (!Double.IsNaN(this.LuminosityAdjustment)
                    || !Double.IsNaN(this.SaturationAdjustment)
                    || this.HueRotation != 0)
                {
                    if (this.Debug) sLog += "; adjustments{";

                    // The negated steps run in the same order as in Convert and each clamps to
                    // 0..1, so a component that hit a limit does not come back: L 0.95 brightened
                    // by 0.1 becomes 1.0, and darkening it gives 0.9.
                    ColorHSL hslColor = ColorHSL.FromRGB(convertColor);

                    if (this.Debug) sLog += "HSL: " + hslColor.ToString();

                    // Darken
                    if (!Double.IsNaN(this.LuminosityAdjustment))
                    {
                        if (this.Debug) sLog += "; darken: " + this.LuminosityAdjustment.ToString();
                        hslColor = ColorHSL.Brighten(hslColor, -this.LuminosityAdjustment);
                    }

                    if (!Double.IsNaN(this.SaturationAdjustment))
                    {   // Saturation
                        if (this.Debug) sLog += "; desaturate: " + this.SaturationAdjustment.ToString();
                        hslColor = ColorHSL.Saturate(hslColor, -this.SaturationAdjustment);
                    }

                    if (this.HueRotation != 0)
                    {   // Hue Rotate
                        if (this.Debug) sLog += "; hue-inverse-rotation: " + this.HueRotation.ToString();
                        // For hues inside 0..1 the negative rotation undoes the forward one: H 0.9
                        // rotated by +60 gives about 0.067, and -60 brings it back to 0.9.
                        hslColor = ColorHSL.RotateHue(hslColor, -this.HueRotation);
                    }

                    // Convert back
                    convertColor = hslColor.ToRGB();

                    if (this.Debug) sLog += "; final color: " + hslColor.ToString() + " -> \"" + convertColor.ToString() + "\"";
                }

                // Convert the color presented to the target type - simply handles known target types by spitting out a color / string / brush
                if (targetType == typeof(System.Windows.Media.Color))
                {
                    if (this.Debug) sLog += "; targetType: Color)";
                    return convertColor;
                }
                else if (targetType == typeof(System.String))
                {
                    if (this.Debug) sLog += "; targetType: String)";
                    return convertColor.ToString();
                }
                else if (targetType == typeof(System.Windows.Media.Brush))
                {
                    if (this.Debug) sLog += "; targetType: Brush)";
                    return new System.Windows.Media.SolidColorBrush(convertColor);
                }
                else
                {
                    if (this.Debug) sLog += "; NO RETURN/UNSET VALUE)";
                    // Unlike Convert, an unhandled target type gives UnsetValue here rather than
                    // DoNothing.
                    return DependencyProperty.UnsetValue;
                }
            }
            finally
            {
                if (this.Log != null && this.Debug)
                {
                    this.Log(4, sLog);
                }
            }
        }

        #endregion
    }
}
