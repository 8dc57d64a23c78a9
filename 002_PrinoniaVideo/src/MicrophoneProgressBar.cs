using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Prinonia.Video
{
    public class MicrophoneProgressBar : ProgressBar
    {
        string text = String.Empty;
        Color textColor;
        Image resizedIcon;
        Image icon;

        /// <summary>
        /// Gets or sets the first color.
        /// </summary>
        /// <value>
        /// The first color.
        /// </value>
        [System.ComponentModel.Browsable(true), System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public Color FirstColor { get; set; }

        /// <summary>
        /// Gets or sets the second color.
        /// </summary>
        /// <value>
        /// The second color.
        /// </value>
        [System.ComponentModel.Browsable(true), System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public Color SecondColor { get; set; }

        /// <summary>
        /// Gets or sets the third color.
        /// </summary>
        /// <value>
        /// The third color.
        /// </value>
        [System.ComponentModel.Browsable(true), System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public Color ThirdColor { get; set; }

        /// <summary>
        /// Gets or sets the first second transition.
        /// </summary>
        /// <value>
        /// The first second transition.
        /// </value>
        [System.ComponentModel.Browsable(true), System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public float FirstSecondTransition { get; set; }

        /// <summary>
        /// Gets or sets the second third transition.
        /// </summary>
        /// <value>
        /// The second third transition.
        /// </value>
        [System.ComponentModel.Browsable(true), System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public float SecondThirdTransition { get; set; }

        /// <summary>
        /// Gets or sets the minimum value.
        /// </summary>
        /// <value>
        /// The minimum value.
        /// </value>
        [System.ComponentModel.Browsable(true), System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public int MinimumValue
        {
            get => Minimum;
            set
            {
                // A value not below Maximum is silently ignored, which keeps Minimum strictly
                // below Maximum and so keeps the divisor in OnPaint above zero.
                if (value < Maximum)
                {
                    Minimum = value;
                    Invalidate(false);
                }
            }
        }

        /// <summary>
        /// Gets or sets the maximum value.
        /// </summary>
        /// <value>
        /// The maximum value.
        /// </value>
        [System.ComponentModel.Browsable(true), System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public int MaximumValue
        {
            get => Maximum;
            set
            {
                // A value not above Minimum is silently ignored, so Maximum always stays strictly
                // greater than Minimum.
                if (value > Minimum)
                {
                    Maximum = value;
                    Invalidate(false);
                }
            }
        }

        /// <summary>
        /// Gets or sets the current value.
        /// </summary>
        /// <value>
        /// The current value.
        /// </value>
        [System.ComponentModel.Browsable(true), System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public int CurrentValue
        {
            get => Value;
            set
            {
                // Out-of-range values are clamped rather than passed to Value, because the base
                // ProgressBar rejects values outside Minimum to Maximum.
                Value = Math.Max(Minimum, Math.Min(value, Maximum));
                Invalidate(false);
            }
        }

        /// <summary>
        /// Gets or sets the displayed Text.
        /// </summary>
        /// <value>
        /// The displayed text.
        /// </value>
        [System.ComponentModel.Browsable(true), System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public override string Text
        {
            get => text;
            set
            {
                // A null caption is stored as empty so the paint code can test for text without a
                // null check.
                text = value ?? string.Empty;
                Invalidate(false);
            }
        }

        /// <summary>
        /// Gets or sets the color of the text.
        /// </summary>
        /// <value>
        /// The color of the text.
        /// </value>
        [System.ComponentModel.Browsable(true), System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public Color TextColor
        {
            get => textColor;
            set
            {
                textColor = value;
                Invalidate(false);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is text bold.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is text bold; otherwise, <c>false</c>.
        /// </value>
        [System.ComponentModel.Browsable(true), System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public bool IsTextBold { get; set; }

        /// <summary>
        /// Gets or sets the color of the border.
        /// </summary>
        /// <value>
        /// The color of the border.
        /// </value>
        [System.ComponentModel.Browsable(true), System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public Color BorderColor { get; set; }

        /// <summary>
        /// Gets or sets the border thickness.
        /// </summary>
        /// <value>
        /// The border thickness.
        /// </value>
        [System.ComponentModel.Browsable(true), System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public float BorderThickness { get; set; }

        /// <summary>
        /// Gets or sets the icon.
        /// </summary>
        /// <value>
        /// The icon.
        /// </value>
        [System.ComponentModel.Browsable(true), System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public Image Icon
        {
            get => icon;
            set
            {
                icon = value;
                ResizeIcon();
                Invalidate(false);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MicrophoneProgressBar"/> class.
        /// </summary>
        public MicrophoneProgressBar()
        {
            // UserPaint hands all drawing to OnPaint, and double buffering with painting only in
            // WM_PAINT keeps the frequently updated meter from flickering.
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
            // Minimum is set before Maximum so each guard compares against the base control's
            // defaults and both assignments are accepted.
            MinimumValue = 0;  // Needed so first render correctly.  Also ensures Max is always greater.
            MaximumValue = 100;  // Needed so first render correctly. Also ensures Max is always greater.
            FirstColor = Color.Red;  // Meter is empty
            SecondColor = Color.Orange;  // Between first and second transition
            ThirdColor = Color.Green;  // Normal condition
            FirstSecondTransition = 0.05f;  // Lower boundary.  Defined as a float value between 0 and 1.
            SecondThirdTransition = 0.10f;  // Upper boundary. Defined as a float value between 0 and 1.
            BorderColor = Color.Gray;  // Standard default for boarders.
            BorderThickness = 1f;  // Standard default for boarders.
            text = string.Empty;  // Nothing showing by default.
            TextColor = Color.White;  // Defaulted to white.
            IsTextBold = true;  // Defaulted to bold.
            // The icon is assigned last so ResizeIcon sees BorderThickness already set; the size
            // it uses is whatever the client area is at construction time.
            Icon = Properties.Resources.Microphone_Icon_64x64_PNG;  // Logo icon from within resources.
        }

        /// <summary>
        /// Resizes the icon.
        /// </summary>
        private void ResizeIcon()
        {
            if (icon == null)
            {
                resizedIcon = null;
                return;
            }
            // Calculate height (the ProgressBar's height minus the border)
            var height = ClientRectangle.Height - 2 * BorderThickness;
            // Calculate width to maintain the aspect ratio
            var width = (float)icon.Width / icon.Height * height;
            // Create a new resized Bitmap
            if (height > 0 && width > 0)
            {
                // The scaled copy is built from the control height at the moment Icon is set, so
                // it is made once here rather than on every paint; if height or width is not
                // positive the previous resizedIcon is kept.
                resizedIcon = new Bitmap(icon, new Size((int)width, (int)height));
            }
        }

        /// <summary>
        /// Handles the <see cref="E:Paint" /> event.
        /// </summary>
        /// <param name="e">The <see cref="PaintEventArgs"/> instance containing the event data.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var rectangle = ClientRectangle;
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            // The gradient runs along the full client width, not the filled width, so each colour
            // stays fixed to a position on the meter and a low value shows only red while a high
            // value reveals orange and green as well.
            PointF linePointStart = new PointF(0, 0);
            PointF linePointEnd = new PointF(rectangle.Width, 0);
            // Color blend will start at the top of the meter.
            using (var fillGradientBrush = new LinearGradientBrush(linePointStart, linePointEnd, FirstColor, ThirdColor))
            {
                // Positions must run from 0 to 1 in rising order, so FirstSecondTransition must
                // stay at or below SecondThirdTransition and both must lie between 0 and 1.
                // ThirdColor is listed twice so the span from SecondThirdTransition to the right
                // edge is solid.
                ColorBlend customColorBlend = new ColorBlend
                {
                    Positions =
                    [
                        0f,
                        FirstSecondTransition,
                        SecondThirdTransition,
                        1f
                    ],
                    Colors =
                    [
                        FirstColor,
                        SecondColor,
                        ThirdColor,
                        ThirdColor
                    ]
                };
                fillGradientBrush.InterpolationColors = customColorBlend;
                // Fill meter based on current value.
                var meter = new Rectangle(
                    0,
                    0,
                    (int)(rectangle.Width * ((float)(Value - Minimum) / (float)Math.Max(1, Maximum - Minimum))),
                    rectangle.Height);
                g.FillRectangle(fillGradientBrush, meter);
                // Border
                using (Pen borderPen = new Pen(BorderColor, BorderThickness))
                {
                    g.DrawRectangle(
                        borderPen,
                        0,
                        0,
                        rectangle.Width - (int)BorderThickness,
                        rectangle.Height - (int)BorderThickness);
                    // Write text to progress bar if not null
                    if (!String.IsNullOrEmpty(Text))
                    {
                        var fontStyle = IsTextBold ? FontStyle.Bold : FontStyle.Regular;
                        // Use the form's Font property which respects DPI scaling
                        var targetFontSize = this.Font.Size;
                        var font = new Font(this.Font.FontFamily, targetFontSize, fontStyle);
                        var strMeasurements = g.MeasureString(Text, font);
                        // Resize font if text is too large
                        var padding = 2 * BorderThickness;
                        var maxWidth = rectangle.Width - padding;
                        var maxHeight = rectangle.Height - padding;
                        // The font shrinks one point at a time until the caption fits inside the
                        // border on both axes, stopping at 1 point even if it still overflows; a 9
                        // point caption that is too wide is measured again at 8, 7 and so on.
                        while ((strMeasurements.Width > maxWidth ||
                                strMeasurements.Height > maxHeight) && targetFontSize > 1f)
                        {
                            targetFontSize -= 1f;
                            // Each Font holds a GDI handle, so the one being replaced is disposed
                            // before the smaller one is created.
                            font.Dispose();
                            font = new Font(this.Font.FontFamily, targetFontSize, fontStyle);
                            strMeasurements = g.MeasureString(Text, font);
                        }
                        // Set icon and text positions
                        float iconWidth = 0;
                        // With no icon, iconWidth stays 0 and the text is centred on its own.
                        if (resizedIcon != null)
                        {
                            iconWidth = resizedIcon.Width;
                            // Icon and text are centred together as one block: the icon starts
                            // half the spare width in from the left, and the text is shifted right
                            // by half the icon width so it sits just after it.
                            var iconPositionX = (rectangle.Width - strMeasurements.Width - iconWidth) / 2;
                            var iconPositionY = (rectangle.Height - resizedIcon.Height) / 2; // Adjust the positioning as needed
                            // Draw the icon
                            g.DrawImage(resizedIcon, iconPositionX, iconPositionY);
                        }
                        // Draw the text
                        using (var drawingBrush = new SolidBrush(TextColor))
                        {
                            var textPoint = new PointF(
                                (rectangle.Width - strMeasurements.Width) / 2 + iconWidth / 2,
                                (rectangle.Height - strMeasurements.Height) / 2);
                            g.DrawString(Text, font, drawingBrush, textPoint);
                            font.Dispose();
                        }
                    }
                }
            }
            //
            // NOTE: This closing curly brace is for the 'using' statement for 
            // the fillGradientBrush resource.  Leave this alone.
            //
        }
    }
}
