/*
 * Holds a recording name as a dependency property. A change callback keeps the read-only
 * HasRecordingName flag in step with it, so bindings can react to whether a usable name has been
 * entered.
 */
namespace CPSProUI.DialogControls
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	
	/// <summary>
	/// Interaction logic for RawDataRecordingOptions.xaml
	/// </summary>
	public partial class RawDataRecordingOptions : UserControl
	{
		public static readonly DependencyProperty RecordingNameProperty =
			DependencyProperty.Register("RecordingName", typeof(string), typeof(RawDataRecordingOptions), new UIPropertyMetadata(null, RecordingNamePropertyChanged));
		/// <summary>
		/// Registered read-only, so only code holding this key can change the flag; here that is
		/// the protected setter. Bindings read the flag through HasRecordingNameProperty.
		/// </summary>
		protected static readonly DependencyPropertyKey HasRecordingNamePropertyKey =
			DependencyProperty.RegisterReadOnly("HasRecordingName", typeof(bool), typeof(RawDataRecordingOptions), new UIPropertyMetadata(false));

		public static readonly DependencyProperty HasRecordingNameProperty =
			HasRecordingNamePropertyKey.DependencyProperty;

		public RawDataRecordingOptions()
		{
			InitializeComponent();
		}

		public string RecordingName
		{
			get { return (string)GetValue(RecordingNameProperty); }
			set { SetValue(RecordingNameProperty, value); }
		}

		private static void RecordingNamePropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			// Whitespace counts as no name: null or "  " gives false, while "Run 1" gives true.
			if(o is RawDataRecordingOptions)
			{
				((RawDataRecordingOptions)o).HasRecordingName = !String.IsNullOrWhiteSpace((string)e.NewValue);
			}
		}

		public bool HasRecordingName
		{
			get { return (bool)GetValue(HasRecordingNameProperty); }
			protected set { SetValue(HasRecordingNamePropertyKey, value); }
		}

		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			
		}
	}
}
