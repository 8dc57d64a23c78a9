/*
 * Rich text box that exposes its whole document as an RTF string in two separate ways. The Rtf CLR
 * property reads and writes the document directly. The RtfProperty dependency property, used for
 * binding, loads each new value in its change callback. The two are not linked: the Rtf getter and
 * setter never touch RtfProperty, so setting Rtf in code does not update a bound source. Each
 * conversion catches and discards its exceptions.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.IO;
using NLog;


namespace CPSProUI
{
    public class BindableRichTextBox : RichTextBox
    {
        public BindableRichTextBox() : base()
        {
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        /// <summary>
        /// The fresh FlowDocument gives an empty document whatever the Rtf setter did with the
        /// empty string.
        /// </summary>
        public void ClearText()
        {
            Rtf = "";
            Document = new FlowDocument();
        }

        public string Rtf
        {
            get
            {
                var result = "";
                try 
                {
                    TextRange textRange = new TextRange(Document.ContentStart, Document.ContentEnd);
                    System.IO.MemoryStream ms = new System.IO.MemoryStream();
                    // RTF bytes are decoded as UTF-8; any failure returns an empty string.
                    textRange.Save(ms, DataFormats.Rtf);
                    result = Encoding.UTF8.GetString(ms.ToArray());
                }
                catch
                {
                }
                return result;
            }
            set
            {
                try
                {
                    if (value == null)
                    {
                        value = "";
                    }
                    TextRange textRange = new TextRange(Document.ContentStart, Document.ContentEnd);
                    System.IO.MemoryStream ms = new System.IO.MemoryStream();
                    // StreamWriter writes UTF-8 by default. The stream is rewound before Load,
                    // which replaces the whole document range.
                    System.IO.StreamWriter writer = new System.IO.StreamWriter(ms);
                    writer.Write(value);
                    writer.Flush();
                    ms.Seek(0, System.IO.SeekOrigin.Begin);
                    textRange.Load(ms, DataFormats.Rtf);
                }
                catch (Exception)
                {
                }
            }
        }

        public static DependencyProperty RtfProperty =
            DependencyProperty.Register("Rtf", typeof(string), typeof(BindableRichTextBox), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnRtfChanged)) {});

        private static void OnRtfChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (BindableRichTextBox)d;
            try
            {
                string str = "";
                if (e.NewValue != null)
                {
                    str = e.NewValue.ToString();
                }
                var textRange = new TextRange(control.Document.ContentStart, control.Document.ContentEnd);
                var ms = new System.IO.MemoryStream();
                var writer = new System.IO.StreamWriter(ms);
                writer.Write(str);
                writer.Flush();
                // A null or empty new value leaves ms.Length at 0. In that case the document is
                // cleared by loading the empty stream as plain text rather than as RTF.
                if (ms != null && ms.Length > 0)
                {
                    ms.Seek(0, System.IO.SeekOrigin.Begin);
                    textRange.Load(ms, DataFormats.Rtf);
                }
                else if (ms != null)
                {
                    textRange.Load(ms, DataFormats.Text);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Plain text of the document with every CR and LF removed, so paragraphs run together:
        /// "a\r\nb" becomes "ab".
        /// </summary>
        public string RtfText
        {
            get
            {
                string result = "";
                var tr = new TextRange(this.Document.ContentStart, this.Document.ContentEnd);
                if (tr != null && tr.Text != null)
                {
                    result = tr.Text.Replace("\n", "").Replace("\r", "");
                }
                return result;
            }
        }
    }
}
