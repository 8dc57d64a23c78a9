/*
 * A devices preferences page that passes the profile manager to its base panel and keeps the
 * recording device provider it was given. When not in design mode a provider is required, and the
 * designer-only constructor passes nulls. When a combo box receives keyboard focus, it is handed
 * to a shared helper that may open its drop-down.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Prinonia.Core;
using CPSProUI.Providers;
using System.Windows.Input;

namespace CPSProUI.Controls
{
	/// <summary>
	/// Interaction logic for DevicesPreferencesPanel.xaml
	/// </summary>
	public partial class DevicesPreferencesPanel : PreferencesPanelBase
	{
		[Obsolete("This constructor is only available for WPF designer support. Do not use at runtime (it will throw an exception)")]
		public DevicesPreferencesPanel() : this(null, null)
		{
		}

		public DevicesPreferencesPanel(UserProfileManager profileManager, RecordingDeviceProvider recordingDeviceProvider)
			: base(profileManager)
		{
			// The null check runs after the base constructor, and it is skipped in the designer so
			// that the parameterless form can load there.
			if (recordingDeviceProvider == null &&
				!DesignerProperties.GetIsInDesignMode(this)
			)
			{
				throw new ArgumentNullException(nameof(recordingDeviceProvider));
			}
			RecordingDeviceProvider = recordingDeviceProvider;

			// Set before InitializeComponent, so XAML that refers to RecordingDeviceProvider finds
			// it already assigned.
			this.InitializeComponent();
		}

		public RecordingDeviceProvider RecordingDeviceProvider
		{
			get;
		}
		private void cboRecordingDevice_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			UIHelpers.AttemptComboBoxAutoDrop(sender, e);
		}
	}
}
