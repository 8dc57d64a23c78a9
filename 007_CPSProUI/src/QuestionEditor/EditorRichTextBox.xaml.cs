/*
 * A rich text editor for question text that takes its default font from the user profile
 * configuration and marks itself dirty, raising the bubbling RTBWasModified event, when its plain
 * text differs from Text. While it is focused and the profile allows, typing starts a
 * QuestionLibrary lookup; the callback goes through LookupResult to ShowMatchResults, which moves
 * to the UI thread and opens the MatchResults popup, and picking a match replaces the text. A
 * popup taken from the template holds toolbar controls (color swatches, a font combo box, a
 * save-to-library button) and opens on keyboard focus when the configuration allows. SaveToLibrary
 * is raised only after CommitEdit has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Markup;
using System.ComponentModel;

using Prinonia;
using Prinonia.Core.Config;
using Prinonia.Core;

using CPSProUI.QuestionEditor.Model;
using CPSProUI.Providers;

namespace CPSProUI.QuestionEditor
{
    /// <summary>
    /// Interaction logic for EditorRichTextBox.xaml
    /// </summary>
    public partial class EditorRichTextBox : RtbBase, IComponentConnector, IStyleConnector
    {
        /// <summary>
        /// Setting this color recolors the current selection through OnPropertyChanged; it defaults
        /// to black.
        /// </summary>
        public static readonly DependencyProperty SelectionColorProperty =
            DependencyProperty.Register("SelectionColor", typeof(Color), typeof(EditorRichTextBox), new UIPropertyMetadata(Colors.Black));

        /// <summary>
        /// Raised each time IsDirty is assigned, whether it is set true or false.
        /// </summary>
        public static readonly RoutedEvent NotifyRTBWasModifiedEvent =
            EventManager.RegisterRoutedEvent("RTBWasModified", RoutingStrategy.Bubble,
                                             typeof(RoutedEventHandler),
                                             typeof(EditorRichTextBox)
                                             );

        /// <summary>
        /// Bubbling event raised by RaiseSaveToLibraryEvent after CommitEdit, so handlers see
        /// committed content.
        /// </summary>
        public static readonly RoutedEvent SaveToLibraryEvent =
            EventManager.RegisterRoutedEvent("SaveToLibrary", RoutingStrategy.Bubble,
                                             typeof(RoutedEventHandler),
                                             typeof(EditorRichTextBox)
                                             );

        /// <summary>
        /// Created once in the constructor and reused for every lookup result.
        /// </summary>
        private MatchResults _matchResults;
        
        // store the popup as a member
        Popup _toolbarPopup;

        bool m_isDirty;



        /// Used to parse the configuration option default question editor data and produce a font 
        /// object and a parseable XAML typeface and point size
        Regex rexFontString = new Regex(@"(?<value>[0-9]+)(?<decimals>[,.][0-9]+)?\s*pt",
            RegexOptions.Compiled | RegexOptions.IgnoreCase );


        /// <summary>
        /// Zero paramter constructor
        /// </summary>
        public EditorRichTextBox()
        {
            InitializeComponent();

            // The popup is limited to 120 high and placed against this editor; its MatchSelected
            // event copies the chosen question's text in.
            _matchResults = new MatchResults();
            _matchResults.MatchSelected += new RoutedEventHandler(_matchResults_MatchSelected);
            _matchResults.MaxHeight = 120;
            _matchResults.PlacementTarget = this;
        }

        /// <summary>
        /// MatchResults which will be displayed via a popup control when something
        /// wants to display the popup.
        /// </summary>
        public MatchResults MatchResults
        {
            get { return _matchResults; }
        }

        /// <summary>
        /// This event indicates that the editor view has been initialized
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Before reading the font setting, a node with the default "Segoe UI, 12pt" is added
            // to the current profile config if it is missing.
            IConfig cfg = Global.UserProfileManager.CurrentProfile.Config;
            if (cfg.GetNode("questions-sequences.default-editor-font") == null)
            {
                IConfigNode node = cfg.InsertNode("questions-sequences.default-editor-font", ConfigNodeValueType.String);
                node.Value = "Segoe UI, 12pt";
            }

            System.Drawing.Font fontObj = new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, 12);;

            /// get the typeface string, and if parsable produce a System.Drawing.Font object
            string typeface =   (string) ActiveConfigProvider.Instance.GetValue("questions-sequences_default-editor-font");
            string parseThis = typeface;

            try
            {

                // The regex keeps only the whole-number part of the size, so "Segoe UI, 12.5pt"
                // becomes "Segoe UI, 12pt" and "Arial, 10,5 pt" becomes "Arial, 10pt" before the
                // FontConverter parses it.
                parseThis = rexFontString.Replace(typeface, "$1pt");
                fontObj = (System.Drawing.Font)System.ComponentModel.TypeDescriptor.GetConverter(typeof(System.Drawing.Font)).ConvertFromString(parseThis);
            }
            catch (Exception e1)
            {
                // A value that still fails to parse makes initialization throw, and the message
                // carries both the raw and the rewritten string.
                throw new Exception("Error converting Question Editor RichTextBox font from \""
                    + typeface + "\" (processed to: \"" + parseThis + "\") to a font object." , e1 );
            }

                // The family name is taken in the current UI culture.
                this.FontFamily = new FontFamily(fontObj.FontFamily.GetName(System.Globalization.CultureInfo.CurrentUICulture.LCID));

                this.FontStyle = FontStyles.Normal;
                // Italic and bold are tested as separate bits of the GDI+ style, so "Bold, Italic"
                // sets both.
                if ((fontObj.Style & System.Drawing.FontStyle.Italic) != 0)
                    this.FontStyle = FontStyles.Italic;

                this.FontWeight = FontWeights.Normal;
                if ((fontObj.Style & System.Drawing.FontStyle.Bold) != 0)
                    this.FontWeight = FontWeights.Bold;

                // The point size is assigned as the FontSize number itself, so "12pt" gives
                // FontSize 12.
                this.FontSize = fontObj.SizeInPoints;


        }

        /// <summary>
        /// Looks up the toolbar popup in the applied template
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Becomes null if the template has no element named toolbarPopup; the focus handling
            // in OnPropertyChanged checks for that.
            _toolbarPopup = Template.FindName("toolbarPopup", this) as Popup;
        }

        /// <summary>
        /// Sets the color of the selected text
        /// </summary>
        public Color SelectionColor
        {
            get { return (Color)GetValue(SelectionColorProperty); }
            set { SetValue(SelectionColorProperty, value); }
        }


        /// <summary>
        /// The setter raises RTBWasModified on every assignment, even when the value does not
        /// change.
        /// </summary>
        public bool IsDirty
        {
            get { return m_isDirty; }
            set
            {
                m_isDirty = value; RaiseNotifyRTBWasModifiedEvent();
            }
        }

        /// <summary>
        /// Applies the selection color and shows or hides the toolbar popup
        /// when the keyboard focus changes
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            switch (e.Property.Name)
            {
                case "SelectionColor":
                    // Applies the new color as the foreground of whatever range is selected when
                    // SelectionColor changes.
                    TextRange tr = new TextRange(Selection.Start, Selection.End);
                    tr.ApplyPropertyValue(TextElement.ForegroundProperty, new SolidColorBrush((Color)e.NewValue));
                break;

                case "IsKeyboardFocused":
                    {
                        Popup popup = _toolbarPopup;
                        if (popup != null)
                        {
                            // Losing keyboard focus always closes the toolbar. Gaining it opens
                            // the toolbar only when ShowToolbarButton is true and the auto-show
                            // setting is true; a missing or non-boolean setting counts as true.
                            if ((bool)e.NewValue == false)
                            {
                                popup.IsOpen = false;
                            }
                            else if( this.ShowToolbarButton == true )
                            {
                                IConfigNode node = ActiveConfigProvider.Instance.GetNode("questions-sequences.auto-show-question-editor-toolbar-popup");
                                bool showPopup = true;

                                if (node != null && node.Value is bool)
                                    showPopup = (bool)node.Value;

                                if( showPopup == true )
                                    popup.IsOpen = showPopup;
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// This event is used to notify that data in the control has changed
        /// </summary>
        public event RoutedEventHandler RTBWasModified
        {
            add { AddHandler(EditorRichTextBox.NotifyRTBWasModifiedEvent, value); }
            remove { RemoveHandler(EditorRichTextBox.NotifyRTBWasModifiedEvent, value); }
        }

        /// <summary>
        /// Convenience method to raise the modified event
        /// </summary>
        void RaiseNotifyRTBWasModifiedEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(EditorRichTextBox.NotifyRTBWasModifiedEvent,
                                                               this);
            RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// This event is used when a question snippet is requested to be transferred the the
        /// question library.
        /// </summary>
        public event RoutedEventHandler SaveToLibrary
        {
            add { AddHandler(EditorRichTextBox.SaveToLibraryEvent, (System.Delegate)value); }
            remove { RemoveHandler(EditorRichTextBox.SaveToLibraryEvent, (System.Delegate)value); }
        }

        /// <summary>
        /// Convenience method to commit the edit and raise the save to library event
        /// </summary>
        void RaiseSaveToLibraryEvent()
        {
            CommitEdit();
            RoutedEventArgs newEventArgs = new RoutedEventArgs(EditorRichTextBox.SaveToLibraryEvent,
                                                               this);
            RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// Called when question match search has returned results, this implementation
        /// will show the popup match result list.
        /// </summary>
        /// <param name="matches"></param>
        public void ShowMatchResults(IList<Question> matches)
        {
            // Lookup callbacks may arrive off the UI thread; in that case the same call is queued
            // on the dispatcher and this invocation returns at once.
            if (!CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action<IList<Question>>(ShowMatchResults), matches);
                return;
            }

            if (matches.Count > 0)
            {
                _matchResults.ItemsSource = matches;
                _matchResults.MinWidth = this.ActualWidth;
                // The popup stays closed when the first match has exactly the current text, e.g.
                // when the user has already typed that question; its width is at least the
                // editor's width.
                _matchResults.IsOpen = (matches[0].Text != Text);
            }
            else
                _matchResults.IsOpen = false;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // The match popup sees each key first; a key it marks handled never reaches the base
            // editor.
            _matchResults.HandleKeyDown(e);

            if (e.Handled)
                return;

            base.OnPreviewKeyDown(e);
        }

        void _matchResults_MatchSelected(object sender, RoutedEventArgs e)
        {
            // Only plain text is copied here; CommitEdit copies the match's RTF if the popup is
            // still open with a selection.
            if (_matchResults.SelectedQuestion != null)
                Text = _matchResults.SelectedQuestion.Text;
        }


        public void CommitEdit()
        {

            // Pending edits are committed first; then, if the match popup is open with a
            // selection, the selected question's RTF replaces the whole content.
            if (IsDirty)
                CommitChanges();


            string result = string.Empty;

            if (_matchResults.IsOpen && _matchResults.SelectedQuestion != null)
            {
                result = _matchResults.SelectedQuestion.Rtf;
                SetContent(result);
            }

        }


        public object FontFaceComboBox
        {
            get;
            set;
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);

            // Dirty is set when the plain-text content differs from Text; nothing in this method
            // clears it.
            string contents = GetContent(DataFormats.Text);
            if (Text != contents)
                IsDirty = true; 
            
            // Lookups run only while the editor has focus and the profile enables auto-show, so
            // text set from code while unfocused starts no lookup.
            if( this.IsFocused && Global.UserProfileManager.CurrentProfile.Config.GetBoolean("questions-sequences.auto-show-question-library") )
                DoLibraryLookup(this, e);

        }


        void DoLibraryLookup(object sender, TextChangedEventArgs e)
        {
            // Changes reported with UndoAction.Clear start no lookup.
            if (e.UndoAction == UndoAction.Clear)
                return;

            EditorRichTextBox rtb = sender as EditorRichTextBox;

            // The editor is passed as the lookup state so LookupResult can send the results back
            // to the same instance.
            QuestionLibrary.DoLookup(rtb.GetContent(DataFormats.Text), rtb, new QuestionLibrary.LookupCompleted(LookupResult));
        }


        void LookupResult(Object param, IList<Question> results)
        {
            EditorRichTextBox rtb = param as EditorRichTextBox;
            rtb.ShowMatchResults(results);
        }

        #region EditorRichTextBoxCommands Handlers
        /// <summary>
        /// A swatch button carries its color as a SolidColorBrush background and the target editor
        /// in Tag; if either is missing or of another type, the click does nothing.
        /// </summary>
        void btnColorSwatch_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button == null)
                return;

            SolidColorBrush background = button.Background as SolidColorBrush;
            if (background == null)
                return;

            EditorRichTextBox rtb = button.Tag as EditorRichTextBox;
            if (rtb == null)
                return;

            rtb.SelectionColor = background.Color;
        }

        /// <summary>
        /// When the sender of this event happens to be a button, the Popup
        /// that the question editor toolbar buttons lives in is closed
        /// and a save to library event is raised.
        /// </summary>
        void btnSaveToLibrary_Click(object sender, RoutedEventArgs e)
        {
            // Walks up the logical tree to the nearest Popup and closes it; if none is found, the
            // event is still raised.
            FrameworkElement parent = sender as FrameworkElement;
            while (parent != null && !(parent is Popup))
            {
                parent = LogicalTreeHelper.GetParent(parent) as FrameworkElement;
            }
            if (parent != null && parent is Popup)
            {
                (parent as Popup).IsOpen = false;
            }
            RaiseSaveToLibraryEvent();
        }

        void fontFaceComboBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Return and Escape are marked handled so they stop bubbling to the combo box's
            // ancestors, including this editor.
            if (e.Key == Key.Return || e.Key == Key.Escape)
                e.Handled = true;
        }

        void fontFaceComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ComboBox combobox = sender as ComboBox;
            if (e.AddedItems.Count > 0)
            {
                // The chosen family is stored globally and applied to the current selection; the
                // selected item is cast to FontFamily, so the combo's items must be FontFamily
                // objects.
                Global.LastFontFamily = (FontFamily)(((ComboBox)combobox).SelectedItem);
                this.Selection.ApplyPropertyValue(ComboBox.FontFamilyProperty, ((ComboBox)combobox).SelectedItem);
            }
        }

        void fontFaceComboBox_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            ComboBox combobox = sender as ComboBox;
            // Preselects the font family of the current selection, then keeps a reference to the
            // combo so selection changes can update it.
            combobox.SelectedItem = this.Selection.GetPropertyValue(ComboBox.FontFamilyProperty);

            // The combo box lives inside the popup template, so a reference is kept in FontFaceComboBox for
            // selection syncing.
            FontFaceComboBox = combobox;

            // Loaded can fire more than once, so removing the handler before adding it keeps
            // exactly one subscription.
            this.SelectionChanged -= new RoutedEventHandler(theRTB_SelectionChanged);
            this.SelectionChanged += new RoutedEventHandler(theRTB_SelectionChanged);
        }

        void theRTB_SelectionChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            EditorRichTextBox rtb = sender as EditorRichTextBox;
            ComboBox combobox = rtb.FontFaceComboBox as ComboBox;
            if (combobox == null)
                return;
            // Keeps the combo box showing the font family at the new selection or caret.
            combobox.SelectedItem = rtb.Selection.GetPropertyValue(ComboBox.FontFamilyProperty);
        }

        /// <summary>
        /// When menus drop right-aligned, the popup is shifted right by its content width plus 5,
        /// e.g. an offset of 205 for a 200-wide toolbar.
        /// </summary>
        private void toolbarPopup_Opened(object sender, EventArgs e)
        {
            // Handle RTL-settings popup ..
            if (SystemParameters.IsMenuDropRightAligned == true)
            {
                (sender as Popup).HorizontalOffset = ((sender as Popup).Child as FrameworkElement).ActualWidth + 5;
            }
        }
        #endregion

    }

}
