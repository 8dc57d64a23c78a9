/*
 * Lays out a printable report visual at the printable width, gives spacer rows enough height that
 * rows do not straddle page boundaries, and wraps the result in a ScrollViewer with hidden scroll
 * bars. GetPage scrolls that viewer one printable-area height per page to produce each page. The
 * main constructor runs CreateContent, which detaches the visual from its parent, lays it out
 * twice (before and after ForceWidth), adjusts the spacers and then builds the scroller; GetPage
 * and PageCount then read the laid-out ActualHeight. A static RichTextBox is shared by every
 * instance: the static AdjustSpacers overload uses it to measure a FlowDocument block by block,
 * and GetPage and PageCount fall back to it when no print visual is set. GetResource and
 * GetRtfResource clone elements from the _resources dictionary through a XAML round trip, then
 * fill in parameters or RTF text on the copy.
 */
namespace CPSProUI.PrintControls
{
    using System;
    using System.IO;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Security;
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Markup;

    /// <summary>
    /// Serves as both the paginator and its own paginator source, so Source and DocumentPaginator
    /// both return this same instance.
    /// </summary>
    public class BaseVisualPaginator : DocumentPaginator
        , IDocumentPaginatorSource
    {
        #region fields

        /// <summary>
        /// Null when the simple constructor is used; GetPage and PageCount then use the static
        /// m_rtb instead.
        /// </summary>
        protected BasePrintVisual m_PrintVisual;
        /// <summary>
        /// Assigned only by CreateScrollerContainer, and GetPage scrolls it without a null check,
        /// so it must be built before any page is requested.
        /// </summary>
        protected ScrollViewer m_Scroller;
        /// <summary>
        /// Full page size including margins; its Height is also the scroll step between pages and
        /// the divisor for the page count.
        /// </summary>
        protected Size m_PrintableArea;
        protected Thickness m_Margins = new Thickness(0);
        /// <summary>
        /// Source of the templates cloned by GetResource and GetRtfResource; it is not assigned in
        /// this class, so it must be set before either method runs.
        /// </summary>
        protected FrameworkContentElement _resources;
        /// <summary>
        /// Static, so one instance is shared by all paginators; the static AdjustSpacers replaces
        /// its Document on each call.
        /// </summary>
        protected static RichTextBox m_rtb = new RichTextBox();
        #endregion

        #region constructor
        /// <summary>
        /// simple constructor
        /// </summary>
        /// <param name="printableArea"></param>
        /// <param name="margins"></param>
        public BaseVisualPaginator(Size printableArea, Thickness margins)
        {
            // This constructor does not call CreateContent, so no visual is laid out and no
            // scroller exists until a derived class builds them.
            m_PrintableArea = printableArea;
            m_Margins = margins;
        }

        /// <summary>
        /// standard constructor for printing reports
        /// </summary>
        /// <param name="printVisual"></param>
        /// <param name="printableArea"></param>
        /// <param name="margins"></param>
        public BaseVisualPaginator(BasePrintVisual printVisual, Size printableArea, Thickness margins)
        {
            // The visual is stored before CreateContent runs, because CreateContent and every step
            // after it read m_PrintVisual.
            m_PrintVisual = printVisual;
            m_PrintableArea = printableArea;
            m_Margins = margins;

            //create the print document
            CreateContent();
        }
        #endregion

        #region protected and private methods
        /// <summary>
        /// method to create the primary visual and layout the content
        /// </summary>
        protected virtual void CreateContent()
        {
            //to avoid problems, we remove the theVisual from any container other then our scroller.
            if (m_PrintVisual.Parent != null)
            {
                // An element can have only one logical parent, so the visual is detached from a
                // Panel, ContentControl or Decorator before it becomes the ScrollViewer's content;
                // other parent types are left as they are.
                if (m_PrintVisual.Parent is Panel)
                    (m_PrintVisual.Parent as Panel).Children.Remove(m_PrintVisual);
                else if (m_PrintVisual.Parent is ContentControl)
                    (m_PrintVisual.Parent as ContentControl).Content = null;
                else if (m_PrintVisual.Parent is Decorator)
                    (m_PrintVisual.Parent as Decorator).Child = null;
            }

            // The Arrange slot spans the full printable width, so left alignment keeps the
            // narrowed visual at the left margin offset instead of centring it.
            m_PrintVisual.HorizontalAlignment = HorizontalAlignment.Left;

            //adjust the layout of the print areas
            Relayout(m_PrintVisual, m_Margins.Left, m_Margins.Top);
            // Content width is the page width minus the side margins; for example, an 816-wide
            // area with 48 on each side leaves 720.
            double theWidth = m_PrintableArea.Width - m_Margins.Left - m_Margins.Right;
            m_PrintVisual.ForceWidth(theWidth);

            //Relayout again 
            Relayout(m_PrintVisual, m_Margins.Left, m_Margins.Top);

            //now we need to compute the margins based on the available space and the position of the sections 
            this.AdjustSpacers(m_Margins, m_PrintVisual);
            // Runs after both layouts and the spacer pass, so the bottom margin it computes comes
            // from the visual's final height.
            CreateScrollerContainer(m_PrintVisual, m_Margins);
        }

        /// <summary>
        /// Returns a fresh copy of the resource named key, so the shared template is never changed.
        /// The copy is made by serializing to XAML, replacing the positional markers with escaped
        /// argument text, and parsing the result. For example, with p = {"A&amp;B"}, "%0%" becomes
        /// "A&amp;amp;B", while "%3%" or a null argument becomes empty text.
        /// </summary>
        protected FrameworkContentElement GetResource(string key, params object[] p)
        {
            // FindResource throws when the key cannot be found in the resource lookup.
            FrameworkContentElement rc = (FrameworkContentElement)_resources.FindResource(key);

            using (var ms = new MemoryStream())
            {
                XamlWriter.Save(rc, ms);
                ms.Flush();
                // GetBuffer returns the whole underlying array, which can be longer than the data,
                // so the stream is trimmed to the written length and decoding stops at Length.
                ms.SetLength(ms.Position);
                ms.Seek(0, SeekOrigin.Begin);
                string xamlText = Encoding.UTF8.GetString(ms.GetBuffer(), 0, (int)ms.Length);

                if (p != null || p.Length != 0)
                {
                    // The first pass replaces markers written as XML comments, <!-- %n% -->, so
                    // the comment delimiters vanish together with the marker.
                    Regex rx = new Regex("<!-- %(\\d+)% -->", RegexOptions.Compiled);
                    xamlText = rx.Replace(xamlText, new MatchEvaluator(match =>
                    {
                        int result;
                        if (Int32.TryParse(match.Groups[1].Value, out result))
                        {
                            // An index past the end of p, or a null argument, yields empty text
                            // instead of throwing.
                            if (result >= p.Length || p[result] == null)
                                return String.Empty;

                            // Escaping &, <, >, quotes and apostrophes keeps argument text from
                            // breaking the XAML when it is parsed again.
                            return SecurityElement.Escape(p[result].ToString());
                        }

                        return String.Empty;
                    }));

                    // The second pass handles bare %n% markers left anywhere else, such as inside
                    // attribute values, using the same index rules.
                    Regex rx2 = new Regex("%(\\d+)%", RegexOptions.Compiled);
                    xamlText = rx2.Replace(xamlText, new MatchEvaluator(match =>
                    {
                        int result;
                        if (Int32.TryParse(match.Groups[1].Value, out result))
                        {
                            if (result >= p.Length || p[result] == null)
                                return String.Empty;

                            return SecurityElement.Escape(p[result].ToString());
                        }

                        return String.Empty;
                    }));
                }

                // The substituted text is written back into the same stream from its start;
                // SetLength afterwards cuts off any leftover bytes when the new text is shorter.
                ms.Seek(0, SeekOrigin.Begin);

                // Disposing the StreamWriter also closes the MemoryStream, so XamlReader.Load has
                // to run inside this block.
                using (StreamWriter sw = new StreamWriter(ms, Encoding.UTF8))
                {
                    sw.Write(xamlText);
                    sw.Flush();
                    ms.SetLength(ms.Position);
                    ms.Seek(0, SeekOrigin.Begin);
                    rc = (FrameworkContentElement)XamlReader.Load(ms);
                }
            }

            return rc;
        }

        /// <summary>
        /// Gets a visual element from the resources dictionary
        /// </summary>
        /// <param name="key">Key to search for</param>
        /// <param name="rtfvalue">The Rtf string to update it to</param>
        /// <returns>the element found</returns>
        protected FrameworkContentElement GetRtfResource(string key, string rtfvalue)
        {
            // Copies the resource named key through a XAML round trip, then looks in the copy for
            // an element named theRichTextBox and loads rtfvalue into it; if that element is
            // missing, the copy is returned unchanged.
            MemoryStream stream = new MemoryStream();
            XamlWriter.Save((FrameworkContentElement)_resources.FindResource(key), stream);
            stream.Flush();
            stream.SetLength(stream.Position);
            stream.Seek(0, SeekOrigin.Begin);
            string xamlText = Encoding.UTF8.GetString(stream.GetBuffer(), 0, (int)stream.Length);

            byte[] byteText = Encoding.UTF8.GetBytes(xamlText);
            stream.Write(byteText, 0, byteText.Length);
            stream.Flush();
            stream.SetLength(stream.Position);
            stream.Seek(0, SeekOrigin.Begin);
            FrameworkContentElement docContainer = (FrameworkContentElement)XamlReader.Load(stream);

            // FindName on the parsed copy searches the copy's own namescope, so the original
            // resource is left untouched.
            BindableRichTextBox contents = docContainer.FindName("theRichTextBox") as BindableRichTextBox;
            if (contents != null)
            {
                contents.Rtf = rtfvalue;

                //we need to do this so as to be able to print out professional looking reports
                contents.Document.Background = Brushes.White;
                // White backgrounds and zero page padding, padding, margin and border remove the
                // editor's default spacing and frame, so the text prints flush with the template's
                // layout.
                contents.Document.IsEnabled = true;
                contents.Document.PagePadding = new Thickness(0);
                contents.BorderThickness = new Thickness(0);
                contents.Background = Brushes.White;
                contents.Padding = new Thickness(0);
                contents.Margin = new Thickness(0);
                contents.Document.OverridesDefaultStyle = true;
            }
            stream.Close();
            stream.Dispose();
            return docContainer;
        }


        /// <summary>
        /// This method will relayout the UI.
        /// We need this in order to recompute the size appropriate for the page before we print
        /// </summary>
        /// <param name="theVisual">BasePrintVisual to relayout</param>
        /// <param name="marginLeft"></param>
        /// <param name="marginTop"></param>
        protected virtual void Relayout(BasePrintVisual theVisual, double marginLeft, double marginTop)
        {
            // Measuring with unbounded height at the full printable width makes DesiredSize.Height
            // the visual's natural height; the visual is then arranged at the given offset with
            // exactly that height.
            if (theVisual != null)
            {
                // UpdateLayout first flushes any pending layout, so that Measure starts from
                // current child sizes.
                theVisual.UpdateLayout();
                theVisual.Measure(new Size(m_PrintableArea.Width, Double.PositiveInfinity));
                theVisual.Arrange(new Rect(marginLeft, marginTop, m_PrintableArea.Width, theVisual.DesiredSize.Height));
            }
        }

        /// <summary>
        /// Relayout method for the RichText Controls
        /// </summary>
        /// <param name="theVisual"></param>
        /// <param name="marginLeft"></param>
        /// <param name="marginTop"></param>
        protected virtual void Relayout(RichTextBox theVisual, double marginLeft, double marginTop)
        {
            // The RichTextBox counterpart, called by CreateScrollerContainer and again after each
            // padding change in the RichTextBox spacer pass.
            if (theVisual != null)
            {
                theVisual.UpdateLayout();
                theVisual.Measure(new Size(m_PrintableArea.Width, Double.PositiveInfinity));
                theVisual.Arrange(new Rect(marginLeft, marginTop, m_PrintableArea.Width, theVisual.DesiredSize.Height));
            }
        }

        /// <summary>
        /// This method is used to adjust the position of the pagespacers and compute them
        /// </summary>
        /// <param name="margins"></param>
        protected virtual void AdjustSpacers(Thickness margins, BasePrintVisual theVisual)
        {
            // Walks the rows from top to bottom, tracking the space left on the current page. When
            // a row fits but that row plus the next does not, the spacer at the same index in
            // RDSpacers is sized to push the next row onto a new page. RDSpacers therefore needs
            // at least as many entries as RDRows.
            if (theVisual != null && theVisual.RDRows != null)
            {
                double theHeight = this.m_PrintableArea.Height - margins.Top - margins.Bottom;
                int pages = 0;
                double currentUsedSpace = 0.0;
                if (theVisual.HeaderRow != null)
                {
                    // The header's height counts only against the first page; after each break,
                    // remainingSpace resets to the full content height.
                    currentUsedSpace = theVisual.HeaderRow.ActualHeight;
                }
                double remainingSpace = theHeight - currentUsedSpace;
                for (int i = 0; i < theVisual.RDRows.Count; i++)
                {
                    double currentRowHeight = theVisual.RDRows[i].ActualHeight;
                    double nextRowHeight = 0;
                    // For the last row the next height stays 0, so the combined test equals the
                    // single-row test and no trailing spacer is added.
                    if (theVisual.RDRows.Count > i + 1)
                    {
                        nextRowHeight = theVisual.RDRows[i + 1].ActualHeight;
                    }
                    bool currentRowFitsInRemainingSpace = true;
                    bool combinedNextRowsFitInRemainingSpace = true;
                    if (currentRowHeight > remainingSpace)
                    {
                        //We don't have enough room for this row
                        currentRowFitsInRemainingSpace = false;
                    }
                    if ((currentRowHeight + nextRowHeight) > remainingSpace)
                    {
                        combinedNextRowsFitInRemainingSpace = false;
                    }
                    if (currentRowFitsInRemainingSpace == true)
                    {
                        //Our current row fits in the remaining space
                        if (combinedNextRowsFitInRemainingSpace == false)
                        {
                            //we need to add a new page
                            //add the current row to the current page
                            currentUsedSpace += currentRowHeight;
                            remainingSpace -= currentRowHeight;
                            //compute the new spacer for the current page.
                            double theSpacerHeight = remainingSpace + margins.Top + margins.Bottom;
                            // Example: a 1000-high page with margins of 50 and 50 leaves 900; a
                            // 100 header leaves 800, a 300 row leaves 500, and a second 300 row
                            // leaves 200 because a third would not fit, so that spacer becomes 200
                            // + 100 = 300.
                            theVisual.RDSpacers[i].Height = new GridLength(theSpacerHeight);

                            currentUsedSpace += remainingSpace;
                            remainingSpace = 0;
                            // Relayout applies the new spacer height to the visual, so its
                            // ActualHeight and later positions include the inserted gap.
                            this.Relayout(theVisual, 0, 0);
                            pages++;

                            currentUsedSpace = 0.0;
                            remainingSpace = theHeight;
                        }
                        else
                        {
                            currentUsedSpace += currentRowHeight;
                            remainingSpace -= currentRowHeight;
                        }
                    }
                    else
                    {
                        // A row that does not fit is still subtracted, which leaves remainingSpace
                        // negative; no spacer is set for it here.
                        currentUsedSpace += currentRowHeight;
                        remainingSpace -= currentRowHeight;
                    }
                }
            }
        }

        /// <summary>
        /// This method is used to adjust the position of the pagespacers and compute them
        /// </summary>
        /// <param name="margins"></param>
        protected virtual void AdjustSpacers(Thickness margins, RichTextBox theVisual)
        {
            // Each block's vertical extent comes from the character rectangles at its start and
            // end, widened by its top and bottom margin, padding and border. Taking these offsets
            // modulo the page height gives positions within a page. Spacers are collected during
            // the scan and applied only afterwards, so every block position is read from the same
            // layout.
            List<KeyValuePair<Block, double>> spacerList = new List<KeyValuePair<Block, double>>();
            if (theVisual != null && theVisual.Document != null && theVisual.Document.Blocks != null
                && theVisual.Document.Blocks.Count > 0)
            {
                double theHeight = this.m_PrintableArea.Height - margins.Top - margins.Bottom;
                double theWidth = this.m_PrintableArea.Width;
                double marginLeft = margins.Left;
                double marginRight = margins.Right;

                double currentUsedSpace = 0.0;
                double remainingSpace = theHeight - currentUsedSpace;

                for (int i = 0; i < theVisual.Document.Blocks.Count; i++)
                {
                    Block currentRow = theVisual.Document.Blocks.ElementAt(i);
                    // The union of the caret rectangles at the block's start and end spans its
                    // text vertically, in the RichTextBox's coordinates.
                    Rect currentRect = currentRow.ContentStart.GetCharacterRect(LogicalDirection.Backward);
                    currentRect.Union(currentRow.ContentEnd.GetCharacterRect(LogicalDirection.Forward));
                    double currentBlockMarginTop = 0.0;
                    double currentBlockMarginBottom = 0.0;
                    double currentBlockPaddingTop = 0.0;
                    double currentBlockPaddingBottom = 0.0;
                    double currentBlockBorderTop = 0.0;
                    double currentBlockBorderBottom = 0.0;
                    // NaN values, for example an automatic margin, are treated as 0 so they do not
                    // turn the whole offset into NaN.
                    if (!double.IsNaN(currentRow.Margin.Top))
                    {
                        currentBlockMarginTop = currentRow.Margin.Top;
                    }
                    if (!double.IsNaN(currentRow.Margin.Bottom))
                    {
                        currentBlockMarginBottom = currentRow.Margin.Bottom;
                    }
                    if (!double.IsNaN(currentRow.Padding.Top))
                    {
                        currentBlockPaddingTop = currentRow.Padding.Top;
                    }
                    if (!double.IsNaN(currentRow.Padding.Bottom))
                    {
                        currentBlockPaddingBottom = currentRow.Padding.Bottom;
                    }
                    if (!double.IsNaN(currentRow.BorderThickness.Top))
                    {
                        currentBlockBorderTop = currentRow.BorderThickness.Top;
                    }
                    if (!double.IsNaN(currentRow.BorderThickness.Bottom))
                    {
                        currentBlockBorderBottom = currentRow.BorderThickness.Bottom;
                    }

                    double currentElementTopOffset = currentRect.Top - currentBlockMarginTop - currentBlockPaddingTop - currentBlockBorderTop;
                    double currentElementBottomOffset = currentRect.Bottom + currentBlockMarginBottom +
                                                        currentBlockPaddingBottom + currentBlockBorderBottom;

                    // Example: with a 900 content height, a block top at 1850 gives an in-page top
                    // of 50.
                    double currentTop = currentElementTopOffset % theHeight;
                    double currentBottom = currentElementBottomOffset % theHeight;

                    double nextElementTopOffset = -1;
                    double nextElementBottomOffset = -1;
                    double nextTop = -1;
                    double nextBottom = -1;

                    int currentPage = (int)Math.Floor(currentElementTopOffset / theHeight);

                    currentUsedSpace = currentTop;
                    remainingSpace = theHeight - currentUsedSpace;

                    Block nextRow = null;
                    Rect nextRect;
                    if (theVisual.Document.Blocks.Count > i + 1)
                    {
                        nextRow = theVisual.Document.Blocks.ElementAt(i + 1);
                        nextRect = nextRow.ContentStart.GetCharacterRect(LogicalDirection.Backward);
                        nextRect.Union(nextRow.ContentEnd.GetCharacterRect(LogicalDirection.Forward));
                        currentBlockMarginTop = 0.0;
                        currentBlockMarginBottom = 0.0;
                        currentBlockPaddingTop = 0.0;
                        currentBlockPaddingBottom = 0.0;
                        currentBlockBorderTop = 0.0;
                        currentBlockBorderBottom = 0.0;
                        if (!double.IsNaN(currentRow.Margin.Top))
                        {
                            currentBlockMarginTop = currentRow.Margin.Top;
                        }
                        if (!double.IsNaN(currentRow.Margin.Bottom))
                        {
                            currentBlockMarginBottom = currentRow.Margin.Bottom;
                        }
                        if (!double.IsNaN(currentRow.Padding.Top))
                        {
                            currentBlockPaddingTop = currentRow.Padding.Top;
                        }
                        if (!double.IsNaN(currentRow.Padding.Bottom))
                        {
                            currentBlockPaddingBottom = currentRow.Padding.Bottom;
                        }
                        if (!double.IsNaN(currentRow.BorderThickness.Top))
                        {
                            currentBlockBorderTop = currentRow.BorderThickness.Top;
                        }
                        if (!double.IsNaN(currentRow.BorderThickness.Bottom))
                        {
                            currentBlockBorderBottom = currentRow.BorderThickness.Bottom;
                        }

                        nextElementTopOffset = nextRect.Top - currentBlockMarginTop - currentBlockPaddingTop - currentBlockBorderTop;
                        nextElementBottomOffset = nextRect.Bottom + currentBlockMarginBottom +
                                                    currentBlockPaddingBottom + currentBlockBorderBottom;

                        nextTop = nextElementTopOffset % theHeight;
                        nextBottom = nextElementBottomOffset % theHeight;
                    }

                    bool currentRowFitsInRemainingSpace = true;
                    bool nextRowFitsInRemainingSpace = true;
                    // An in-page top greater than the in-page bottom means the bottom wrapped past
                    // a page edge, so the block straddles two pages; for example, 850 to 950 on a
                    // 900 page gives 850 and 50.
                    if (currentTop > currentBottom)
                    {
                        //We don't have enough room for this row
                        currentRowFitsInRemainingSpace = false;
                    }
                    if (nextTop != -1)
                    {
                        // The next block also counts as not fitting when its in-page top is below
                        // the current block's top, which means it begins on a later page.
                        if (nextTop > nextBottom || nextTop < currentTop)
                        {
                            nextRowFitsInRemainingSpace = false;
                        }
                    }

                    if (currentRowFitsInRemainingSpace == true)
                    {
                        //Our current row fits in the remaing space
                        if (nextRowFitsInRemainingSpace == false)
                        {

                            Block sectionsBreakBlock = null;
                            // Only blocks whose Name starts with "sectionBreak" receive spacers,
                            // and the current block is preferred over the next; the spacer equals
                            // the rest of the page below the current block's top, plus both
                            // margins.
                            if (currentRow != null && currentRow.Name != null && currentRow.Name.StartsWith("sectionBreak"))
                            {
                                //compute the new spacer for the current page.
                                sectionsBreakBlock = currentRow;
                                spacerList.Add(new KeyValuePair<Block, double>(sectionsBreakBlock, remainingSpace + margins.Top + margins.Bottom));
                            }
                            else if (nextRow != null && nextRow.Name != null && nextRow.Name.StartsWith("sectionBreak"))
                            {
                                sectionsBreakBlock = nextRow;
                                spacerList.Add(new KeyValuePair<Block, double>(sectionsBreakBlock, remainingSpace + margins.Top + margins.Bottom));
                            }
                        }
                    }
                }

                if (spacerList != null && spacerList.Count > 0)
                {
                    foreach (KeyValuePair<Block, double> kvp in spacerList)
                    {
                        Block theSectionBreakBlock = kvp.Key;
                        double theSpacerHeight = kvp.Value;
                        if (theSectionBreakBlock != null && theSectionBreakBlock.Name != null && theSectionBreakBlock.Name.StartsWith("sectionBreak"))
                        {
                            // The spacer is added to the top padding of the section-break block,
                            // which moves it and everything after it down.
                            theSectionBreakBlock.Padding = new Thickness(theSectionBreakBlock.Padding.Left,
                                    theSectionBreakBlock.Padding.Top + theSpacerHeight,
                                    theSectionBreakBlock.Padding.Right,
                                    theSectionBreakBlock.Padding.Bottom);
                            // The layout is redone after each change, so the next spacer is
                            // applied to an updated layout.
                            this.Relayout(theVisual, 0, 0);
                        }
                        else if (theSectionBreakBlock.NextBlock != null && theSectionBreakBlock.NextBlock.Name != null && theSectionBreakBlock.NextBlock.Name.StartsWith("sectionBreak"))
                        {
                            theSectionBreakBlock.NextBlock.Padding = new Thickness(theSectionBreakBlock.NextBlock.Padding.Left,
                                    theSectionBreakBlock.NextBlock.Padding.Top,
                                    theSectionBreakBlock.NextBlock.Padding.Right,
                                    theSectionBreakBlock.NextBlock.Padding.Bottom + theSpacerHeight);
                            this.Relayout(theVisual, 0, 0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Splits theDoc into pages in place, using the shared RichTextBox to measure. Each block
        /// is cloned and appended to it, and the overflow test allows a fixed 30 units of slack. A
        /// block that overflows is handled by type: empty paragraphs are deleted, a Section gets
        /// BreakPageBefore, and any other block is wrapped in a new Section that breaks before it.
        /// Because it uses the static box, concurrent calls would interfere.
        /// </summary>
        public static void AdjustSpacers(Size printableArea, Thickness margins, FlowDocument theDoc)
        {
            double theHeight = printableArea.Height - margins.Top - margins.Bottom;
            double theWidth = printableArea.Width;
            double marginLeft = margins.Left;
            double marginRight = margins.Right;

            RichTextBox myRtb = m_rtb;
            // The measuring surface is emptied and given a fresh FlowDocument whose page width and
            // padding match the print page, so measured heights match the printed layout.
            m_rtb.Document.Blocks.Clear();
            m_rtb.Padding = new Thickness(0);
            m_rtb.Document = new FlowDocument();
            m_rtb.Document.PagePadding = margins;
            m_rtb.Document.PageWidth = printableArea.Width;
            m_rtb.Measure(new Size(printableArea.Width, Double.PositiveInfinity));
            m_rtb.Document.PagePadding = margins;
            m_rtb.Measure(new Size(printableArea.Width, Double.PositiveInfinity));
            m_rtb.Arrange(new Rect(0, 0, printableArea.Width, m_rtb.DesiredSize.Height));
            m_rtb.UpdateLayout();

            Block currentBlock = theDoc.Blocks.FirstBlock;
            while (currentBlock != null)
            {
                MemoryStream ms = new MemoryStream();
                XamlWriter.Save(currentBlock, ms);
                ms.Flush();
                ms.Seek(0, SeekOrigin.Begin);
                // A Block can belong to only one document, so a XAML clone is measured instead of
                // moving the original out of theDoc.
                Block theNewBlock = (Block)XamlReader.Load(ms);

                m_rtb.Document.Blocks.Add(theNewBlock);
                m_rtb.Measure(new Size(printableArea.Width, Double.PositiveInfinity));
                m_rtb.Arrange(new Rect(0, 0, printableArea.Width, m_rtb.DesiredSize.Height));
                m_rtb.UpdateLayout();

                // Example: a 1056-high page with a bottom margin of 48 overflows once the
                // accumulated height passes 978.
                if (m_rtb.DesiredSize.Height > (printableArea.Height - margins.Bottom - 30))
                {
                    if (currentBlock is Paragraph && (currentBlock as Paragraph).Inlines.Count == 0)
                    {
                        // The next block is read before Remove, because the removed block is no
                        // longer linked into theDoc.
                        Block tmpBlock = currentBlock.NextBlock;
                        theDoc.Blocks.Remove(currentBlock);
                        currentBlock = tmpBlock;
                        m_rtb.Document.Blocks.Remove(theNewBlock);
                    }
                    else
                    {
                        // Clearing the surface starts a new page, so later heights are counted
                        // from that page's top.
                        m_rtb.Document.Blocks.Clear();
                        m_rtb.Measure(new Size(printableArea.Width, Double.PositiveInfinity));
                        m_rtb.Arrange(new Rect(0, 0, printableArea.Width, m_rtb.DesiredSize.Height));
                        m_rtb.UpdateLayout();

                        if (currentBlock is Section)
                        {
                            currentBlock.BreakPageBefore = true;
                            // The clone goes back in as the first content of the new page, and the
                            // loop moves on to the next block.
                            m_rtb.Document.Blocks.Add(theNewBlock);
                            currentBlock = currentBlock.NextBlock;
                        }
                        else
                        {
                            Block prevBlock = currentBlock.PreviousBlock;
                            theDoc.Blocks.Remove(currentBlock);
                            Section sec = new Section(currentBlock);
                            sec.BreakPageBefore = true;
                            // The first block reaching here has no previous block, so it goes
                            // back at the start of the document.
                            if (prevBlock != null)
                                theDoc.Blocks.InsertAfter(prevBlock, sec);
                            else if (theDoc.Blocks.FirstBlock != null)
                                theDoc.Blocks.InsertBefore(theDoc.Blocks.FirstBlock, sec);
                            else
                                theDoc.Blocks.Add(sec);
                            // The loop rechecks the new Section on an empty surface; if it still
                            // overflows, the Section branch marks it and advances, so the block is
                            // not wrapped again.
                            currentBlock = sec;
                        }
                    }
                }
                else
                {
                    currentBlock = currentBlock.NextBlock;
                }
            }
        }


        /// <summary>
        /// Sets the visual's bottom margin to the gap up to the next multiple of the page height,
        /// which pads the content toward whole pages. Example: a height of 2500 on a 1056 page
        /// leaves 388 on the last page, so the bottom margin is 668; an exact multiple adds a full
        /// page height.
        /// </summary>
        protected virtual void CreateScrollerContainer(BasePrintVisual theVisual, Thickness margins)
        {
            m_Scroller = new ScrollViewer();

            double theWidth = m_PrintableArea.Width;
            double diffOverWidth = theVisual.ActualWidth % m_PrintableArea.Width;
            double theHeight = m_PrintableArea.Height;
            double diffOverHeight = theVisual.ActualHeight % m_PrintableArea.Height;

            double marginLeft = margins.Left;
            double marginTop = margins.Top;
            double marginRight = margins.Right;
            double marginBottom = m_PrintableArea.Height - ((theVisual.ActualHeight) % m_PrintableArea.Height);

            Thickness theVisualMargin = new Thickness(marginLeft, marginTop, marginRight, marginBottom);
            theVisual.Margin = theVisualMargin;

            m_Scroller.HorizontalAlignment = HorizontalAlignment.Stretch;
            m_Scroller.HorizontalContentAlignment = HorizontalAlignment.Stretch;

            m_Scroller.Content = theVisual;
            // With hidden scroll bars no bar is drawn on a page, yet GetPage can still scroll by
            // setting the offset.
            m_Scroller.CanContentScroll = true;
            m_Scroller.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            m_Scroller.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;

            //force a rationalization of invalidation cache
            m_Scroller.Measure(m_PrintableArea);
            // Measure and Arrange at the printable width set ActualWidth, which GetPage uses as
            // the page width.
            m_Scroller.Arrange(new Rect(new Point(), new Size(m_PrintableArea.Width, m_Scroller.DesiredSize.Height)));
            m_Scroller.UpdateLayout();
        }

        /// <summary>
        /// Same as the BasePrintVisual version, except that it first lays out the RichTextBox at
        /// the margin offset so ActualHeight is current.
        /// </summary>
        protected virtual void CreateScrollerContainer(RichTextBox theVisual, Thickness margins)
        {
            m_Scroller = new ScrollViewer();

            this.Relayout(theVisual, margins.Left, margins.Top);

            double theWidth = m_PrintableArea.Width;
            double diffOverWidth = theVisual.ActualWidth % m_PrintableArea.Width;
            double theHeight = m_PrintableArea.Height;
            double diffOverHeight = theVisual.ActualHeight % m_PrintableArea.Height;

            double marginLeft = margins.Left;
            double marginTop = margins.Top;
            double marginRight = margins.Right;
            double marginBottom = m_PrintableArea.Height - ((theVisual.ActualHeight) % m_PrintableArea.Height);

            Thickness theVisualMargin = new Thickness(marginLeft, marginTop, marginRight, marginBottom);
            theVisual.Margin = theVisualMargin;

            m_Scroller.HorizontalAlignment = HorizontalAlignment.Stretch;
            m_Scroller.HorizontalContentAlignment = HorizontalAlignment.Stretch;

            m_Scroller.Content = theVisual;
            m_Scroller.CanContentScroll = true;
            m_Scroller.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            m_Scroller.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;

            //force a rationalization of invalidation cache
            m_Scroller.Measure(m_PrintableArea);
            m_Scroller.Arrange(new Rect(new Point(), new Size(m_PrintableArea.Width, m_Scroller.DesiredSize.Height)));
            m_Scroller.UpdateLayout();
        }

        #endregion

        #region override of Document paginator

        /// <summary>
        /// pagination function
        /// </summary>
        /// <param name="pageNumber"></param>
        /// <returns></returns>
        public override DocumentPage GetPage(int pageNumber)
        {
            //some parts of this calculation is intentional in that we only want ints. double has high precision
            //but in some calculations will never actually reach zero.  this is problem for the print preview.
            int verticalOffset = 0;

            // Each page is the full printable height except the last, which gets only the
            // remaining content; both values are truncated to int. Example: height 2500 on a 1056
            // page gives 1056 for page 0 and 2500 - 2112 = 388 for page 2.
            if (m_PrintVisual != null)
            {
                verticalOffset = Math.Min((int)m_PrintableArea.Height,
                    (int)(m_PrintVisual.ActualHeight - (pageNumber * m_PrintableArea.Height)));
            }
            else if (m_rtb != null)
            {
                verticalOffset = Math.Min((int)m_PrintableArea.Height, (int)(m_rtb.ActualHeight - (pageNumber * m_PrintableArea.Height)));
            }

            // Page n scrolls n page heights down; the scroller itself is the page visual, so each
            // page shows only the part scrolled into view.
            m_Scroller.ScrollToVerticalOffset(pageNumber * m_PrintableArea.Height);
            m_Scroller.UpdateLayout();
            // The bleed box is an empty Rect, and the content box is the same cropped width and
            // height as the page.
            return new DocumentPage(m_Scroller, new Size(m_Scroller.ActualWidth, verticalOffset),
                new Rect(), new Rect(0, 0, m_Scroller.ActualWidth, verticalOffset));
        }

        // IsPageCountValid
        public override bool IsPageCountValid
        {
            get
            {
                // Pagination is done eagerly when the content is built, so the count is never
                // reported as still being computed.
                return true;
            }
        }

        // PageCount
        public override int PageCount
        {
            get
            {
                //round up, ex: 3.4 = 4 pages, 3.0 = 3 pages
                if (m_PrintVisual != null)
                {
                    //round up, ex: 3.4 = 4 pages, 3.0 = 3 pages
                    var rounded = (int)(m_PrintVisual.ActualHeight / m_PrintableArea.Height);
                    // Example: 2500 / 1056 gives 2 whole pages with a remainder of 388, so 3
                    // pages; a fractional remainder below 1 truncates to 0 and adds no page.
                    int remainder = (int)(m_PrintVisual.ActualHeight % m_PrintableArea.Height);
                    return rounded + (remainder > 0 ? 1 : 0);
                }
                else if (m_rtb != null)
                {
                    //round up, ex: 3.4 = 4 pages, 3.0 = 3 pages
                    var rounded = (int)(m_rtb.ActualHeight / m_PrintableArea.Height);
                    int remainder = (int)(m_rtb.ActualHeight % m_PrintableArea.Height);
                    return rounded + (remainder > 0 ? 1 : 0);
                }
                return 0;
            }
        }

        // PageSize
        public override Size PageSize
        {
            // Stored only; GetPage takes its sizes from m_PrintableArea and the scroller, not from
            // this property.
            get;
            set;
        }

        // Source
        public override IDocumentPaginatorSource Source
        {
            get { return this; }
        }

        #endregion

        #region IDocumentPaginatorSource

        // DocumentPaginator
        public DocumentPaginator DocumentPaginator
        {
            get { return this; }
        }

        #endregion

    } // class

}// namespace
