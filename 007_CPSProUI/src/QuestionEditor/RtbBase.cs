/*
 * Extends the WPF RichTextBox so its document can be bound two-way through two string properties:
 * Rtf holds the content as RTF markup and Text holds it as plain text. A change to either property
 * from outside rewrites the document, updates the other property and tries to put the caret back
 * at the same offset. The _ignoreContentSet flag is raised during these rewrites so the property
 * callbacks and the text-changed handler ignore changes the control makes itself. User edits only
 * mark the control dirty, and CommitChanges later serializes the document back into Rtf. That
 * commit runs on focus loss, and on every edit when UpdateOnTextChanged is true; Escape reloads
 * the last committed Rtf value and moves focus backwards.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.IO;
using System;

namespace CPSProUI.QuestionEditor
{
    public class RtbBase : RichTextBox
    {
        #region Properties

        /// <summary>
        /// Values starting with {\rtf are loaded as RTF by OnRtfPropertyChanged; anything else,
        /// including the empty default, is treated as plain text.
        /// </summary>
        public static DependencyProperty RtfProperty = DependencyProperty.Register("Rtf", typeof(string), typeof(RtbBase), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnRtfPropertyChanged));
        /// <summary>
        /// Raised while the control rewrites its own document or properties, so
        /// OnRtfPropertyChanged, OnTextPropertyChanged and OnTextChanged return early instead of
        /// triggering each other in a loop.
        /// </summary>
        private bool _ignoreContentSet;
        /// <summary>
        /// Set by user edits in OnTextChanged and cleared after each property-driven rewrite;
        /// CommitChanges writes the document back to Rtf only while it is set.
        /// </summary>
        private bool _isDirty;

        public void ClearText()
        {
            // Setting Rtf to empty goes through the plain-text branch of OnRtfPropertyChanged,
            // which empties Text and the document; the fresh FlowDocument also drops leftover
            // formatting and still clears the box when Rtf was already empty and no callback ran.
            Rtf = "";
            Document = new FlowDocument();
        }

        public string Rtf
        {
            // Values are trimmed on read and on write, so "  abc " and "abc" count as the same
            // content.
            get => ((string)GetValue(RtfProperty) ?? string.Empty).Trim();
            set
            {
                var oldVal = ((string)GetValue(RtfProperty) ?? string.Empty).Trim();
                var newVal = (value ?? string.Empty).Trim();
                // Only a real change reaches SetValue, so reassigning the same trimmed text raises
                // no change callback.
                if (oldVal.Equals(newVal) == false)
                {
                    SetValue(RtfProperty, newVal);
                }
            }
        }

        private static void OnRtfPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is RtbBase rtb) || rtb._ignoreContentSet) return;
            rtb._ignoreContentSet = true;

            // track cursor
            var caret = rtb.CaretPosition;
            var docStart = caret.DocumentStart;
            // The offset from the caret back to the start is zero or negative: a caret five
            // symbols in gives -5, and Math.Abs below turns it into 5 to place the caret again
            // after the reload.
            var caretOffset = caret.GetOffsetToPosition(docStart);

            // update the content
            var content = ((string)e.NewValue ?? string.Empty).Trim();
            if (content.StartsWith(@"{\rtf"))   // RTF handling
            {
                try
                {
                    rtb.SetRtfContent(content);
                }
                catch
                {
                    // The guard is cleared before rethrowing a load failure so later property
                    // changes are not ignored.
                    rtb._ignoreContentSet = false;
                    throw;
                }

                // update the plain text data members
                var textRange = new TextRange(rtb.Document.ContentStart, rtb.Document.ContentEnd);
                // Text is set while the guard is raised, so OnTextPropertyChanged returns early
                // and does not overwrite the document just loaded.
                rtb.Text = textRange.Text;
            }

            else  // plain text handling
            {
                rtb.Text = content;
                var range = new TextRange(rtb.Document.ContentStart, rtb.Document.ContentEnd);
                // Replacing the range text drops all formatting, leaving the document with only
                // the plain content.
                range.Text = content;
            }

            // restore cursor
            try
            {
                // If the new content is shorter than the old caret offset, the lookup yields null
                // and the caret stays where the load left it.
                var newCarretPosition = docStart.GetPositionAtOffset(Math.Abs(caretOffset));

                // update the caret
                if (newCarretPosition != null)
                {
                    rtb.CaretPosition = newCarretPosition;
                }
            }
            catch
            {
            }
            finally
            {
                rtb._ignoreContentSet = false;
                // The document now matches the property, so no pending user edit remains to
                // commit.
                rtb._isDirty = false;
            }
        }

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(RtbBase),
            new FrameworkPropertyMetadata(string.Empty,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextPropertyChanged));


        public string Text
        {
            get => ((string)GetValue(TextProperty) ?? string.Empty).Trim();
            set
            {
                var oldVal = ((string)GetValue(TextProperty) ?? string.Empty).Trim();
                var newVal = (value ?? string.Empty).Trim();
                if (oldVal.Equals(newVal) == false)
                {
                    SetValue(TextProperty, newVal);
                }
            }
        }

        private static void OnTextPropertyChanged(
            DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is RtbBase rtb) || rtb._ignoreContentSet) return;
            rtb._ignoreContentSet = true;

            var caretOffset = rtb.CaretPosition.GetOffsetToPosition(rtb.CaretPosition.DocumentStart);

            // update the content
            // Setting the Rtf property here also triggers the RtfProperty change event,
            //  which is ignored while _ignoreContentSet is true, preventing circular updates
            var newValue = ((e.NewValue as string) ?? string.Empty).Trim();
            // The document is overwritten as plain text, discarding any formatting it held.
            var tr = new TextRange(rtb.Document.ContentStart, rtb.Document.ContentEnd);
            tr.Text = newValue;
            // Rtf is read back from the document just written, so it holds the serialized RTF form
            // of the plain text rather than the raw string.
            rtb.Rtf = rtb.GetContent(DataFormats.Rtf);


            // restore cursor
            try
            {
                // update the caret
                rtb.CaretPosition =
                    rtb.CaretPosition.DocumentStart.GetPositionAtOffset(Math.Abs(caretOffset));
            }
            catch
            {
            }
            finally
            {
                rtb._ignoreContentSet = false;
                rtb._isDirty = false;
            }
        }

        /// <summary>
        /// When true, each user edit commits to Rtf immediately instead of waiting for focus loss.
        /// </summary>
        public bool UpdateOnTextChanged
        {
            get => (bool)GetValue(UpdateOnTextChangedProperty);
            set => SetValue(UpdateOnTextChangedProperty, value);
        }

        public static readonly DependencyProperty UpdateOnTextChangedProperty = DependencyProperty.Register(
            "UpdateOnTextChanged",
            typeof(bool),
            typeof(RtbBase),
            new UIPropertyMetadata(false));


        public bool ShowToolbarButton
        {
            get => (bool)GetValue(ShowToolbarButtonProperty);
            set
            {
                SetValue(ShowToolbarButtonProperty, value);
            }
        }

        public static readonly DependencyProperty ShowToolbarButtonProperty = DependencyProperty.Register(
            "ShowToolbarButton",
            typeof(bool),
            typeof(RtbBase),
            new UIPropertyMetadata(false));


        public Color ReadOnlyBackgroundColor
        {
            get => (Color)GetValue(ReadOnlyBackgroundColorProperty);
            set => SetValue(ReadOnlyBackgroundColorProperty, value);
        }

        public static readonly DependencyProperty ReadOnlyBackgroundColorProperty =
            DependencyProperty.Register("ReadOnlyBackgroundColor", typeof(Color), typeof(RtbBase),
                new UIPropertyMetadata(Colors.WhiteSmoke));

        #endregion Properties

        #region Methods

        /// <summary>
        /// Ensures the data members are in sync (Sets the changed values for Text and RtfContent)
        /// </summary>
        public void CommitChanges()
        {
            if (_isDirty) // ensure data is commit if user has tabbed out before lost focus has a chance to kick in
            {
                // Assigning Rtf runs OnRtfPropertyChanged, which reloads the document from this
                // RTF, updates Text and clears _isDirty; if the serialized RTF equals the current
                // value, no callback runs and _isDirty stays set.
                Rtf = GetContent(DataFormats.Rtf);
            }
        }

        /// <summary>
        /// Replaces the whole document with the given RTF by writing it through a StreamWriter into
        /// a memory stream and loading that stream into a range spanning the document.
        /// </summary>
        private void SetRtfContent(string rtfContent)
        {
            var textRange = new TextRange(Document.ContentStart, Document.ContentEnd);
            using (var stream = new MemoryStream())
            {
                using (var writer = new StreamWriter(stream))
                {
                    writer.Write(rtfContent);
                    // Flush pushes the buffered characters into the stream and the seek rewinds
                    // it; without both, Load would read nothing.
                    writer.Flush();
                    stream.Seek(0, SeekOrigin.Begin);
                    textRange.Load(stream, DataFormats.Rtf);
                }
            }
        }

        /// <summary>
        /// Sets the content to the RichTextBox, handles Rtf and Text values, alike.
        /// </summary>
        /// <param name="content"></param>
        protected virtual void SetContent(string content)
        {
            if (content == null)
                content = string.Empty;

            var type = DataFormats.Text;
            // Content such as {\rtf1 ...} is loaded as RTF; anything else, including the empty
            // string, is loaded as plain text.
            if (content.StartsWith(@"{\rtf"))
                type = DataFormats.Rtf;

            var textRange = new TextRange(Document.ContentStart, Document.ContentEnd);
            using (var stream = new MemoryStream())
            {
                using (var writer = new StreamWriter(stream))
                {
                    writer.Write(content);
                    writer.Flush();
                    stream.Seek(0, SeekOrigin.Begin);
                    // Raised before loading so the text changes caused by Load do not mark the
                    // control dirty, and so the Rtf or Text assignment below stores the value
                    // without its callback rewriting the document again.
                    _ignoreContentSet = true;
                    try
                    {
                        textRange.Load(stream, type);
                    }
                    catch
                    {
                        _ignoreContentSet = false;
                        throw;
                    }
                }
            }

            if (type == DataFormats.Rtf)
            {
                Rtf = content;
            }
            else if (type == DataFormats.Text)
            {
                Text = content;
            }

            // Reached only when Load succeeded; a failure already cleared the flag in the catch.
            _ignoreContentSet = false;
        }

        /// <summary>
        /// Also notifies DataGrid cell that editing is complete
        /// </summary>
        /// <param name="e"></param>
        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                // Uncommitted edits never reach Rtf, so reloading it discards everything typed
                // since the last commit.
                SetContent(Rtf);

                try
                {
                    // Focus moves backwards from the element currently focused in this control's
                    // focus scope; any failure here is ignored so the key still reaches the base
                    // handling.
                    var fs = System.Windows.Input.FocusManager.GetFocusScope(this);
                    if (fs != null)
                    {
                        var tb = System.Windows.Input.FocusManager.GetFocusedElement(fs) as
                            System.Windows.FrameworkElement;
                        tb?.MoveFocus(new System.Windows.Input.TraversalRequest
                            (System.Windows.Input.FocusNavigationDirection.Previous));
                    }
                }
                catch
                {
                }
            }

            base.OnKeyUp(e); // make escape key work
        }

        /// <summary>
        /// Serializes the whole document in the requested DataFormats format, then decodes the
        /// bytes as UTF-8 and trims them; CommitChanges and OnTextPropertyChanged call it with
        /// DataFormats.Rtf.
        /// </summary>
        protected virtual string GetContent(string type)
        {
            var textRange = new TextRange(Document.ContentStart, Document.ContentEnd);
            using (var stream = new MemoryStream())
            {
                textRange.Save(stream, type);
                var bytes = stream.ToArray();
                return System.Text.Encoding.UTF8.GetString(bytes)?.Trim();
            }
        }

        /// <summary>
        /// Handles any text changes
        /// </summary>
        /// <param name="e"></param>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            // Changes made by the control itself while the guard is raised are not user edits and
            // must not mark it dirty.
            if (_ignoreContentSet) return;
            _isDirty = true; // tell transfer data to model when current input loses focus
            if (!UpdateOnTextChanged) return;
            CommitChanges();
        }

        /// <summary>
        /// Handles any focus losts on the RichTextBox
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            // Losing focus is the usual point where pending edits reach the bound Rtf value.
            CommitChanges();
        }

        #endregion Methods
    }
}
