/*
 * Shows a blood-pressure reading and a pulse rate, and tints a background through a storyboard
 * stored in the border's resources. SetPressure writes the rounded value to the label and picks
 * one of three colour states by range. Each state stops the storyboard, retargets its first
 * ColorAnimation and starts it again. Theme brushes found in OnInitialized replace the default
 * colours, and every setter except StopAnimations ignores calls until the control reports
 * IsInitialized.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using CPSCore.CPS;

namespace CPSProUI.Controls
{
    /// <summary>
    /// Interaction logic for BPSpinner.xaml
    /// </summary>
    public partial class BPSpinnerContent : UserControl
    {
        /// <summary>
        /// Fallback colours, replaced in OnInitialized when the matching brush resource is found.
        /// </summary>
        Color _OKColor = Colors.LightGreen;
        Color _LowColor = Colors.Red;
        Color _HighColor = Colors.Blue;

        // The storyboard lives in the border's resources, where XAML names make no fields.
        Storyboard BPAnim => (Storyboard)bdrMmhg.Resources["BPAnim"];
        /// <summary>
        /// The first child of the storyboard is the colour animation that every state retargets.
        /// </summary>
        ColorAnimation BpInAnim => (ColorAnimation)BPAnim.Children[0];

        public BPSpinnerContent()
        {
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            if (UIContext.CurrentContext.IsFunctionaliltyCheck)
            {
                bdrRateValue.Visibility = Visibility.Collapsed;
                lblRate.Visibility = Visibility.Collapsed;
            }

            // TryFindResource returns null when no resource has the key, so each default colour
            // stays unless the theme supplies its brush.
            var tempBrush = (SolidColorBrush)this.TryFindResource("OKColorBrush");
            if (tempBrush != null)
                _OKColor = tempBrush.Color; 
            
            tempBrush = (SolidColorBrush)this.TryFindResource("LowColorBrush");
            if (tempBrush != null)
                _LowColor = tempBrush.Color; 
            
            tempBrush = (SolidColorBrush)this.TryFindResource("HighColorBrush");
            if (tempBrush != null)
                _HighColor = tempBrush.Color; 
        }

        public Channel Channel { get; set; }

        private void do_BPJustRight(bool animate)
        {
            if (!IsInitialized)
                return;

            //if color is not already right,
            if (!clrBG.Color.Equals(_OKColor))
            {
                // Leaving From null animates from the current colour to the OK colour, and it
                // plays once whatever the animate flag says.
                BPAnim.Stop();
                BpInAnim.From = null;
                BpInAnim.To = _OKColor;
                BPAnim.RepeatBehavior = new RepeatBehavior(1);
                BPAnim.Begin();
            }
        }

        private void do_BPTooHigh(bool animate)
        {
            if (!IsInitialized)
                return;

            // Skips the restart when the animation already targets the high colour, so repeated
            // high readings keep one animation running. With animate true it flashes from
            // transparent to the high colour forever; otherwise it plays once.
            if (!BpInAnim.To.Equals(_HighColor))
            {
                BPAnim.Stop();
                BpInAnim.From = Colors.Transparent;
                BpInAnim.To = _HighColor;
                BPAnim.RepeatBehavior = animate ? RepeatBehavior.Forever : new RepeatBehavior(1);
                BPAnim.Begin();
            }
        }

        private void do_BPTooLow(bool animate)
        {
            if (!IsInitialized)
                return;

            // Same as the high case, but with the low colour.
            if (!BpInAnim.To.Equals(_LowColor))
            {
                BPAnim.Stop();
                BpInAnim.From = Colors.Transparent;
                BpInAnim.To = _LowColor;
                BPAnim.RepeatBehavior = animate ? RepeatBehavior.Forever : new RepeatBehavior(1);
                BPAnim.Begin();
            }
        }

        public void SetPressure(double pressure)
        {
            // The default overload lets out-of-range readings flash.
            SetPressure(pressure, true);
        }

        public void SetPressure(double pressure, bool enableAnimation)
        {
            if (!IsInitialized)
                return;

            // Readings under 5 show "--" but still fall into the low colour state below.
            if (pressure < 5)
                lblMmhgValue.Content = "--";
            else
                lblMmhgValue.Content = pressure.ToString("0");

            // The label rounds while the ranges use the raw value: 49.6 shows "50" yet counts as
            // low, and 68.4 shows "68" yet counts as high. Values from 50 through 68 inclusive are
            // OK.
            if (pressure < 50)
            {
                do_BPTooLow(enableAnimation);
                return;
            }
            else if (pressure > 68)
            {
                do_BPTooHigh(enableAnimation);
                return;
            }
            else
            {
                do_BPJustRight(enableAnimation); 
                return;
            }

        }

        public void SetPulseRate(double rate)
        {
            if (!IsInitialized)
                return;

            // Rates under 2 show "--"; otherwise the value is rounded, so 71.6 shows "72".
            if (rate < 2)
                lblRateValue.Content = "--";
            else
                lblRateValue.Content = rate.ToString("0");
        }

        public void StopAnimations()
        {
            // Has no IsInitialized guard. It fades once from the current colour to transparent and
            // clears the pulse rate label, leaving the pressure label as it is.
            BPAnim.Stop();
            BpInAnim.From = null;
            BpInAnim.To = Colors.Transparent;
            BPAnim.RepeatBehavior = new RepeatBehavior(1);
            BPAnim.Begin();
            lblRateValue.Content = "--";
        }
    }
}
