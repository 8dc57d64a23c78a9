/*
 * A WPF page-setup control that draws a small page preview from four margins, an orientation and a
 * continuous (two-part) mode. Orientation and continuous changes go through UpdatePagePreview,
 * which resizes the outer page and restyles it, then calls UpdateInnerProperties. Margin changes
 * call UpdateInnerProperties alone, because the outer size does not depend on margins. The inner
 * rectangles are scaled from an 8.5 by 11 page, in the same units as the margins. The radio
 * buttons and PageOrientation keep each other in step.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Printing;
using System.Linq;
using System;

namespace CPSProUI.Controls
{
	/// <summary>
	/// Interaction logic for PageSetupControl.xaml
	/// </summary>
	public partial class PageSetupControl : UserControl
	{
		/// <summary>
		/// All four margins share one callback. It only recomputes the inner rectangles and leaves
		/// the outer preview size as it is.
		/// </summary>
		public static readonly DependencyProperty PageMarginTopProperty = DependencyProperty.Register("PageMarginTop", typeof(double), typeof(PageSetupControl), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.None, PageMarginPropertyChanged));
		public static readonly DependencyProperty PageMarginLeftProperty = DependencyProperty.Register("PageMarginLeft", typeof(double), typeof(PageSetupControl), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.None, PageMarginPropertyChanged));
		public static readonly DependencyProperty PageMarginRightProperty = DependencyProperty.Register("PageMarginRight", typeof(double), typeof(PageSetupControl), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.None, PageMarginPropertyChanged));
		public static readonly DependencyProperty PageMarginBottomProperty = DependencyProperty.Register("PageMarginBottom", typeof(double), typeof(PageSetupControl), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.None, PageMarginPropertyChanged));
		/// <summary>
		/// Defaults to Portrait. Because callbacks fire only on change, the constructor never runs
		/// UpdatePagePreview.
		/// </summary>
		public static readonly DependencyProperty PageOrientationProperty = DependencyProperty.Register("PageOrientation", typeof(PageOrientation), typeof(PageSetupControl), new FrameworkPropertyMetadata(PageOrientation.Portrait, FrameworkPropertyMetadataOptions.None, PageOrientationPropertyChanged));

		public static readonly DependencyProperty IsContinuousProperty = DependencyProperty.Register("IsContinuous", typeof(bool), typeof(PageSetupControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, IsContinuousPropertyChanged));

		private static void PageOrientationPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs dpcea)
		{
			if ((o as PageSetupControl) is PageSetupControl psc)
				psc.UpdatePagePreview();
		}

		private static void PageMarginPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs dpcea)
		{
			if ((o as PageSetupControl) is PageSetupControl psc)
				psc.UpdateInnerProperties();
		}

		private static void IsContinuousPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs dpcea)
		{
			if ((o as PageSetupControl) is PageSetupControl psc)
				psc.UpdatePagePreview();
		}

		#region Construction

		public PageSetupControl()
		{
			InitializeComponent();
			// WPF reads dash lengths as multiples of StrokeThickness, so this draws a repeating
			// short dash, gap, long dash, gap along the line that divides the two parts.
			this.theMidLine.StrokeDashArray = new DoubleCollection(new double[] { 1.5, 3.0, 6.0, 3.0 });
			this.theMidLine.Stroke = Brushes.DarkSlateGray;
			this.theMidLine.StrokeThickness = 0.75;
		}

		/// <summary>
		/// Swaps a 62 by 80 preview to 80 by 62 for landscape, then styles one page or a joined
		/// pair.
		/// </summary>
		private void UpdatePagePreview()
		{
			if (PageOrientation == PageOrientation.Landscape)
			{
				this.thePagePreview.Width = 80.0;
				this.thePagePreview.Height = 62.0;
				this.theMidLine.Y2 = 62.0;
				this.thePagePreviewPart2.Height = 62.0;
				// A radio button is checked only when it is not already checked. Its Checked
				// handler then sets PageOrientation to the value it already has, so the change
				// callback does not fire again and there is no loop.
				if (!this.rbLandscape.IsChecked.Value)
				{
					this.rbLandscape.IsChecked = true;
				}
			}
			else
			{
				this.thePagePreview.Width = 62.0;
				this.thePagePreview.Height = 80.0;
				this.theMidLine.Y2 = 80.0;
				this.thePagePreviewPart2.Height = 80.0;
				if (!this.rbPortrait.IsChecked.Value)
				{
					this.rbPortrait.IsChecked = true;
				}
			}

			// The first part drops its right border and the second part drops its left border, so
			// the two read as one sheet. Their shadows point away from each other, at 180 and 0
			// degrees.
			if (IsContinuous)
			{
				this.thePagePreview.BorderThickness = new Thickness(1.0, 1.0, 0.0, 1.0);
				this.theShadowEffect.Direction = 180.0;
				this.theShadowEffect.ShadowDepth = 2.0;
				this.theMidLine.Visibility = Visibility.Visible;
				this.thePagePreviewPart2.Visibility = Visibility.Visible;
				this.theShadowEffectPart2.Direction = 0.0;
				this.theShadowEffectPart2.ShadowDepth = 2.0;
				this.thePagePreviewPart2.BorderThickness = new Thickness(0.0, 1.0, 1.0, 1.0);

			}
			else
			{
				// The second part is only hidden. Its shadow settings are left as they were.
				this.thePagePreview.BorderThickness = new Thickness(1.0, 1.0, 1.0, 1.0);
				this.theShadowEffect.Direction = 0.0;
				this.theShadowEffect.ShadowDepth = 0.0;
				this.theMidLine.Visibility = Visibility.Hidden;
				this.thePagePreviewPart2.Visibility = Visibility.Hidden;
			}
			// Must run after the outer Width and Height are set, because the inner sizes are
			// fractions of them.
			UpdateInnerProperties();
		}


		/// <summary>
		/// Example for portrait, not continuous, with left and right margins of 1: wpercent is
		/// 2/8.5, about 0.235. Inner width is 0.765 × 62 − 2, about 45.4, and the left offset is
		/// 1/8.5 × 62, about 7.3.
		/// </summary>
		private void UpdateInnerProperties()
		{
			double pageWidth, pageHeight;
			pageWidth = (PageOrientation == PageOrientation.Portrait) ? 8.5 : 11.0;
			pageHeight = (PageOrientation == PageOrientation.Portrait) ? 11.0 : 8.5;

			double lpercent, tpercent;
			lpercent = Math.Min(PageMarginLeft / pageWidth, 1.0);
			tpercent = Math.Min(PageMarginTop / pageHeight, 1.0);

			double wpercent, hpercent;
			// In continuous mode the right margin belongs to the second part, so the first part
			// subtracts only the left margin.
			wpercent = (PageMarginLeft + (IsContinuous ? 0.0 : PageMarginRight));
			wpercent = Math.Min(1.0, wpercent / pageWidth);
			hpercent = (PageMarginTop + PageMarginBottom);
			hpercent = Math.Min(1.0, hpercent / pageHeight);

			// Subtracts border pixels: 1 when the right border is absent, otherwise 2. The ratios
			// are capped at 1 and the result is floored at 0, so oversized margins give an empty
			// rectangle rather than a negative size.
			thePagePreviewInside.Width = Math.Max(((1.0 - wpercent) * this.thePagePreview.Width) - (IsContinuous ? 1 : 2), 0.0);
			thePagePreviewInside.Height = Math.Max(((1.0 - hpercent) * this.thePagePreview.Height) - 2.0, 0.0);
			thePagePreviewInside.Margin = new Thickness(lpercent * this.thePagePreview.Width, tpercent * this.thePagePreview.Height, 0.0, 0.0);

			thePagePreviewInsidePart2.Height = thePagePreviewInside.Height;
			// The right margin is scaled against the first part's width and subtracted from the
			// second part's own width, minus its single border pixel.
			thePagePreviewInsidePart2.Width = Math.Max(thePagePreviewPart2.Width - ((PageMarginRight / pageWidth) * this.thePagePreview.Width) - 1.0, 0.0);
			// Uses the same top fraction as the first part, and its height was set equal to the
			// first part's height, so both inner rectangles line up.
			thePagePreviewInsidePart2.Margin = new Thickness(0.0, tpercent * thePagePreviewPart2.Height, 0.0, 0.0);
		}
		#endregion

		#region Properties

		public double PageMarginTop
		{
			get
			{
				return (double)this.GetValue(PageMarginTopProperty);
			}
			set
			{
				this.SetValue(PageMarginTopProperty, value);
			}
		}

		public double PageMarginLeft
		{
			get
			{
				return (double)this.GetValue(PageMarginLeftProperty);
			}
			set
			{
				this.SetValue(PageMarginLeftProperty, value);
			}
		}

		public double PageMarginRight
		{
			get
			{
				return (double)this.GetValue(PageMarginRightProperty);
			}
			set
			{
				this.SetValue(PageMarginRightProperty, value);
			}
		}

		public double PageMarginBottom
		{
			get
			{
				return (double)GetValue(PageMarginBottomProperty);
			}
			set
			{
				SetValue(PageMarginBottomProperty, value);
			}
		}

		public PageOrientation PageOrientation
		{
			get
			{
				return (PageOrientation)GetValue(PageOrientationProperty);
			}
			set
			{
				SetValue(PageOrientationProperty, value);
			}
		}

		public bool IsContinuous
		{
			get
			{
				return (bool)GetValue(IsContinuousProperty);
			}
			set
			{
				SetValue(IsContinuousProperty, value);
			}
		}
		#endregion

		/// <summary>
		/// Sets the property, which runs PageOrientationPropertyChanged when the value changes.
		/// </summary>
		private void rbPortrait_Checked(object sender, RoutedEventArgs e)
		{
			PageOrientation = PageOrientation.Portrait;
		}

		private void rbLandscape_Checked(object sender, RoutedEventArgs e)
		{
			PageOrientation = PageOrientation.Landscape;
		}
	}
}
