/*
 * Clipboard-style data objects that render report content as rich text. The base class answers WPF
 * IDataObject queries for the RTF, XAML and XAML package formats and hands the actual rendering to
 * a subclass's _getData, moving that work onto an STA thread when the caller is not already on
 * one. Helpers build a Letter-sized FlowDocument and serialize a single block or inline into a
 * UTF-8 string in a requested format. The scoring subclass adds a XAML resource dictionary whose
 * entries are copied and filled with numbered placeholder values, saves its whole document to a
 * stream on request, and formats polygraph Score values as text. Every SetData overload throws, so
 * these objects can only be read.
 */
using CPSCore.CPS;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;

namespace CPSProUI.Reporting.DataObjects
{
    public abstract class BaseDataObject : IDataObject
    {
        /// <summary>
        /// Formats are matched with an exact, case-sensitive List.Contains in GetDataPresent;
        /// subclasses can add or remove entries to change what GetData accepts.
        /// </summary>
        protected List<string> mSupportedFormats = new List<string>(new string[]
        {
            DataFormats.Rtf,
            DataFormats.Xaml,
            DataFormats.XamlPackage
        });
        /// <summary>
        /// Page geometry is in device-independent units of 1/96 inch: 816 x 1056 is 8.5 x 11
        /// inches, the padding is one inch per side, and ColumnWidth 816 - 96 - 96 = 624 makes a
        /// single column fill the text area.
        /// </summary>
        protected FlowDocument getDocument()
        {
            FlowDocument doc = new FlowDocument();

            doc.BeginInit();
            doc.PageWidth = 816.0;
            doc.PageHeight = 1056.0;
            doc.PagePadding = new Thickness(1.0 * 96.0, 1.0 * 96.0, 1.0 * 96.0, 1.0 * 96.0);
            doc.ColumnWidth = doc.PageWidth - doc.PagePadding.Left - doc.PagePadding.Right;
            doc.FontFamily = new FontFamily("Arial");
            doc.FontSize = 14;

            return doc;
        }
        /// <summary>
        /// Renders one block as text in the given DataFormats format. The block is placed in a
        /// throwaway document with the same page setup as getDocument() so the saved range has
        /// layout properties to inherit; a WPF element can have only one parent, so a block already
        /// inside another document cannot be passed here.
        /// </summary>
        protected object getDocument(string format, Block block)
        {
            FlowDocument f = new FlowDocument();

            f.BeginInit();
            f.PageWidth = 816.0;
            f.PageHeight = 1056.0;
            f.PagePadding = new Thickness(1.0 * 96.0, 1.0 * 96.0, 1.0 * 96.0, 1.0 * 96.0);
            f.ColumnWidth = f.PageWidth - f.PagePadding.Left - f.PagePadding.Right;
            f.FontFamily = new FontFamily("Arial");
            f.FontSize = 14;

            f.Blocks.Add(block);
            f.EndInit();

            TextRange range = new TextRange(block.ContentStart, block.ContentEnd);
            MemoryStream ms = new MemoryStream();
            range.Save(ms, format);
            // GetBuffer returns the whole internal array, which can be longer than what was
            // written, so only the first Position bytes are decoded.
            string result = System.Text.Encoding.UTF8.GetString(ms.GetBuffer(), 0, (int)ms.Position);
            ms.Dispose();
            return result;
        }
        /// <summary>
        /// Same as the block overload, but FlowDocument.Blocks accepts only blocks, so the inline
        /// is wrapped in a Paragraph first.
        /// </summary>
        protected object getDocument(string format, Inline inline)
        {
            FlowDocument f = new FlowDocument();

            f.BeginInit();
            f.PageWidth = 816.0;
            f.PageHeight = 1056.0;
            f.PagePadding = new Thickness(1.0 * 96.0, 1.0 * 96.0, 1.0 * 96.0, 1.0 * 96.0);
            f.ColumnWidth = f.PageWidth - f.PagePadding.Left - f.PagePadding.Right;
            f.FontFamily = new FontFamily("Arial");
            f.FontSize = 14;

            Paragraph p = new Paragraph(inline);

            f.Blocks.Add(p);
            f.EndInit();

            // The range spans only the inline's own content, so the wrapping paragraph is not part
            // of the saved output.
            TextRange range = new TextRange(inline.ContentStart, inline.ContentEnd);
            MemoryStream ms = new MemoryStream();
            range.Save(ms, format);
            string result = System.Text.Encoding.UTF8.GetString(ms.GetBuffer(), 0, (int)ms.Position);
            ms.Dispose();


            return result;
        }

        /// <summary>
        /// Produces the payload for a format that GetData has already checked; when reached through
        /// GetData it always runs on an STA thread.
        /// </summary>
        protected abstract object _getData(string format);
        /// <summary>
        /// autoConvert is ignored; no conversion between formats is attempted.
        /// </summary>
        public object GetData(string format, bool autoConvert)
        {
            return GetData(format);
        }
        /// <summary>
        /// Type.ToString gives the full type name, so this only succeeds if that name is itself one
        /// of the listed format strings.
        /// </summary>
        public object GetData(Type format)
        {
            return GetData(format.ToString());
        }
        /// <summary>
        /// Unlisted formats throw instead of returning null. When the calling thread is MTA,
        /// _getData runs on a new STA thread and this call blocks in Join until it finishes; the
        /// captured result is written by the worker and read only after Join returns.
        /// </summary>
        public object GetData(string format)
        {
            if (!GetDataPresent(format))
            {
                throw new NotImplementedException();
            }

            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
            {
                return _getData(format);
            }

            object staresult = null;
            Thread th = new Thread(() =>
            {
                staresult = _getData(format);
            });
            th.SetApartmentState(ApartmentState.STA); // need to be STA to have the OLE context...
            th.Start();
            th.Join();
            return staresult;

        }
        /// <summary>
        /// The other GetDataPresent overloads and GetData all route through this method, so
        /// overriding it changes what they accept; GetFormats still reports mSupportedFormats
        /// directly.
        /// </summary>
        public virtual bool GetDataPresent(string format, bool autoConvert)
        {
            return mSupportedFormats.Contains(format);
        }
        public bool GetDataPresent(Type format)
        {
            return GetDataPresent(format.ToString());
        }
        public bool GetDataPresent(string format)
        {
            return GetDataPresent(format, true);
        }
        public string[] GetFormats(bool autoConvert)
        {
            return GetFormats();
        }
        public string[] GetFormats()
        {
            // Returns a copy, so callers cannot change mSupportedFormats through the array.
            return mSupportedFormats.ToArray();
        }
        /// <summary>
        /// Every SetData overload throws, so these data objects are read-only.
        /// </summary>
        public void SetData(string format, object data, bool autoConvert)
        {
            throw new NotImplementedException();
        }
        public void SetData(Type format, object data)
        {
            throw new NotImplementedException();
        }
        public void SetData(string format, object data)
        {
            throw new NotImplementedException();
        }
        public void SetData(object data)
        {
            throw new NotImplementedException();
        }

        public abstract bool HasData { get; }
    }

    /// <summary>
    /// Adds a resource dictionary for templated report fragments, gets its content from a
    /// subclass's GetDocument, and formats Score values.
    /// </summary>
    public abstract class BaseScoringDataObject : BaseDataObject
    {
        FrameworkContentElement mResources;
        /// <summary>
        /// resourceFile is a relative URI to a XAML resource dictionary; it is loaded into the
        /// Resources of a holder element that exists so FindResource has somewhere to search.
        /// </summary>
        protected BaseScoringDataObject(string resourceFile)
        {
            mResources = new FrameworkContentElement();
            Uri resourceUri = new Uri(resourceFile, UriKind.Relative);
            mResources.Resources.Source = resourceUri;
        }

        public abstract FlowDocument GetDocument();
        /// <summary>
        /// Returns a fresh copy of the resource under key with numbered placeholders filled from p.
        /// The resource is written out with XamlWriter, placeholders are replaced in the XAML text,
        /// and the text is parsed back with XamlReader, so the returned element is a new object and
        /// the shared resource is left untouched. FindResource throws when the key is missing.
        /// Example: with p = { "A&amp;B" }, %0% becomes A&amp;amp;B, read back as A&amp;B; %3% with
        /// only one value, or %0% when p[0] is null, becomes empty.
        /// </summary>
        protected FrameworkContentElement GetResource(string key, params object[] p)
        {
            FrameworkContentElement ret = (FrameworkContentElement)mResources.FindResource(key);
            using (MemoryStream ms = new MemoryStream())
            {
                // First save as a copy
                XamlWriter.Save(ret, ms);
                ms.Flush();
                ms.SetLength(ms.Position);
                ms.Seek(0, SeekOrigin.Begin);

                string s = System.Text.Encoding.UTF8.GetString(ms.GetBuffer(), 0, (int)ms.Length);
                // p is null only when null is passed explicitly; calling with no extra arguments
                // gives an empty array, which still runs both passes and blanks every placeholder.
                if (p != null)
                {
                    // This is an evil hack to escape the strings for XAML... IS there a better way?? ideally we want to immute the string in place.
                    System.Text.RegularExpressions.Regex expr = new System.Text.RegularExpressions.Regex("<!-- %(\\d+)% -->", System.Text.RegularExpressions.RegexOptions.Compiled);
                    // The commented form <!-- %N% --> is replaced first, comment markers included;
                    // if the bare %N% pass ran first it would fill the value inside the comment
                    // and the text would stay hidden in an XML comment.
                    s = expr.Replace(s, delegate (System.Text.RegularExpressions.Match match)
                    {
                        int val = 0;
                        // TryParse fails only for digit runs too large for an int, and those also
                        // yield empty text.
                        if (int.TryParse(match.Groups[1].Value, out val))
                        {
                            if (val >= p.Length || p[val] == null)
                            {
                                return string.Empty;
                            }
                            // SecurityElement.Escape turns <, >, &, quote and apostrophe into XML
                            // entities, so the value is inserted as text rather than as markup.
                            return System.Security.SecurityElement.Escape(p[val].ToString());
                        }
                        return string.Empty;
                    });

                    // Second pass fills placeholders written directly in text or attribute values,
                    // with the same index and null rules.
                    System.Text.RegularExpressions.Regex expr2 = new System.Text.RegularExpressions.Regex("%(\\d+)%", System.Text.RegularExpressions.RegexOptions.Compiled);
                    s = expr2.Replace(s, delegate (System.Text.RegularExpressions.Match match)
                   {
                       int val = 0;
                       if (int.TryParse(match.Groups[1].Value, out val))
                       {
                           if (val >= p.Length || p[val] == null)
                           {
                               return string.Empty;
                           }
                           return System.Security.SecurityElement.Escape(p[val].ToString());
                       }
                       return string.Empty;
                   });

                }

                // The same stream is reused to hold the edited XAML.
                ms.Seek(0, SeekOrigin.Begin);
                using (StreamWriter sw = new StreamWriter(ms, System.Text.Encoding.UTF8))
                {
                    sw.Write(s);
                    sw.Flush();
                    // Truncating at the write position drops any tail of the original XAML left
                    // over when the edited text is shorter, which would otherwise be parsed as
                    // trailing content.
                    ms.SetLength(ms.Position);
                    ms.Seek(0, SeekOrigin.Begin);
                    ret = (FrameworkContentElement)XamlReader.Load(ms);
                }
            }
            return ret;
        }
        /// <summary>
        /// Unlike the string-returning helpers, this saves the subclass's whole document and
        /// returns the MemoryStream itself, rewound so a reader starts at the first byte. A null
        /// document makes GetData return null.
        /// </summary>
        protected override object _getData(string format)
        {
            FlowDocument doc = GetDocument();
            if (doc == null)
            {
                return null;
            }

            TextRange range = new TextRange(doc.ContentStart, doc.ContentEnd);
            MemoryStream ms = new MemoryStream();
            range.Save(ms, format);
            ms.Flush();
            ms.Seek(0, SeekOrigin.Begin);
            return ms;
        }
        /// <summary>
        /// Picks the Score field named by type and formats it with two decimals in the current
        /// culture: Ratio 1.2345 gives "1.23", or "1,23" under a comma culture. An ignored score
        /// returns "Ø" and sets value to 0 whatever the field held. A type not in the switch leaves
        /// value at 0 and returns "0.00".
        /// </summary>
        public virtual string GetScore(Prinonia.Polygraph.Analysis.Score score, ScoreValueType type, out double value)
        {
            value = 0.0;
            string ret = string.Empty;
            string format = "0.00";
            switch (type)
            {
                case ScoreValueType.EndTime: { value = score.EndTime; } break;
                case ScoreValueType.Measurement: { value = score.Measurement; } break;
                case ScoreValueType.Ratio: { value = score.Ratio; } break;
                case ScoreValueType.RawMeasurement: { value = score.RawMeasurement; } break;
                case ScoreValueType.RelativeMeasurement: { value = score.RelativeMeasurement; } break;
                case ScoreValueType.StartTime: { value = score.StartTime; } break;
                case ScoreValueType.Value: { value = score.Value; } break;
                case ScoreValueType.ZScore: { value = score.ZScore; } break;
            }

            if (format == null || format == string.Empty)
            {
                ret = value.ToString();
            }
            else
            {
                ret = value.ToString(format);
            }

            if (score.IsIgnored)
            {
                ret = "Ø";
                value = 0.0;
            }

            return ret;

        }
        /// <summary>
        /// Integer variant: Ratio, RelativeMeasurement, Value and ZScore are cast to int, which
        /// truncates toward zero (2.7 gives 2, -1.5 gives -1); the other fields are assigned
        /// directly and so must already be integral.
        /// </summary>
        public virtual string GetScore(Prinonia.Polygraph.Analysis.Score score, ScoreValueType type, out int value)
        {
            value = 0;
            string ret = string.Empty;
            switch (type)
            {
                case ScoreValueType.EndTime: { value = score.EndTime; } break;
                case ScoreValueType.Measurement: { value = score.Measurement; } break;
                case ScoreValueType.Ratio: { value = (int)score.Ratio; } break;
                case ScoreValueType.RawMeasurement: { value = score.RawMeasurement; } break;
                case ScoreValueType.RelativeMeasurement: { value = (int)score.RelativeMeasurement; } break;
                case ScoreValueType.StartTime: { value = score.StartTime; } break;
                case ScoreValueType.Value:
                    {
                        value = (int)score.Value;
                        // A truncated Value of exactly 999 or -999 is reported as 0, so it prints
                        // "0" with no sign.
                        if (value == 999 || value == -999)
                        {
                            value = 0;
                        }

                    } break;
                case ScoreValueType.ZScore: { value = (int)score.ZScore; } break;
            }
            ret = value.ToString();
            // Only positive Value results carry an explicit sign: 2 prints "+2", -1 prints "-1", 0
            // prints "0".
            if (value > 0 && type == ScoreValueType.Value)
            {
                ret = string.Format("+{0}", ret);
            }


            if (score.IsIgnored)
            {
                // For an ignored score, RawMeasurement still shows its number with an i suffix (42
                // gives "42i") while every other type shows Ø; value is 0 in both cases.
                if (type == ScoreValueType.RawMeasurement)
                {
                    ret = score.RawMeasurement.ToString() + "i";
                }
                else
                {
                    ret = "Ø";
                }

                value = 0;
            }

            return ret;
        }
    }
}
