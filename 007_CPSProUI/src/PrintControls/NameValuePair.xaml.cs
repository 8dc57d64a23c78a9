namespace CPSProUI.PrintControls
{
	using System;
	using System.Windows;
	using System.Windows.Controls;

	/// <summary>
	/// Interaction logic for NameValuePair.xaml
	/// </summary>
	public partial class NameValuePair : UserControl
	{
		/// <summary>
		/// Builds the labelled value pair used on printed pages; the label and value are shown side
		/// by side.
		/// </summary>
		public NameValuePair()
		{
			InitializeComponent();
		}

		public NameValuePair(string label, string value)
			: this()
		{
			this.Label = label;
			this.Value = value;
		}

		public string Label
		{
			get { return (string)this.GetValue(LabelProperty); }
			set { this.SetValue(LabelProperty, value); }
		}

		/// <summary>
		/// On Label Property of this control changed, ensure the string of this prpoerty ends with a ":"
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public static void OnLabelPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			var theControl = sender as NameValuePair;
			if (null == theControl)
				return;

			var newString = e.NewValue as string;
			if (null == newString)
			{
				// Setting the label here re-enters this callback with an empty string, which then
				// gets a trailing colon appended, so a null label displays as ":".
				theControl.Label = string.Empty;
				return;
			}
			
			// Appending the colon re-enters this callback once; the new value already ends with
			// ":", so the recursion stops there.
			if (!newString.EndsWith(":"))
				theControl.Label = string.Format("{0}:", newString);
		}

		/// <summary>
		/// The default "Label" has no colon because no change callback runs for a default value, so
		/// an unset label displays without one.
		/// </summary>
		public static DependencyProperty LabelProperty = DependencyProperty.RegisterAttached("Label", typeof(string), typeof(NameValuePair),
			new PropertyMetadata("Label", new PropertyChangedCallback(OnLabelPropertyChanged)));



		public string Value
		{
			get { return (string)this.GetValue(ValueProperty); }
			set { this.SetValue(ValueProperty, value); }
		}

		/// <summary>
		/// On Value Property of this control changed, ensure a missing value is shown as "---- ----"
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public static void OnValuePropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			var theControl = sender as NameValuePair;
			if (null == theControl)
				return;

			var newString = e.NewValue as string;
			if (null == newString)
			{
				// Only null is replaced; an empty string is shown as an empty value, not as the
				// placeholder.
				theControl.Value = "---- ----";
			}
		}
		/// <summary>
		/// The placeholder default matches the one set in the callback, so an unset value and a
		/// null value display alike.
		/// </summary>
		public static DependencyProperty ValueProperty = DependencyProperty.RegisterAttached("Value", typeof(string), typeof(NameValuePair),
			new PropertyMetadata("---- ----", new PropertyChangedCallback(OnValuePropertyChanged)));
	}
}
