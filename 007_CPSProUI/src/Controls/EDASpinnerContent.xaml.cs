/*
 * Shows a labelled reading beside a channel spinner. Callers push conductance or resistance
 * values, which appear with two decimals or as "MIN" or "∞", and the spinner's error state is
 * switched to match.
 */
using CPSCore.CPS;
using System;
using System.Windows.Controls;

namespace CPSProUI.Controls
{
	public partial class EDASpinnerContent : UserControl
	{
		public Channel Channel { get; set; }

		private ChartController.Wpf.ChannelSpinner _spinner;

		public string Label
		{
			get
			{
                return lblRate.Content.ToString();
			}
		}

		public EDASpinnerContent(string label, ChartController.Wpf.ChannelSpinner spinner)
		{
			InitializeComponent();
            lblRate.Content = label;
			_spinner = spinner;
		}

		public void SetConductance(double value)
		{
            // Calls made before initialization are ignored, leaving the reading and the error
            // state unchanged.
            if (!IsInitialized) return;

            // For example, 0.4 shows "MIN", 80 shows "∞" and both flag an error, while 12.345
            // shows "12.35".
            if (value < 0.55 || value >= 80)
			{
                lblRateValue.Content = value >= 80 ? "∞" : "MIN";
				_spinner.ActionsDelegate?.ToggleError(true);
			}
			else
			{
				value = Math.Abs(value);
				lblRateValue.Content = $"{value:0.00}";
				_spinner.ActionsDelegate?.ToggleError(false);
			}
		}

		public void SetResistance(double value)
		{
            if (!IsInitialized) return;

            // Both bounds are inclusive here, so exactly 5 shows "MIN".
            if (value <= 5 || value >= 1600)
			{
                lblRateValue.Content = value >= 1600 ? "∞" : "MIN";
                _spinner.ActionsDelegate?.ToggleError(true);
			}
			else
			{
				value = Math.Abs(value);
				lblRateValue.Content = $"{value:0.00}";
				_spinner.ActionsDelegate?.ToggleError(false);
			}
		}

		public void StopAnimations()
		{
			// Only the reading text is reset; the spinner's error state is left as it was.
			lblRateValue.Content = "--";
		}
    }
}
