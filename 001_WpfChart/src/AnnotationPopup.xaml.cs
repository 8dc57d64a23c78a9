/*
 * Popup for editing an annotation's note. The text box is filled from the annotation when the
 * popup is built, and it takes focus and mouse capture when the popup opens. Its text is written
 * back to the annotation whenever the popup closes, however it closes.
 */
using System;

using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Input;


namespace WpfChart
{
    /// <summary>
    /// Interaction logic for AnnotationPopup.xaml
    /// </summary>
    public partial class AnnotationPopup : Popup
    {
        AnnotationVisual m_visual;

        public AnnotationPopup(AnnotationVisual annotation)
        {
            InitializeComponent();
            m_visual = annotation;

            txtBox.Text = m_visual.Note;
        }

        private void txtBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            bool bControlHolding =
                e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) ||
                e.KeyboardDevice.IsKeyDown(Key.RightCtrl);

            bool bShouldComplete = (e.Key == Key.Return || e.Key == Key.Return);

            // Plain Enter closes the popup, which saves the note through OnClosed. With either
            // Ctrl key held, the key is left unhandled and passes on to the text box.
            if (bShouldComplete && !bControlHolding)
            {
                IsOpen = false;
                e.Handled = true;
                return;
            }
        }

        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);

            txtBox.SelectionStart = txtBox.Text.Length;
            txtBox.Focus();
            CaptureMouse();
            // With StaysOpen false, a click outside the popup closes it, and that close also saves
            // the note.
            StaysOpen = false;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            m_visual.Note = txtBox.Text;
            ReleaseMouseCapture();
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            StaysOpen = false;
        }
    }
}
