/*
 * Edits a subject's biographical record in a modal window. The constructor builds the sex and
 * marital type providers from the current profile. SetSubject then either fills the form from an
 * existing SubjectProvider or enters new mode, with a prompt in the ID box and a birth date twenty
 * years back. Accepting, by button or Return, creates the subject from the typed ID when none is
 * loaded, copies the fields back into it and calls the caller's ModalDialogDelegate; Cancel only
 * forwards to that delegate. The prompt text doubles as the marker that disables Accept, and combo
 * keyboard handlers move focus in a fixed order after a short delay.
 */
using CPSProUI.Controls;
using CPSProUI.i18n;
using CPSProUI.Providers;
using CPSProUI.WindowControls;
using Prinonia.Core;
using Prinonia.Core.Config;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Threading;

namespace CPSProUI
{
    /// <summary>
    /// Interaction logic for BioEditorWindow.xaml
    /// </summary>
    public partial class BioEditorWindow : FusionWindow
    {
        /// <summary>
        /// Translated prompt shown in txtID in new mode. It is also the sentinel every ID handler
        /// checks: the comparisons ignore case, so any text that differs from it only in casing
        /// still counts as the prompt and keeps Accept disabled.
        /// </summary>
        private string NEW_SUBJECT_PROMPT = I18n.tr("cpsproi18n_bioeditorwin__enter_subject_id");
        /// <summary>
        /// Registered without default metadata, so the list is null until the constructor assigns
        /// it; being a dependency property lets the XAML bind to it.
        /// </summary>
        public static DependencyProperty AutoCompleteCountryListProperty = DependencyProperty.Register("AutoCompleteCountryList", typeof(ObservableCollection<string>), typeof(BioEditorWindow));

        /// <summary>
        /// Receives the accept and cancel outcome; when null, both buttons still run their own
        /// logic but report to no one.
        /// </summary>
        private ModalDialogDelegate m_AcceptCancelDelegate;
        /// <summary>
        /// Stays null in new mode until AcceptSubject creates the subject, and is set back to null
        /// when the window is closing.
        /// </summary>
        private SubjectProvider m_subjectProvider;
        /// <summary>
        /// Built from the current profile and shared by both type providers and by the
        /// AddressProvider that AcceptSubject builds.
        /// </summary>
        private readonly InformationTypes _informationTypes;
        private readonly SexTypesProvider _sexTypesProvider;
        private readonly MaritalTypesProvider _maritalTypesProvider;

        public BioEditorWindow(object contentSubject, UserProfileManager profileManager, ModalDialogDelegate acceptCancelDelegate)
        {
            // The providers are created and filled before InitializeComponent, so they already
            // hold their types when SetSubject converts stored values with them below.
            _informationTypes = new InformationTypes(profileManager.CurrentProfile);
            _sexTypesProvider = new SexTypesProvider(_informationTypes);
            _sexTypesProvider.FillTypes();

            _maritalTypesProvider = new MaritalTypesProvider(_informationTypes);
            _maritalTypesProvider.FillTypes();

            InitializeComponent();

            m_AcceptCancelDelegate = acceptCancelDelegate;

            // A non-null argument of any other type skips SetSubject entirely, leaving the form
            // without the new-mode prompt and with Accept in its XAML state.
            if (contentSubject == null || contentSubject is SubjectProvider)
            {
                SetSubject((SubjectProvider)contentSubject);
            }

            FontFamily = Application.Current.MainWindow.FontFamily;
            FontSize = Application.Current.MainWindow.FontSize;

            AutoCompleteCountryList = new ObservableCollection<string>();
            AutoCompleteCountryList.Add("United States");
            AutoCompleteCountryList.Add("France");
            AutoCompleteCountryList.Add("Ireland");
            AutoCompleteCountryList.Add("Romania");
            AutoCompleteCountryList.Add("Russia");
            AutoCompleteCountryList.Add("United Kingdom");
            AutoCompleteCountryList.Add("United Arab Emirates");
            AutoCompleteCountryList.Add("Israel");
            AutoCompleteCountryList.Add("Spain");
            AutoCompleteCountryList.Add("Mexico");
            AutoCompleteCountryList.Add("Canada");
            AutoCompleteCountryList.Add("Korea");
            AutoCompleteCountryList.Add("Cuba");
        }

        /// <summary>
        /// Read this before the window closes: Window_Closing clears the backing field, after which
        /// it returns null.
        /// </summary>
        public SubjectProvider Subject
        {
            get
            {
                return m_subjectProvider;
            }
        }

        public ObservableCollection<string> AutoCompleteCountryList
        {
            get
            {
                return (ObservableCollection<string>)GetValue(AutoCompleteCountryListProperty);
            }
            set
            {
                SetValue(AutoCompleteCountryListProperty, value);
            }
        }

        public SexTypesProvider SexTypesProvider
        {
            get
            {
                return _sexTypesProvider;
            }
        }

        public MaritalTypesProvider MaritalTypesProvider
        {
            get
            {
                return _maritalTypesProvider;
            }
        }


        /// <summary>
        /// Two modes. Null, SubjectProvider.Empty or a provider without a Subject selects new mode,
        /// which writes the prompt and a default birth date but leaves m_subjectProvider untouched,
        /// so AcceptSubject later creates the subject from the typed ID. Otherwise the provider is
        /// kept and its values are copied into the controls.
        /// </summary>
        public void SetSubject(SubjectProvider subjectProvider)
        {
            if (subjectProvider == null || subjectProvider == SubjectProvider.Empty || subjectProvider.Subject == null)
            {
                //New Mode
                txtID.Text = NEW_SUBJECT_PROMPT;
                DateTime baseDate = DateTime.Now;
                // Same month and day, twenty years earlier: year Y becomes Y − 20.
                baseDate = new DateTime(baseDate.Year - 20, baseDate.Month, baseDate.Day);
                dtpDOB.SelectedDate = baseDate;

                return;
            }

            m_subjectProvider = subjectProvider;
            txtID.Text = m_subjectProvider.ID;
            txtSSN.Text = m_subjectProvider.SSN;
            txtFirstName.Text = m_subjectProvider.FirstName;
            txtMiddleName.Text = m_subjectProvider.MiddleName;
            txtLastName.Text = m_subjectProvider.LastName;

            // Convert maps the stored Sex and MaritalStatus values to the matching combo item, the
            // same form AcceptSubject reads back through UIHelpers.GetComboBoxSelectedValue.
            cmbSex.SelectedItem = _sexTypesProvider.Convert(m_subjectProvider.Sex, typeof(object), null, null);
            cmbMaritalStatus.SelectedItem = _maritalTypesProvider.Convert(m_subjectProvider.MaritalStatus, typeof(object), null, null);

            if (m_subjectProvider.DateOfBirth == null)
            {
                DateTime now = DateTime.Now;
                // Goes back 20 × 356 = 7120 days from the current moment, time of day included.
                now = now.Subtract(new TimeSpan(20 * 356, 0, 0, 0));
                dtpDOB.SelectedDate = now;
            }
            else
            {
                dtpDOB.SelectedDate = m_subjectProvider.DateOfBirth;
            }

            // Only non-null values overwrite a control, so a missing value leaves whatever the
            // control already shows. Just the first entry of each list is edited, and
            // AcceptSubject writes back a one-item list, which replaces any further entries.
            if (m_subjectProvider.FirstEthnicity != null)
            {
                cmbEthnicity.Text = m_subjectProvider.FirstEthnicity;
            }

            if (m_subjectProvider.FirstEducation != null)
            {
                cmbEducation.Text = m_subjectProvider.FirstEducation;
            }

            if (m_subjectProvider.FirstCitizenship != null)
            {
                txtCitizenship.Text = m_subjectProvider.FirstCitizenship;
            }

            if (m_subjectProvider.FirstPhoneNumber != null)
            {
                txtPhone.Text = m_subjectProvider.FirstPhoneNumber;
            }

            if (m_subjectProvider.FirstEmail != null)
            {
                txtEmail.Text = m_subjectProvider.FirstEmail;
            }

            AddressProvider firstAddress = m_subjectProvider.FirstAddress;
            if (firstAddress != null)
            {
                txtStreet.Text = firstAddress.Street;
                txtCity.Text = firstAddress.City;
                txtState.Text = firstAddress.State;
                txtZipcode.Text = firstAddress.Zip;
                txtCountry.Text = firstAddress.Country;
            }
        }
        #region Handlers
        /// <summary>
        /// Shared by the Accept button, root Return and text-box Return. Nothing is sent to the
        /// delegate when creating a new subject fails.
        /// </summary>
        private void AcceptSubject(RoutedEventArgs rea)
        {
            
            // New mode: the subject is only created here, on accept, using whatever ID text the
            // user typed.
            if (m_subjectProvider == null || m_subjectProvider == SubjectProvider.Empty)
            {
                try
                {
                    SubjectProvider subject = SubjectProvider.CreateNewSubject(txtID.Text, false);
                    m_subjectProvider = subject;
                }
                catch (Exception)
                {
                    // Any exception from CreateNewSubject is reported as a duplicate ID. The early
                    // return leaves the window open, with m_subjectProvider still null, so the
                    // user can change the ID and accept again.
                    NavigationManager.ShowError(I18n.tr("cpsproi18n_bioeditorwin__subject_with_id_already_exists")
                        ,I18n.tr("cpsproi18n_bioeditorwin__subject_exists"));
                    return;
                }
                
            }

            if (m_subjectProvider != null)
            {
                // Focus moves to Accept before any value is read, taking it off whichever editor
                // held it.
                btnAccept.Focus();
                m_subjectProvider.SSN = txtSSN.Text;
                m_subjectProvider.FirstName = txtFirstName.Text;
                m_subjectProvider.MiddleName = txtMiddleName.Text;
                m_subjectProvider.LastName = txtLastName.Text;
                m_subjectProvider.Sex = UIHelpers.GetComboBoxSelectedValue(cmbSex);
                m_subjectProvider.MaritalStatus = UIHelpers.GetComboBoxSelectedValue(cmbMaritalStatus);

                // SelectedDate is the starting value. The picker's text is then parsed with the
                // current culture, and a result that differs and is not DateTime's default
                // replaces it. If parsing throws, SelectedDate stays.
                m_subjectProvider.DateOfBirth = dtpDOB.SelectedDate;
                try
                {
                    DateTime newDateOfBirth = DateTime.Parse(dtpDOB.Text);

                    if (newDateOfBirth != m_subjectProvider.DateOfBirth) {
                        if (newDateOfBirth != default(DateTime))
                        {
                            m_subjectProvider.DateOfBirth = newDateOfBirth;
                        }
                    }
                }
                catch (Exception)
                {
                    
                }

                // Each list becomes exactly one item holding the control's text, even when that
                // text is empty, so previous entries are discarded.
                m_subjectProvider.Educations = new List<string>(new string[] { cmbEducation.Text });
                m_subjectProvider.Ethnicities = new List<string>(new string[] { cmbEthnicity.Text });
                m_subjectProvider.Citizenships = new List<string>(new string[] { txtCitizenship.Text });
                m_subjectProvider.PhoneNumbers = new List<string>(new string[] { txtPhone.Text });
                m_subjectProvider.Emails = new List<string>(new string[] { txtEmail.Text });

                // A fresh AddressProvider replaces all stored street addresses with the single
                // address typed in the form.
                List<AddressProvider> addresses = new List<AddressProvider>();
                var addressProvider = new AddressProvider(_informationTypes);
                addressProvider.Street = txtStreet.Text;
                addressProvider.City = txtCity.Text;
                addressProvider.State = txtState.Text;
                addressProvider.Zip = txtZipcode.Text;
                addressProvider.Country = txtCountry.Text;
                addresses.Add(addressProvider);
                m_subjectProvider.StreetAddresses = addresses;
            }

            // Called after the fields are written, so the delegate sees the updated subject
            // through Subject.
            if (m_AcceptCancelDelegate != null)
            {
                m_AcceptCancelDelegate.HandleAccept(this, rea);
            }
        }
        #endregion

        #region Event Handlers
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Drops the reference on every close, whether after accept, cancel or the close
            // button.
            m_subjectProvider = null;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // An existing subject keeps its ID read-only; only new mode lets the ID be typed.
            if (m_subjectProvider != null)
            {
                txtID.IsEnabled = false;
            }

            // A one-shot timer: after 500 ms it focuses the ID box when it is editable, otherwise
            // SSN, and then stops itself.
            DispatcherTimer dt = new DispatcherTimer();
            dt.Interval = new TimeSpan(0, 0, 0, 0, 500);
            dt.Tick += (s, ea) =>
            {
                if (txtID.IsEnabled)
                {
                    txtID.Focus();
                }
                else
                {
                    txtSSN.Focus();
                }
                dt.Stop();
            };
            dt.Start();
        }

        private void root_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a single click starts a drag, so double clicks do not move the window.
            if (e.ClickCount == 1)
            {
                Window.GetWindow(this).DragMove();
            }
        }

        private void btnMainMenuClose_Click(object sender, RoutedEventArgs e)
        {
            // Closes without calling the delegate, unlike the Cancel button.
            Close();
        }

        private void btnAccept_Click(object sender, RoutedEventArgs e)
        {
            AcceptSubject(e);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel only notifies the delegate and does not close the window itself.
            if (m_AcceptCancelDelegate != null)
            {
                m_AcceptCancelDelegate.HandleCancel(this, e);
            }
        }

        private void root_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            Log.Debug("Key", "BioEditDialog KeyDown");
            // Return anywhere in the window accepts, but only while Accept is enabled, which also
            // stops the ID prompt from being submitted, and no combo drop-down is open.
            if (e.Key == Key.Return && btnAccept.IsEnabled
                && !(cmbSex.IsDropDownOpen || cmbMaritalStatus.IsDropDownOpen
                     || cmbEducation.IsDropDownOpen || cmbEthnicity.IsDropDownOpen))
            {
                AcceptSubject(e);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Characters rejected by txtID_TextChanged, together with '.'.
        /// </summary>
        private char[] _invalidFileNameChars = Path.GetInvalidFileNameChars();
        private char[] _invalidPathChars = Path.GetInvalidPathChars();
        private KeyConverter _keyConverter = new KeyConverter();

        private void txtID_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Accept is enabled exactly when the ID differs from the prompt, ignoring case.
            btnAccept.IsEnabled = String.Compare(txtID.Text, NEW_SUBJECT_PROMPT, true) != 0;
            if (String.Compare(txtID.Text, NEW_SUBJECT_PROMPT, true) == 0)
            {
                return;
            }

            if (e.Changes.Count > 0)
            {
                foreach (var change in e.Changes)
                {
                    if (change.AddedLength > 0)
                    {
                        // The inserted run is read from its offset in the new text. If any
                        // character in it is rejected, the whole run is removed, not just that
                        // character: pasting "a.b" removes all three. The caret is then put back
                        // at the position saved before the removal, since assigning Text moves it.
                        string newText = txtID.Text.Substring(change.Offset, change.AddedLength);
                        for(int i = 0; i < newText.Length; i++)
                        {
                            char c = newText[i];
                            if (c == '.' || _invalidFileNameChars.Contains(c) || _invalidPathChars.Contains(c))
                            {
                                int cursorPos = txtID.SelectionStart;
                                txtID.Text = txtID.Text.Remove(change.Offset, change.AddedLength);
                                txtID.SelectionStart = cursorPos;
                                break;
                            }
                        }
                    }
                }
            }
        }

        private void txtID_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selecting the whole prompt means the first keystroke replaces it rather than
            // appending to it.
            if (String.Compare(txtID.Text, NEW_SUBJECT_PROMPT, true) == 0)
            {
                txtID.SelectAll();
            }
        }

        private void txtID_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // While the prompt is shown, any click or arrow that would shrink the selection
            // re-selects it all, so the prompt cannot be partly edited.
            if (String.Compare(txtID.Text, NEW_SUBJECT_PROMPT, true) == 0
                && txtID.SelectionLength != NEW_SUBJECT_PROMPT.Length)
            {
                txtID.SelectAll();
            }
        }
        #endregion

        #region using keys to select tab through combo boxes and hit enter to escape
        private void cmbSex_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The combo GotKeyboardFocus handlers all pass straight to the shared
            // UIHelpers.AttemptComboBoxAutoDrop.
            UIHelpers.AttemptComboBoxAutoDrop(sender, e);
        }

        private void cmbMaritalStatus_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            UIHelpers.AttemptComboBoxAutoDrop(sender, e);
        }

        private void cmbEducation_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            UIHelpers.AttemptComboBoxAutoDrop(sender, e);
        }

        private void cmbEthnicity_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            UIHelpers.AttemptComboBoxAutoDrop(sender, e);
        }

        private void cmbCitizenship_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            UIHelpers.AttemptComboBoxAutoDrop(sender, e);
        }

        /// <summary>
        /// Capture the tab and enter keys as they are pressed while dropdown is open
        /// that way it will skip to the next box intentionally
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbSex_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // When tab is clicked we want it to select the value and move to the next
            // Adding in a small delay to prevent it from opening up the next one and just tabbing through
            if (e.Key == Key.Tab)
            {
                // Tab closes the drop-down and is marked handled, so normal tab navigation does
                // not happen; the queued action moves focus instead.
                cmbSex.IsDropDownOpen = false;
                e.Handled = true;
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // The queued action runs on the UI thread, so the window does not respond
                    // during the 183 ms sleep; focus then moves to cmbMaritalStatus.
                    Thread.Sleep(183);
                    cmbMaritalStatus.Focus();
                }));
            }

            // We need this to prevent it from only selecting the menu
            // It should select the menu item then go to the next combobox
            else if (e.Key == Key.Enter || Key.Return == e.Key)
            {
                // Enter is left unhandled, so the combo processes it first; the queued action then
                // moves focus on after the same 183 ms wait.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Thread.Sleep(183);
                    cmbMaritalStatus.Focus();
                }));
            }
        }

        private void cmbMaritalStatus_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Same as above comment
            if (e.Key == Key.Tab)
            {
                // Same pattern as cmbSex: Tab or Enter moves focus on to cmbEducation.
                cmbMaritalStatus.IsDropDownOpen = false;
                e.Handled = true;
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Thread.Sleep(183);
                    cmbEducation.Focus();
                }));
            }

            // Same as above comment
            else if (e.Key == Key.Enter || Key.Return == e.Key)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Thread.Sleep(183);
                    cmbEducation.Focus();
                }));
            }
        }

        private void cmbEducation_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Same as above comment
            if (e.Key == Key.Tab)
            {
                // Same pattern: focus moves on to cmbEthnicity.
                cmbEducation.IsDropDownOpen = false;
                e.Handled = true;
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Thread.Sleep(183);
                    cmbEthnicity.Focus();
                }));
            }

            // Same as above comment
            else if (e.Key == Key.Enter || Key.Return == e.Key)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Thread.Sleep(183);
                    cmbEthnicity.Focus();
                }));
            }
        }

        private void cmbEthnicity_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Same as above comment
            if (e.Key == Key.Tab)
            {
                // Last combo in the chain: focus leaves the combos for txtCitizenship.
                cmbEthnicity.IsDropDownOpen = false;
                e.Handled = true;
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Thread.Sleep(183);
                    txtCitizenship.Focus();
                }));
            }

            // Same as above comment
            else if (e.Key == Key.Enter || Key.Return == e.Key)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Thread.Sleep(183);
                    txtCitizenship.Focus();
                }));
            }
        }

        private void GeneralTexbox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter or Return accepts only while Accept is enabled, which txtID_TextChanged ties
            // to the ID no longer being the prompt.
            if (Key.Enter == e.Key || Key.Return == e.Key)
            {
                if (btnAccept.IsEnabled)
                {
                    AcceptSubject(e);
                }
            }
        }
        #endregion

        private void Image_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {

        }
    }
}
