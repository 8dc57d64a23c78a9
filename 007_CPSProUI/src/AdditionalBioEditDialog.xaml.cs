/*
 * Builds one editable row per additional subject field and writes the chosen values back to the
 * subject on accept. SetSubject stores the SubjectProvider and appends to theContentStack a
 * horizontal StackPanel for each field, holding a Label with the field Title and a ComboBox of its
 * Choices. btnAccept_Click reads those rows back in the same shape and passes each label/text pair
 * to SetAdditionalField, then raises the bubbling CompleteAccept event. Cancel only raises
 * CompleteCancel, so nothing is written. SetSubject must run before accept for any value to be
 * saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using DragCanvas;
using System.Windows.Controls;
using CPSProUI.DialogControls;
using CPSProUI.Providers;

namespace CPSProUI
{
    /// <summary>
    /// Interaction logic for AdditionalBioEditDialog.xaml
    /// </summary>
    public partial class AdditionalBioEditDialog : UserControl, INavigationDialog
    {
        public AdditionalBioEditDialog()
        {
            InitializeComponent();
        }

        #region Fields

        /// <summary>
        /// Set only by SetSubject with a non-null provider; while it is null, accept saves nothing.
        /// </summary>
        private SubjectProvider m_Subject;

        #endregion // Fields

        #region Public Events

        /// <summary>
        /// Raised when the "accept" is completed
        /// </summary>
        public event RoutedEventHandler CompleteAccept
        {
            add { AddHandler(CompleteAcceptEvent, value); }
            remove { RemoveHandler(CompleteAcceptEvent, value); }
        }

        /// <summary>
        /// A helper method used to raise the Complete event.
        /// </summary>
        void RaiseCompleteAcceptEvent()
        {
            // The event bubbles, so any ancestor element can handle the end of the dialog.
            RoutedEventArgs newEventArgs = new RoutedEventArgs(AdditionalBioEditDialog.CompleteAcceptEvent);
            RaiseEvent(newEventArgs);
        }


        /// <summary>
        /// Raised when the "cancel" is completed
        /// </summary>
        public event RoutedEventHandler CompleteCancel
        {
            add { AddHandler(CompleteCancelEvent, value); }
            remove { RemoveHandler(CompleteCancelEvent, value); }
        }
        /// <summary>
        /// A helper method used to raise the Complete event.
        /// </summary>
        void RaiseCompleteCancelEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(AdditionalBioEditDialog.CompleteCancelEvent);
            RaiseEvent(newEventArgs);
        }
        #endregion // Public Events

        #region Event Handling

        private void root_Loaded(object sender, RoutedEventArgs e)
        {
            // Assigns theDialogBorder as the DragHandle of theDragCanvas before the canvas is
            // sized and placed.
            this.theDragCanvas.DragHandle = this.theDialogBorder;
            try
            {
                this.theDragCanvasContainer.Width = this.root.ActualWidth;
                this.theDragCanvasContainer.Height = this.root.ActualHeight;
                this.theDragCanvas.Width = this.root.ActualWidth;
                this.theDragCanvas.Height = this.root.ActualHeight;
                // Places the canvas a quarter of the root height down and a tenth of its width in;
                // for a root of 1200 x 800 this gives Top 200 and Left 120.
                this.theDragCanvas.SetValue(Canvas.TopProperty, ((this.root.ActualHeight / 4)));
                this.theDragCanvas.SetValue(Canvas.LeftProperty, (this.root.ActualWidth / 10));
            }
            catch (Exception ex)
            {
                // A failure is only logged, and any sizes set before it stay in place.
                Log.Debug("Exception", "Error Occured: \n\n" + ex.Message + "\n\n" + ex.StackTrace);
            }
        }
    

        #endregion // Event Handling

        #region Properties

        /// <summary>
        /// Returns the provider stored by SetSubject, or null if none was stored.
        /// </summary>
        public SubjectProvider Subject
        {
            get { return m_Subject; }
        }

        #endregion // Properties

        #region Private Methods
        private void btnAccept_Click(object sender, RoutedEventArgs e)
        {
            // Without a subject the loop is skipped, but CompleteAccept is still raised.
            if ((m_Subject != null) && (m_Subject.Subject != null))
            {
                // Each child of theContentStack is cast to StackPanel, so only StackPanels may be
                // added to it.
                foreach (StackPanel panel in theContentStack.Children)
                {
                    // Rows with other than two children are skipped; two-child rows are read as
                    // Label then ComboBox, the order SetSubject adds them in.
                    if ((panel.Children != null) && (panel.Children.Count == 2))
                    {
                        Label label = (Label)panel.Children[0];
                        ComboBox comboBox = (ComboBox)panel.Children[1];

                        // The label shows the field Title, and that Title is the key passed to
                        // SetAdditionalField; two fields with the same title write to the same
                        // key, the later row last.
                        string labelProperty = label.Content.ToString();
                        // Text is read rather than SelectedItem, so a value shown only through
                        // Text is saved too; a box with nothing chosen passes an empty string.
                        string newSelectedItem = comboBox.Text.ToString();

                        m_Subject.SetAdditionalField(labelProperty, newSelectedItem);
                    }
                }
            }
            RaiseCompleteAcceptEvent();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            RaiseCompleteCancelEvent();
        }

        #endregion // Private Methods

        #region Public Methods



        public void SetSubject(SubjectProvider theSubject)
        {
            // A null subject leaves the stored subject and the existing rows unchanged.
            if (theSubject == null)
            {
                return;
            }
            // Rows are appended and never cleared, so a second call adds another set after the
            // first.
            m_Subject = theSubject;
            var additionalProperties = m_Subject.GetAdditionalFields();

            // With a null or empty field list the subject is still stored, but no rows are built.
            if ((additionalProperties != null) && (additionalProperties.Count > 0))
            {
                foreach (AdditionalSubjectInfoProvider asip in additionalProperties)
                {
                    StackPanel shared = new StackPanel();
                    shared.Orientation = System.Windows.Controls.Orientation.Horizontal;
                    shared.Margin = new System.Windows.Thickness(3);

                    Label label = new Label();
                    label.Content = asip.Title;
                    label.Width = 100;
                    label.Margin = new System.Windows.Thickness(0);
                    label.Padding = new System.Windows.Thickness(0);
                    label.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                    label.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
                    shared.Children.Add(label);
                    ComboBox comboBox = new ComboBox();
                    comboBox.ItemsSource = asip.Choices;
                    comboBox.Width = 100;
                    // FindResource throws if no resource keyed "ComboBox" can be found.
                    comboBox.Style = (Style)FindResource("ComboBox");

                    // A stored value missing from the choices is shown through Text only. When the
                    // choice list is empty or missing, the value is added to it so it can be selected.
                    // That add mutates the provider's own list and requires ItemsSource to be a List of
                    // string; any other choice list shows the value through Text only.
                    if (asip.SelectedItem != null)
                    {
                        if (asip.Choices != null && asip.Choices.Contains(asip.SelectedItem))
                        {
                            comboBox.SelectedItem = asip.SelectedItem;
                        }
                        else
                        {
                            if (asip.Choices == null)
                            {
                                // Example: Choices null and SelectedItem "A": a new empty list
                                // becomes both the provider's Choices and the ItemsSource,
                                // Items.Count is 0, and "A" is added and selected.
                                comboBox.ItemsSource = asip.Choices = new List<string>();
                            }
                            List<string> choiceList = comboBox.ItemsSource as List<string>;
                            if ((comboBox.Items.Count == 0) && (choiceList != null))
                            {
                                choiceList.Add(asip.SelectedItem);
                                // List<string> raises no change notifications, so the default view
                                // is refreshed to make the added value appear in Items before it
                                // is selected.
                                CollectionViewSource.GetDefaultView(comboBox.ItemsSource).Refresh();
                                comboBox.SelectedItem = asip.SelectedItem;
                            }
                        }
                        comboBox.Text = asip.SelectedItem;
                    }

                    shared.Children.Add(comboBox);
                    theContentStack.Children.Add(shared);
                }
            }
        }

        /// <summary>
        /// Routed event declaration for the Complete event.
        /// </summary>
        public static readonly RoutedEvent CompleteAcceptEvent = EventManager.RegisterRoutedEvent(
            "CompleteAccept", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AdditionalBioEditDialog));

        /// <summary>
        /// Routed event declaration for the Complete event.
        /// </summary>
        public static readonly RoutedEvent CompleteCancelEvent = EventManager.RegisterRoutedEvent(
            "CompleteCancel", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AdditionalBioEditDialog));

        /// <summary>
        /// Required by INavigationDialog; the body is empty, so the rows and the stored subject
        /// remain.
        /// </summary>
        public void Destroy()
        {
        }

        #endregion // Public Methods

    }
}
