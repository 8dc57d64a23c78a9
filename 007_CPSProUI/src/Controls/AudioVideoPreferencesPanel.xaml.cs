using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Collections.Generic;

using Prinonia.AudioRecording;
using Prinonia.Controls;
using Prinonia.Core;
using Prinonia.Core.Config;

using CPSProUI.i18n;
using CPSProUI.Providers;

using NLog;

namespace CPSProUI.Controls
{
  /// <summary>
  /// Interaction logic for AudioVideoPreferencesPanel.xaml.
  /// </summary>
  public partial class AudioVideoPreferencesPanel : PreferencesPanelBase
  {
    // The underlying DP for the UIReady property.
    private static readonly DependencyPropertyKey IsUIReadyPropertyKey =
        DependencyProperty.RegisterReadOnly("IsUIReady", typeof(bool),
        typeof(AudioVideoPreferencesPanel), new PropertyMetadata(false));

    /// <summary>
    /// Public read-only handle to the property; only this class holds the key and can set the
    /// value.
    /// </summary>
    public static readonly DependencyProperty IsUIReadyProperty = IsUIReadyPropertyKey.DependencyProperty;

    #region private dependency properties, fields

    #endregion private dependency properties, fields

    #region constructor(s), destructor

    /// <summary>
    /// Passes a null profile manager to the base, so this overload is only for the designer.
    /// </summary>
    [Obsolete("This constructor is only available for WPF designer support. Do not use at runtime (it will throw an exception)")]
    public AudioVideoPreferencesPanel() : this(null)
    {
    }

    public AudioVideoPreferencesPanel(UserProfileManager profileManager) : base(profileManager)
    {
      // Must run first, because the named combo boxes below come from the XAML.
      InitializeComponent();

      // Created before CreateAudioRecordingCodecProperty, which uses this instance as the codec
      // combo's ItemsSource and fills it later.
      AvailableCodecs = new ObservableCollection<AudioRecordingCodecInfo>();

      // Populate the "automatic recording mode" combo box
      IConfigNode node = ActiveConfigProvider.Instance.GetNode("audio-video.automatic-recording-mode");
      CreateEnumeratedProperty(cboRecording, node);

      // Populate the "chart synchronized replay mode" combo box
      node = ActiveConfigProvider.Instance.GetNode("audio-video.chart-synchronized-replay-mode");
      CreateEnumeratedProperty(cboSynchReplay, node);

      node = ActiveConfigProvider.Instance.GetNode("audio-video.audio-recording-device");
      CreateAudioRecordingDeviceProperty(cboAudioDevices, node);

      node = ActiveConfigProvider.Instance.GetNode("audio-video.audio-recording-codec");
      CreateAudioRecordingCodecProperty(cboAudioCodecs, node);
    }

    /// <summary>
    /// Gets the value that indicates if the UI is ready
    /// </summary>
    public bool IsUIReady
    {
      get { return (bool)GetValue(IsUIReadyProperty); }
      private set { SetValue(IsUIReadyPropertyKey, value); }
    }

    /// <summary>
    /// Gets the collection of codecs available on this machine.
    /// </summary>
    public ObservableCollection<AudioRecordingCodecInfo> AvailableCodecs { get; private set; }

    /// <summary>
    ///  Create an property editor that is based on the "enumerated" type of config node.  The
    ///  source node must be specified in order to create a type-appropriate UI element.
    /// </summary>
    private UIElement CreateEnumeratedProperty(ComboBox combobox, IConfigNode node)
    {
      // SelectedValue is read from Tag, so the combo box exchanges the internal choice string with
      // the node, not the translated label.
      combobox.SelectedValuePath = "Tag";

      for (int i = 0; i < node.ChoicesCount; i++)
      {
        string choice = node.GetChoice(i);

        ComboBoxItem cbi = new ComboBoxItem();

        // The i18n tag will be based on the node path as well as the choice value.
        string labelString = I18n.tr(preferenceRersourcesBase + node.GetNodePath() + "." + choice.ToLower()) ?? choice;
        cbi.Content = labelString;

        // The Tag property will be the "internal" value of the configuration node; this may differ from the Content,
        // above, which is the UI label.  By displaying the "internal" value it is possible that support personnel
        // could more easily ask users to adjust the configuration parameter should the UE language not be English.
        cbi.Tag = choice;
        cbi.Focusable = false;

        combobox.Items.Add(cbi);

        // The match is case-insensitive. If no choice matches, SelectedIndex keeps its default of
        // -1 and nothing is selected.
        if (string.Compare(((string)node.Value), choice, true) == 0)
        {
          combobox.SelectedIndex = i;
        }
      }

      // Bound only after all items are added, so the node's current value can resolve to an
      // existing item.
      Binding binding = new Binding("Value");
      binding.Source = node;
      binding.Mode = BindingMode.TwoWay;
      binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
      combobox.SetBinding(ComboBox.SelectedValueProperty, binding);

      // FindResource throws if no "ComboBox" style is in scope.
      combobox.Style = (Style)FindResource("ComboBox");

      combobox.Margin = new System.Windows.Thickness(0, 3, 3, 0);

      combobox.GotKeyboardFocus += combobox_GotKeyboardFocus;

      return combobox;
    }

    /// <summary>
    /// Content and Tag are both the device name, so the node stores the device name. If enumeration
    /// throws, the error is logged and the combo box is left unbound.
    /// </summary>
    private UIElement CreateAudioRecordingDeviceProperty(ComboBox combobox, IConfigNode node)
    {
      combobox.Margin = new System.Windows.Thickness(0, 3, 3, 0);

      combobox.GotKeyboardFocus += combobox_GotKeyboardFocus;

      try
      {
        AudioRecorderViewModel recorder = new AudioRecorderViewModel();
        foreach (AudioRecordingDeviceInfo info in recorder.AvailableDevices)
        {
          ComboBoxItem cbi = new ComboBoxItem();
          cbi.Content = info.DeviceName;
          cbi.Tag = info.DeviceName;
          cbi.Focusable = false;
          combobox.Items.Add(cbi);
        }

        combobox.SelectedValuePath = "Tag";

        Binding binding = new Binding("Value");
        binding.Source = node;
        binding.Mode = BindingMode.TwoWay;
        binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
        combobox.SetBinding(ComboBox.SelectedValueProperty, binding);
      }
      catch(Exception ex)
      {
        CPSProUI.Log.LogError("An error occured while attempting to populate comboboxes with audio recording devices and codecs information in the Preferences panel.", ex);
      }

      return combobox;
    }

    private UIElement CreateAudioRecordingCodecProperty(ComboBox combobox, IConfigNode node)
    {
      combobox.Margin = new System.Windows.Thickness(0, 3, 3, 0);

      combobox.GotKeyboardFocus += combobox_GotKeyboardFocus;

      combobox.ItemsSource = AvailableCodecs;
      combobox.FontFamily = Application.Current.MainWindow.FontFamily;
      combobox.FontSize = Application.Current.MainWindow.FontSize;

      // Captured on the calling thread, which is the UI thread during construction, so the
      // continuation can touch the combo box and AvailableCodecs.
      TaskScheduler uiScheduler = TaskScheduler.FromCurrentSynchronizationContext();
      // Created cold: it starts only after the continuation is attached below.
      Task<IList<AudioRecordingCodecInfo>> getAvailableCodecsAsyncTask = new Task<IList<AudioRecordingCodecInfo>>(() => AudioRecordingCodecInfo.GetAvailableCodecs());
      getAvailableCodecsAsyncTask.ContinueWith(codecs => {

        // On a fault the toast is shown, and the Result access further down then throws. That
        // exception is caught and logged, and the finally block still runs.
        if (getAvailableCodecsAsyncTask.Status == TaskStatus.Faulted)
        {
          NavigationManager.ShowToast(I18n.tr("cpsproi18n_toast_audiorecording_error_loading_codecs", getAvailableCodecsAsyncTask.Exception.InnerException.Message), NotificationType.Error, true);
        }

        // this ensures that we don't access 'combobox' when the UI is already torn down
        if (!Dispatcher.HasShutdownStarted)
        {
          try
          {
            int addedItems = 0;

            // Sorted by ascending KBps, keeping only mono codecs below 45 kHz. For example, 44.1
            // kHz mono is kept and 48 kHz is dropped.
            foreach (AudioRecordingCodecInfo codec in getAvailableCodecsAsyncTask.Result.OrderBy(c => c.KBps))
            {
              if (codec.IsStereo == false && codec.KHz < 45)
              {
                AvailableCodecs.Add(codec);
                addedItems += 1;
              }
            }

            // The node stores the codec's Name. Binding after the list is filled lets the stored
            // name select its item.
            combobox.SelectedValuePath = "Name";

            Binding binding = new Binding("Value");
            binding.Source = node;
            binding.Mode = BindingMode.TwoWay;
            binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            combobox.SetBinding(ComboBox.SelectedValueProperty, binding);
          }
          catch (Exception ex)
          {
            CPSProUI.Log.LogError("An error occured while attempting to populate comboboxes with audio recording devices and codecs information in the Preferences panel.", ex);
          }
          finally
          {
            // Set even when loading failed, but only when the UI was not being torn down.
            IsUIReady = true;
          }
        }

      }, uiScheduler);

      getAvailableCodecsAsyncTask.Start();

      return combobox;
    }

    private void combobox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
      UIHelpers.AttemptComboBoxAutoDrop(sender, e);
    }

    #endregion constructor(s), destructor
  }
}
