/*
 * Wraps a RichTextBox named theView as a reusable rich-text editor and exposes the formatting of
 * its current selection as read/write properties, with matching static helpers that work on any
 * RichTextBox. Most instance getters and setters route through the private
 * GetSelectionProperty/SetSelectionProperty pair or call the static Set* helpers with theView, so
 * the control and outside callers such as a styling toolbar share one code path. Content moves in
 * and out as RTF through MemoryStreams, through .rtf files, and through copies made for printing
 * and an in-memory XPS print preview. root_Loaded attaches four RichTextBox handlers and Dispose
 * removes them again. Selection and text changes update IsDirty, refresh ToolbarReference and are
 * raised again as the Editor's own bubbling routed events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.IO;
using System.Printing;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.IO.Packaging;
using System.Windows.Input;
using CPSProUI.i18n;

namespace CPSProUI.Controls
{
  using PrintDialog = System.Windows.Controls.PrintDialog;

  /// <summary>
  /// Interaction logic for Editor.xaml
  /// </summary>
  public partial class Editor : UserControl, IDisposable
  {
    #region DependencyProperties

    /// <summary>
    /// SelectionFontFamilyProperty - Font Family of the selected text.
    /// </summary>
    public static readonly DependencyProperty SelectionFontFamilyProperty =
      DependencyProperty.Register("SelectionFontFamily",
      typeof(FontFamily),
      typeof(Editor)
    );

    /// <summary>
    /// SelectionFontSizeProperty - Font size of the selected text.
    /// </summary>
    public static readonly DependencyProperty SelectionFontSizeProperty =
      DependencyProperty.Register("SelectionFontSize",
      typeof(double),
      typeof(Editor)
    );

    /// <summary>
    /// SelectionIsBoldProperty - weight of the selected text is Bold?
    /// </summary>
    public static readonly DependencyProperty SelectionIsBoldProperty =
      DependencyProperty.Register("SelectionIsBold",
      typeof(bool),
      typeof(Editor)
    );

    /// <summary>
    /// SelectionIsItalicProperty - Is the style of the selected text is Italic?
    /// </summary>
    public static readonly DependencyProperty SelectionIsItalicProperty =
      DependencyProperty.Register("SelectionIsItalic",
      typeof(bool),
      typeof(Editor)
    );

    /// <summary>
    /// SelectionIsUnderlineProperty - Is the TextDecoration property of the selected text is set to Underline?
    /// </summary>
    public static readonly DependencyProperty SelectionIsUnderlineProperty =
      DependencyProperty.Register("SelectionIsUnderline",
      typeof(bool),
      typeof(Editor)
    );

    /// <summary>
    /// SelectionIsLeftAlignedProperty - Is the paragraph alignment of the selected text is set to Alignment.Left?
    /// </summary>
    public static readonly DependencyProperty SelectionIsLeftAlignedProperty =
      DependencyProperty.Register("SelectionIsLeftAligned",
      typeof(bool),
      typeof(Editor)
    );

    /// <summary>
    /// SelectionIsRightAlignedProperty - Is the paragraph alignment of the selected text is set to Alignment.Right?
    /// </summary>
    public static readonly DependencyProperty SelectionIsRightAlignedProperty =
      DependencyProperty.Register("SelectionIsRightAligned",
      typeof(bool),
      typeof(Editor)
    );

    /// <summary>
    /// SelectionIsCenterAlignedProperty - Is the paragraph alignment of the selected text is set to Alignment.Center?
    /// </summary>
    public static readonly DependencyProperty SelectionIsCenterAlignedProperty =
      DependencyProperty.Register("SelectionIsCenterAligned",
      typeof(bool),
      typeof(Editor)
    );

    /// <summary>
    /// SelectionIsJustifyAlignedProperty - Is the paragraph alignment of the selected text is set to Alignment.Justify?
    /// </summary>
    public static readonly DependencyProperty SelectionIsJustifyAlignedProperty =
      DependencyProperty.Register("SelectionIsJustifyAligned",
      typeof(bool),
      typeof(Editor)
    );

    /// <summary>
    /// SelectionIsBulletedProperty - Is the selected text is in a list item?
    /// </summary>
    public static readonly DependencyProperty SelectionIsBulletedProperty =
      DependencyProperty.Register("SelectionIsBulleted",
      typeof(bool),
      typeof(Editor)
    );

    /// <summary>
    /// SelectionBrushProperty - Represents the selected text foreground Brush.
    /// </summary>
    public static readonly DependencyProperty SelectionBrushProperty =
      DependencyProperty.Register("SelectionBrush",
      typeof(Brush),
      typeof(Editor),
      new UIPropertyMetadata(Brushes.Black)
    );

    /// <summary>
    /// IsDirtyProperty - Has the RichTextBox control has its document changed since last loaded from xaml or RTF file? Default is False.
    /// </summary>
    public static readonly DependencyProperty IsDirtyProperty =
      DependencyProperty.Register("IsDirty",
      typeof(bool),
      typeof(Editor),
      new UIPropertyMetadata(false)
    );

    /// <summary>
    /// CanUndo - Does the document has undo queue?
    /// </summary>
    public static readonly DependencyProperty CanUndoProperty =
      DependencyProperty.Register("CanUndo",
      typeof(bool),
      typeof(Editor),
      new UIPropertyMetadata(false)
    );

    /// <summary>
    /// CanRedo - Does the document has redo queue?
    /// </summary>
    public static readonly DependencyProperty CanRedoProperty =
      DependencyProperty.Register("CanRedo",
      typeof(bool),
      typeof(Editor),
      new UIPropertyMetadata(false)
    );

    /// <summary>
    /// UseSpellCheckingProperty - is spell checker is in use. default is false.
    /// </summary>
    public static readonly DependencyProperty UseSpellCheckingProperty =
      DependencyProperty.Register("UseSpellChecking",
      typeof(bool),
      typeof(Editor),
      new UIPropertyMetadata(false)
    );

    /// <summary>
    /// AutoFillPageSize
    /// </summary>
    public static readonly DependencyProperty AutoFillPageSizeProperty =
      DependencyProperty.Register("AutoFillPageSize",
      typeof(bool),
      typeof(Editor),
      new UIPropertyMetadata(false)
    );

    /// <summary>
    /// HorizontalScrollBarVisibilityProperty
    /// </summary>
    public static readonly DependencyProperty HorizontalScrollBarVisibilityProperty =
      DependencyProperty.Register("HorizontalScrollBarVisibility",
      typeof(ScrollBarVisibility),
      typeof(Editor),
      new UIPropertyMetadata(ScrollBarVisibility.Auto)
    );

    /// <summary>
    /// VerticalScrollBarVisibilityProperty
    /// </summary>
    public static readonly DependencyProperty VerticalScrollBarVisibilityProperty =
      DependencyProperty.Register("VerticalScrollBarVisibility",
      typeof(ScrollBarVisibility),
      typeof(Editor),
      new UIPropertyMetadata(ScrollBarVisibility.Auto)
    );

    /// <summary>
    /// InternalPadding
    /// </summary>
    public static readonly DependencyProperty InternalPaddingProperty =
      DependencyProperty.Register("InternalPadding",
      typeof(Thickness),
      typeof(Editor),
      new UIPropertyMetadata(new Thickness(0))
    );

    /// <summary>
    /// InternalMargin
    /// </summary>
    public static readonly DependencyProperty InternalMarginProperty =
      DependencyProperty.Register("InternalMargin",
      typeof(Thickness),
      typeof(Editor),
      new UIPropertyMetadata(new Thickness(0))
    );

    /// <summary>
    /// InternalWidth
    /// </summary>
    public static readonly DependencyProperty InternalWidthProperty =
      DependencyProperty.Register("InternalWidth",
      typeof(double),
      typeof(Editor),
      new UIPropertyMetadata(double.NaN)
    );

    /// <summary>
    /// InternalHeight
    /// </summary>
    public static readonly DependencyProperty InternalHeightProperty =
      DependencyProperty.Register("InternalHeight",
      typeof(double),
      typeof(Editor),
      new UIPropertyMetadata(double.NaN)
    );

    /// <summary>
    /// InternalMaxWidth
    /// </summary>
    public static readonly DependencyProperty InternalMaxWidthProperty =
      DependencyProperty.Register("InternalMaxWidth",
      typeof(double),
      typeof(Editor),
      new UIPropertyMetadata(double.NaN)
    );

    /// <summary>
    /// InternalMaxHeight
    /// </summary>
    public static readonly DependencyProperty InternalMaxHeightProperty =
      DependencyProperty.Register("InternalMaxHeight",
      typeof(double),
      typeof(Editor),
      new UIPropertyMetadata(double.NaN)
    );

    /// <summary>
    /// InternalMinWidth
    /// </summary>
    public static readonly DependencyProperty InternalMinWidthProperty =
      DependencyProperty.Register("InternalMinWidth",
      typeof(double),
      typeof(Editor),
      new UIPropertyMetadata(double.NaN)
    );

    /// <summary>
    /// InternalMinHeight
    /// </summary>
    public static readonly DependencyProperty InternalMinHeightProperty =
      DependencyProperty.Register("InternalMinHeight",
      typeof(double),
      typeof(Editor),
      new UIPropertyMetadata(double.NaN)
    );

    /// <summary>
    /// Rtf - RTF string of the RichTextBox. You can bind this to store RTF string to database.
    /// </summary>
    public static DependencyProperty RtfProperty =
      DependencyProperty.Register("Rtf",
      typeof(string),
      typeof(Editor),
      new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.None, OnRtfChanged)
    );

    /// <summary>
    /// No Backing- Used to change backing background of the Text. changing to transparent (NoBacking) removes backing text fill background.
    /// </summary>
    public static DependencyProperty NoBackingProperty =
      DependencyProperty.Register("No Backing",
      typeof(bool),
      typeof(Editor),
      new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, OnNoBackingChanged)
    );

    /// <summary>
    /// SelectionFontFamily
    /// </summary>
    public FontFamily SelectionFontFamily
    {
      // The wrapper reads the live selection rather than calling GetValue, so the registered
      // SelectionFontFamilyProperty and this getter can disagree. WPF bindings and SetValue write
      // the dependency property directly and never run this getter or setter.
      get { return GetSelectionProperty<FontFamily>(TextElement.FontFamilyProperty); }
      set
      {
        // Uses the static font-family helper rather than SetSelectionProperty, so a caret with no
        // selection inside a paragraph takes that helper's empty-run or whole-inline path instead
        // of a plain range apply.
        SetSelectionFontFamily(theView, value);
      }
    }
    /// <summary>
    /// SelectionFontSize
    /// </summary>
    public double SelectionFontSize
    {
      get { return GetSelectionProperty<double>(TextElement.FontSizeProperty); }
      set
      {
        SetSelectionFontSize(theView, value);
      }
    }
    /// <summary>
    /// SelectionIsBold
    /// </summary>
    public bool SelectionIsBold
    {
      // Any weight at or above Bold counts, so ExtraBold and Black read as bold and SemiBold does
      // not. A selection with mixed weights yields default(FontWeight), which is below Bold, so it
      // reads as false.
      get { return GetSelectionProperty<FontWeight>(TextElement.FontWeightProperty) >= FontWeights.Bold; }
      set
      {
        SetSelectionProperty(TextElement.FontWeightProperty, value ? FontWeights.Bold : FontWeights.Normal);
      }
    }
    /// <summary>
    /// SelectionIsItalic
    /// </summary>
    public bool SelectionIsItalic
    {
      get
      {
        // Oblique is treated as italic here, but the setter only ever writes Italic or Normal, so
        // turning an Oblique selection "on" converts it to Italic.
        FontStyle fontStyle = GetSelectionProperty<FontStyle>(TextElement.FontStyleProperty);

        return (fontStyle == FontStyles.Italic || fontStyle == FontStyles.Oblique);
      }
      set
      {
        SetSelectionProperty(TextElement.FontStyleProperty, value ? FontStyles.Italic : FontStyles.Normal);

      }
    }
    /// <summary>
    /// SelectionIsUnderline
    /// </summary>
    public bool SelectionIsUnderline
    {
      get
      {
        // When decorations differ across the selection the range reports no single
        // TextDecorationCollection, the helper returns null, and the property reads false.
        TextDecorationCollection tdc = GetSelectionProperty<TextDecorationCollection>(Run.TextDecorationsProperty);

        if (tdc == null)
          return false;

        //create copy of TextDecorations to preserve original
        Dictionary<TextDecoration, object> atd = new Dictionary<TextDecoration, object>();

        // Every entry of the stock Underline collection is loaded as a key, and each decoration
        // found on the selection is removed. The selection counts as underlined only when no key
        // is left over.
        foreach (var v in TextDecorations.Underline)
          atd.Add(v, null);

        foreach (var v in tdc)
        {
          atd.Remove(v);
        }
        return atd.Count == 0;
      }
      set
      {
        // A null result, which is what mixed decorations across the selection produce, makes the
        // setter return without changing anything.
        TextDecorationCollection tdc = GetSelectionProperty<TextDecorationCollection>(Run.TextDecorationsProperty);

        if (tdc == null)
          return;

        //create copy of TextDecorations to preserve original
        TextDecorationCollection atd = new TextDecorationCollection(tdc);

        // Only the Underline entries are added or removed, so other decorations already in the
        // copy, such as a strikethrough, stay in place when the copy is applied.
        foreach (var v in TextDecorations.Underline)
        {
          if (value)
          {
            if (!atd.Contains(v))
              atd.Add(v);
          }
          else
          {
            if (atd.Contains(v))
              atd.Remove(v);
          }
        }
        // The edited copy replaces the whole TextDecorations value on every run in the selection.
        SetSelectionProperty(Run.TextDecorationsProperty, atd);
      }
    }
    /// <summary>
    /// SelectionIsLeftAligned
    /// </summary>
    public bool SelectionIsLeftAligned
    {
      get
      {
        return GetSelectionProperty<TextAlignment>(Block.TextAlignmentProperty) == TextAlignment.Left;
      }
      set
      {
        TextAlignment curValue = this.GetSelectionProperty<TextAlignment>(Block.TextAlignmentProperty);

        // Passing false does not clear the alignment; it applies Right. The other three alignment
        // setters fall back to Left instead.
        TextAlignment newValue = value
          ? TextAlignment.Left
          : TextAlignment.Right;

        this.SetSelectionProperty<TextAlignment>(Block.TextAlignmentProperty, newValue);
      }
    }
    /// <summary>
    /// SelectionIsRightAligned
    /// </summary>
    public bool SelectionIsRightAligned
    {
      get
      {
        return GetSelectionProperty<TextAlignment>(Block.TextAlignmentProperty) == TextAlignment.Right;
      }
      set
      {
        TextAlignment curValue = this.GetSelectionProperty<TextAlignment>(Block.TextAlignmentProperty);

        // Passing false applies Left, so clearing right alignment leaves the paragraphs left
        // aligned.
        TextAlignment newValue = value
          ? TextAlignment.Right
          : TextAlignment.Left;

        this.SetSelectionProperty<TextAlignment>(Block.TextAlignmentProperty, newValue);
      }
    }
    /// <summary>
    /// SelectionIsCenterAligned
    /// </summary>
    public bool SelectionIsCenterAligned
    {
      get
      {
        return GetSelectionProperty<TextAlignment>(Block.TextAlignmentProperty) == TextAlignment.Center;
      }
      set
      {
        TextAlignment curValue = this.GetSelectionProperty<TextAlignment>(Block.TextAlignmentProperty);

        // Passing false applies Left rather than restoring whatever alignment the paragraph had
        // before centring.
        TextAlignment newValue = value
          ? TextAlignment.Center
          : TextAlignment.Left;

        this.SetSelectionProperty<TextAlignment>(Block.TextAlignmentProperty, newValue);
      }
    }
    /// <summary>
    /// SelectionIsJustifyAligned
    /// </summary>
    public bool SelectionIsJustifyAligned
    {
      get
      {
        return GetSelectionProperty<TextAlignment>(Block.TextAlignmentProperty) == TextAlignment.Justify;
      }
      set
      {
        TextAlignment curValue = this.GetSelectionProperty<TextAlignment>(Block.TextAlignmentProperty);

        // Passing false applies Left, the same fallback the right and center setters use.
        TextAlignment newValue = value
          ? TextAlignment.Justify
          : TextAlignment.Left;

        this.SetSelectionProperty<TextAlignment>(Block.TextAlignmentProperty, newValue);
      }
    }
    /// <summary>
    /// SelectionIsBulleted
    /// </summary>
    public bool SelectionIsBulleted
    {
      get
      {
        // Only the start of the selection is tested. A selection that begins in an ordinary
        // paragraph and ends inside a list therefore reads false.
        if (theView.Selection != null)
        {
          TextRange tr = new TextRange(theView.Selection.Start, theView.Selection.Start);

          // The pointer's immediate parent is tried first, then the parent of its enclosing
          // paragraph. Only these two levels are checked, so a ListItem further up the tree is not
          // found.
          ListItem li = (tr.Start.Parent as ListItem);

          if (li == null && tr.Start.Paragraph != null)
            li = (tr.Start.Paragraph.Parent as ListItem);

          return li != null;
        }

        return false;
      }
    }
    /// <summary>
    /// SelectionBrush
    /// </summary>
    public Brush SelectionBrush
    {
      get
      {
        return GetSelectionProperty<Brush>(TextElement.ForegroundProperty);
      }
      set
      {
        SetSelectionBrush(theView, value);
      }
    }
    /// <summary>
    /// IsDirty
    /// </summary>
    public bool IsDirty
    {
      // theView_TextChanged sets this to true on every edit, and SaveToFile and a successful
      // LoadFromFile set it back to false.
      get { return (bool)GetValue(IsDirtyProperty); }
      set { SetValue(IsDirtyProperty, value); }
    }
    /// <summary>
    /// CanUndo
    /// </summary>
    public bool CanUndo
    {
      get
      {
        // Reads the RichTextBox live each time. CanUndoProperty is never written by this code, so
        // a binding to that dependency property keeps seeing its false default.
        return theView.CanUndo;
      }
    }
    /// <summary>
    /// CanRedo
    /// </summary>
    public bool CanRedo
    {
      get
      {
        return theView.CanRedo;
      }
    }
    /// <summary>
    /// UseSpellChecking
    /// </summary>
    public bool UseSpellChecking
    {
      get { return (bool)GetValue(UseSpellCheckingProperty); }
      set { SetValue(UseSpellCheckingProperty, value); }
    }
    /// <summary>
    /// AutoFillPageSize
    /// </summary>
    public bool AutoFillPageSize
    {
      get { return (bool)GetValue(AutoFillPageSizeProperty); }
      set { SetValue(AutoFillPageSizeProperty, value); }
    }
    /// <summary>
    /// HorizontalScrollBarVisibility
    /// </summary>
    public ScrollBarVisibility HorizontalScrollBarVisibility
    {
      get { return (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); }
      set { SetValue(HorizontalScrollBarVisibilityProperty, value); }
    }
    /// <summary>
    /// VerticalScrollBarVisibility
    /// </summary>
    public ScrollBarVisibility VerticalScrollBarVisibility
    {
      get { return (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); }
      set { SetValue(VerticalScrollBarVisibilityProperty, value); }
    }
    /// <summary>
    /// InternalPadding
    /// </summary>
    public Thickness InternalPadding
    {
      get { return (Thickness)GetValue(InternalPaddingProperty); }
      set { SetValue(InternalPaddingProperty, value); }
    }
    /// <summary>
    /// InternalMargin
    /// </summary>
    public Thickness InternalMargin
    {
      get { return (Thickness)GetValue(InternalMarginProperty); }
      set { SetValue(InternalMarginProperty, value); }
    }
    /// <summary>
    /// InternalWidth
    /// </summary>
    public double InternalWidth
    {
      get { return (double)GetValue(InternalWidthProperty); }
      set { SetValue(InternalWidthProperty, value); }
    }
    /// <summary>
    /// InternalHeight
    /// </summary>
    public double InternalHeight
    {
      get { return (double)GetValue(InternalHeightProperty); }
      set { SetValue(InternalHeightProperty, value); }
    }
    /// <summary>
    /// InternalMaxWidth
    /// </summary>
    public double InternalMaxWidth
    {
      get { return (double)GetValue(InternalMaxWidthProperty); }
      set { SetValue(InternalMaxWidthProperty, value); }
    }

    /// <summary>
    /// InternalMaxHeight
    /// </summary>
    public double InternalMaxHeight
    {
      get { return (double)GetValue(InternalMaxHeightProperty); }
      set { SetValue(InternalMaxHeightProperty, value); }
    }
    /// <summary>
    /// InternalMinWidth
    /// </summary>
    public double InternalMinWidth
    {
      get { return (double)GetValue(InternalMinWidthProperty); }
      set { SetValue(InternalMinWidthProperty, value); }
    }
    /// <summary>
    /// InternalMinHeight
    /// </summary>
    public double InternalMinHeight
    {
      get { return (double)GetValue(InternalMinHeightProperty); }
      set { SetValue(InternalMinHeightProperty, value); }
    }
    /// <summary>
    /// PlainText
    /// </summary>
    public string PlainText
    {
      get
      {
        string plaintext = "";

        // An empty string is returned when the view or its document is missing, so callers never
        // receive null.
        if (theView != null && theView.Document != null)
        {
          TextRange tr = new TextRange(theView.Document.ContentStart, theView.Document.ContentEnd);

          // Both line-break characters are removed with no separator added, so paragraphs "ab" and
          // "cd" read back as "abcd".
          if (tr != null && tr.Text != null)
            plaintext = tr.Text.Replace("\n", "").Replace("\r", "");
        }

        return plaintext;
      }
    }
    /// <summary>
    /// Rtf
    /// </summary>
    public string Rtf
    {
      get
      {
        string rtfText = "";

        // Serialises the whole document, not just the selection. Any failure during the save
        // leaves rtfText as the empty string, which is what callers receive.
        try
        {
          if (theView != null && theView.Document != null)
          {
            TextRange rtfSource = new TextRange(theView.Document.ContentStart, theView.Document.ContentEnd);

            using (MemoryStream ms = new MemoryStream())
            {
              rtfSource.Save(ms, DataFormats.Rtf);
              // The RTF bytes are decoded with Encoding.Default, so the resulting string depends
              // on the runtime's default encoding, and the setter below encodes through a
              // StreamWriter's own default encoding.
              rtfText = System.Text.Encoding.Default.GetString(ms.ToArray());
              ms.Close();
              ms.Dispose();
            }
          }
        }
        catch (Exception ex)
        {
          // RTF cannot be accessed or is malformed. You can log this or send to console, but in any case fail gracefully, empty should be returned to indicate failure
        }

        return rtfText;
      }
      // Like the getter, this setter bypasses RtfProperty, so assigning Rtf in code loads the
      // content directly and does not run OnRtfChanged.
      set
      {
        try
        {
          string rtfText = value;
          // A null value is treated as an empty string before it is written to the stream.
          if (rtfText == null)
            rtfText = "";

          if (theView != null && theView.Document != null)
          {

            TextRange rtfSource = new TextRange(theView.Document.ContentStart, theView.Document.ContentEnd);

            using (MemoryStream ms = new MemoryStream())
            {
              // The writer is only flushed and never disposed, because disposing it would also
              // close ms before Load reads it. Flush moves the buffered characters into ms, and
              // Seek rewinds so Load starts at the first byte.
              StreamWriter writer = new StreamWriter(ms);
              writer.Write(rtfText);
              writer.Flush();
              ms.Seek(0, SeekOrigin.Begin);
              // Loading into a range that spans ContentStart to ContentEnd replaces the entire
              // document with the parsed RTF.
              rtfSource.Load(ms, DataFormats.Rtf);
              ms.Close();
              ms.Dispose();
            }
          }
        }
        catch (Exception ex) { }
      }
    }
    /// <summary>
    /// Runs only when RtfProperty itself changes, for example through a binding. It then replaces
    /// the whole document with the new value parsed as RTF.
    /// </summary>
    private static void OnRtfChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      Editor reb = (Editor)d;
      try
      {
        string rtfText = "";
        // A null new value becomes "", which leads to the empty-stream branch below.
        if (e.NewValue != null)
          rtfText = e.NewValue.ToString();

        if (reb != null && reb.theView != null && reb.theView.Document != null)
        {

          TextRange rtfSource = new TextRange(reb.theView.Document.ContentStart, reb.theView.Document.ContentEnd);

          using (MemoryStream writerStream = new MemoryStream())
          {
            StreamWriter writer = new StreamWriter(writerStream);
            writer.Write(rtfText);
            writer.Flush();
            // For a new value of "", nothing is written, Length stays 0, and the else branch loads
            // the empty stream as plain text. That replaces the document with empty content
            // instead of trying to parse empty RTF.
            if (writerStream != null && writerStream.Length > 0)
            {
              writerStream.Seek(0, SeekOrigin.Begin);
              rtfSource.Load(writerStream, DataFormats.Rtf);
            }
            else
            {
              if (writerStream != null)
                rtfSource.Load(writerStream, DataFormats.Text);
            }
            writerStream.Close();
            writerStream.Dispose();
          }
        }
      }
      catch (Exception ex) { }
    }
    /// <summary>
    /// NoBacking
    /// </summary>
    public bool NoBacking
    {
      get { return (bool)GetValue(NoBackingProperty); }
      set { SetValue(NoBackingProperty, value); }
    }
    private static void OnNoBackingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      Editor reb = (Editor)d;

      // Only the true value is acted on. Setting NoBacking back to false leaves the transparent
      // brushes that were applied earlier in place.
      if ((bool)e.NewValue)
      {
        reb.theTopGrid.Background = Brushes.Transparent;
        reb.theScrollViewer.Background = Brushes.Transparent;
        reb.theView.Background = Brushes.Transparent;
        reb.theView.BorderBrush = Brushes.Transparent;
      }
    }
    #region Properties
    /// <summary>
    /// Set by the owner of the editor. It receives UpdateFormatToolbar(theView) whenever the
    /// selection changes or a key is released while Ctrl is held, and Dispose sets it to null.
    /// </summary>
    public RichTextStylingToolbar ToolbarReference { get; set; }
    #endregion

    #endregion

    #region Methods

    #region StaticMethods
    /// <summary>
    /// Gets the font of the target RichTextBox selection.
    /// </summary>
    /// <param name="target">Target RichTextBox</param>
    /// <returns>Font family of the target selection</returns>
    public static FontFamily GetSelectionFontFamily(RichTextBox target)
    {
      // These static getters all delegate to the static GetSelectionProperty. It returns
      // default(T) for a null box, a missing selection, mixed values or any exception, so each
      // getter reads null, 0 or false in those cases.
      return GetSelectionProperty<FontFamily>(target, TextElement.FontFamilyProperty);
    }
    /// <summary>
    /// Gets the font size of the target RichTextBox selection.
    /// </summary>
    /// <param name="target">Target RichTextBox</param>
    /// <returns>font size of the target selection</returns>
    public static double GetSelectionFontSize(RichTextBox target)
    {
      return GetSelectionProperty<double>(target, TextElement.FontSizeProperty);
    }
    /// <summary>
    /// Is the font weight set to Bold in the target RichTextBox selection?
    /// </summary>
    /// <param name="target">Target RichTextBox</param>
    /// <returns>Bold is set to the target selection</returns>
    public static bool GetSelectionIsBold(RichTextBox target)
    {
      // Same threshold as the instance property: any weight at or above Bold returns true.
      return GetSelectionProperty<FontWeight>(target, TextElement.FontWeightProperty) >= FontWeights.Bold;
    }
    /// <summary>
    /// Is the font style set to Italic in the target RichTextBox selection?
    /// </summary>
    /// <param name="target">Target RichTextBox</param>
    /// <returns>Italic is set to the target selection</returns>
    public static bool GetSelectionIsItalic(RichTextBox target)
    {
      FontStyle fontStyle = GetSelectionProperty<FontStyle>(target, TextElement.FontStyleProperty);
      
      return (fontStyle == FontStyles.Italic || fontStyle == FontStyles.Oblique);
    }
    /// <summary>
    /// Is the TextDecoration set to Underline in the target RichTextBox selection?
    /// </summary>
    /// <param name="target">Target RichTextBox</param>
    /// <returns>Underline is set to the target selection</returns>
    public static bool GetSelectionIsUnderline(RichTextBox target)
    {
      // Same all-entries test as the instance SelectionIsUnderline getter, applied to the given
      // box.
      TextDecorationCollection tdc = GetSelectionProperty<TextDecorationCollection>(target, Run.TextDecorationsProperty);

      if (tdc == null)
        return false;

      //create copy of TextDecorations to preserve original
      Dictionary<TextDecoration, object> atd = new Dictionary<TextDecoration, object>();

      foreach (var v in TextDecorations.Underline)
        atd.Add(v, null);

      foreach (var v in tdc)
      { atd.Remove(v); }

      return atd.Count == 0;
    }
    /// <summary>
    /// Is the paragraph is left aligned in a target RichTextBox selection?
    /// </summary>
    /// <param name="target">Target RichTextBox</param>
    /// <returns>LeftAligned is set to the target selection</returns>
    public static bool GetSelectionIsLeftAligned(RichTextBox target)
    {
      return GetSelectionProperty<TextAlignment>(target, Block.TextAlignmentProperty) == TextAlignment.Left;
    }
    /// <summary>
    /// Is the paragraph is Right aligned in a target RichTextBox selection?
    /// </summary>
    /// <param name="target">Target RichTextBox</param>
    /// <returns>RightAligned is set to the target selection</returns>
    public static bool GetSelectionIsRightAligned(RichTextBox target)
    {
      return GetSelectionProperty<TextAlignment>(target, Block.TextAlignmentProperty) == TextAlignment.Right;
    }
    /// <summary>
    /// Is the paragraph is Center aligned in a target RichTextBox selection?
    /// </summary>
    /// <param name="target">Target RichTextBox</param>
    /// <returns>CenterAligned is set to the target selection</returns>
    public static bool GetSelectionIsCenterAligned(RichTextBox target)
    {
      return GetSelectionProperty<TextAlignment>(target, Block.TextAlignmentProperty) == TextAlignment.Center;
    }
    /// <summary>
    /// Is the paragraph is Justify aligned in a target RichTextBox selection?
    /// </summary>
    /// <param name="target">Target RichTextBox</param>
    /// <returns>Justify aligned is set to the target selection</returns>
    public static bool GetSelectionIsJustifyAligned(RichTextBox target)
    {
      return GetSelectionProperty<TextAlignment>(target, Block.TextAlignmentProperty) == TextAlignment.Justify;
    }
    /// <summary>
    /// Is the target RichTextBox Selection is in in a list item?
    /// </summary>
    /// <param name="target">Target RichTextBox</param>
    /// <returns>is the selection in a list item</returns>
    public static bool GetSelectionIsBulleted(RichTextBox target)
    {
      // A null target or null selection yields false. Otherwise the check looks at the collapsed
      // start of the selection, as the instance property does.
      if (target != null && target.Selection != null)
      {
        TextRange tr = new TextRange(target.Selection.Start, target.Selection.Start);

        ListItem li = (tr.Start.Parent as ListItem);

        if (li == null && tr.Start.Paragraph != null)
          li = (tr.Start.Paragraph.Parent as ListItem);

        return li != null;
      }

      return false;
    }
    /// <summary>
    /// Gets the Brush of the target RichTextBox selection.
    /// </summary>
    /// <param name="target">Target RichTextBox</param>
    /// <returns>selection brush</returns>
    public static Brush GetSelectionBrush(RichTextBox target)
    {
      return GetSelectionProperty<Brush>(target, TextElement.ForegroundProperty);
    }
    /// <summary>
    /// Sets the font of the target RichTextBox selection.
    /// </summary>
    /// <param name="target">Target RichTextBox</param>
    /// <param name="value">font family value to set to the target selection</param>
    public static void SetSelectionFontFamily(RichTextBox target, FontFamily value)
    {
      // A non-empty selection gets a plain range apply. An empty selection inside a paragraph
      // instead either inserts an empty styled Run at the caret or restyles the whole inline under
      // the caret.
      if (target == null)
        return;

      if (target.Selection != null)
      {
        if (target.Selection.IsEmpty)
        {
          // No paragraph at the selection start means the document holds no text yet, so the
          // family is set on the RichTextBox itself and new text inherits it.
          if (target.Selection.Start.Paragraph == null)
          {
            target.FontFamily = value;
          }
          else
          {
            TextPointer curCaret = target.CaretPosition;
            // Only top-level blocks are searched, and the caret must lie strictly inside the
            // block's content. A caret inside a List, Table or Section finds that container, which
            // is not a Paragraph, so nothing changes.
            Block block = target.Document.Blocks.Where(x => x.ContentStart.CompareTo(curCaret) == -1
                        && x.ContentEnd.CompareTo(curCaret) == 1).FirstOrDefault();

            if (block != null)
            {
              bool isLastBlock = false;
              if (block.NextBlock == null) isLastBlock = true;

              Block blockPrev = block.PreviousBlock;

              Paragraph paragraph = block as Paragraph;
              Inline inlineCur = null;
              Inline inlineNext = null;
              int caretPositionIndex = -1;
              Inline inlinePrev = null;

              if (paragraph != null)
              {
                foreach (Inline inline in paragraph.Inlines)
                {
                  // Each GetOffsetToPosition toward DocumentStart is zero or negative, so Math.Abs
                  // turns it into a symbol count from the document start. For example, a run whose
                  // content spans 3 to 8 matches a caret at 5.
                  int start = Math.Abs(inline.ContentStart.GetOffsetToPosition(inline.ContentStart.DocumentStart));
                  int end = inline.ContentEnd.GetOffsetToPosition(inline.ContentEnd.DocumentStart);
                  end = Math.Abs(end);
                  int caret = curCaret.GetOffsetToPosition(curCaret.DocumentStart);
                  caret = Math.Abs(caret);

                  // The test includes both ends, so a caret sitting exactly at an inline's content
                  // end matches that inline. The first matching inline in document order is the
                  // one used.
                  if (start <= caret && end >= caret)
                  {
                    inlineCur = inline;

                    inlinePrev = inline.PreviousInline;
                    inlineNext = inline.NextInline;
                    // This is the number of symbols from the caret to the end of the inline's
                    // content, so 0 means the caret sits at the very end of the current run.
                    caretPositionIndex = curCaret.GetOffsetToPosition(inlineCur.ContentEnd); // p i c n => 0 1 2 3

                    break;
                  }
                }
                if (inlineCur != null)
                {
                  inlineNext = inlineCur.NextInline;
                  inlinePrev = inlineCur.PreviousInline;
                }


                if (inlineCur != null && value != inlineCur.FontFamily)
                {
                  // An empty Run is inserted when there is no following inline and either the
                  // caret is at the end of the run or this is the last block. In every other case
                  // the existing inline is restyled instead.
                  if ((inlineNext == null && caretPositionIndex == 0) || (inlineNext == null && isLastBlock != false))
                  {
                    // The new Run is created at the caret and copies size, brush, weight, style
                    // and decorations from the current inline, so only the family differs for text
                    // typed next.
                    Run inBetween = new Run("", curCaret);
                    inBetween.FontFamily = value;
                    inBetween.FontSize = inlineCur.FontSize;
                    inBetween.Foreground = inlineCur.Foreground;
                    inBetween.FontWeight = inlineCur.FontWeight;
                    inBetween.FontStyle = inlineCur.FontStyle;
                    inBetween.TextDecorations = inlineCur.TextDecorations;
                    // Moving the caret to the start of the empty run places typing inside it.
                    // Without this step new characters would fall into the neighbouring run and
                    // keep its old family.
                    target.CaretPosition = inBetween.ElementStart;
                  }
                  else
                  {
                    // Here the whole current inline takes the new family, not only text typed
                    // after the caret.
                    if (inlineCur != null && value != inlineCur.FontFamily)
                      inlineCur.FontFamily = value;
                  }
                }
              }
            }
          }
        }
        else
        {
          // With a non-empty selection the family is applied across the range, splitting runs at
          // the selection edges as needed.
          TextRange tr = new TextRange(target.Selection.Start, target.Selection.End);
          tr.ApplyPropertyValue(TextElement.FontFamilyProperty, value);
        }
      }

      // Focus returns to the box on every path past the null check, so a toolbar click that
      // applied the change does not keep focus.
      target.Focus();
    }

    /// <summary>
    /// Sets the font size of the target RichTextBox selection.
    /// </summary>
    /// <param name="target">Target RichTextBox</param>
    /// <param name="value">font size value to set to the target selection</param>
    public static void SetSelectionFontSize(RichTextBox target, double value)
    {
      // Follows the same empty-run or whole-inline logic as SetSelectionFontFamily, with FontSize
      // as the property that changes.
      if (target == null)
        return;

      if (target.Selection != null)
      {
        if (target.Selection.IsEmpty)
        {
          if (target.Selection.Start.Paragraph == null)
          {
            target.FontSize = value;
          }
          else
          {
            TextPointer curCaret = target.CaretPosition;
            Block block = target.Document.Blocks.Where(x => x.ContentStart.CompareTo(curCaret) == -1
                        && x.ContentEnd.CompareTo(curCaret) == 1).FirstOrDefault();

            if (block != null)
            {

              Paragraph paragraph = block as Paragraph;
              Inline inlineCur = null;
              Inline inlineNext = null;
              int caretPositionIndex = -1;

              if (paragraph != null)
              {
                foreach (Inline inline in paragraph.Inlines)
                {
                  int start = Math.Abs(inline.ContentStart.GetOffsetToPosition(inline.ContentStart.DocumentStart));
                  int end = inline.ContentEnd.GetOffsetToPosition(inline.ContentEnd.DocumentStart);
                  end = Math.Abs(end);
                  int caret = curCaret.GetOffsetToPosition(curCaret.DocumentStart);
                  caret = Math.Abs(caret);

                  if (start <= caret && end >= caret)
                  {
                    inlineCur = inline;

                    Inline prevInline = inline.PreviousInline;
                    inlineNext = inline.NextInline;
                    caretPositionIndex = curCaret.GetOffsetToPosition(inlineCur.ContentEnd); // p i c n => 0 1 2 3

                    break;
                  }
                }

                bool isLastBlock = false;
                if (block.NextBlock == null) isLastBlock = true;

                Block blockPrev = block.PreviousBlock;

                if (inlineCur != null && value != inlineCur.FontSize)
                {
                  // The same condition as the font-family helper. A caret mid-run in a paragraph
                  // followed by other blocks resizes the whole run, and a caret at the end of the
                  // last run inserts an empty run carrying the new size.
                  if ((inlineNext == null && caretPositionIndex == 0) || (inlineNext == null && isLastBlock != false))
                  {
                    Run inBetween = new Run("", curCaret);
                    inBetween.FontSize = value;
                    inBetween.FontFamily = inlineCur.FontFamily;
                    inBetween.Foreground = inlineCur.Foreground;
                    inBetween.FontWeight = inlineCur.FontWeight;
                    inBetween.FontStyle = inlineCur.FontStyle;
                    inBetween.TextDecorations = inlineCur.TextDecorations;
                    target.CaretPosition = inBetween.ElementStart;
                  }
                  else
                  {
                    if (inlineCur != null && value != inlineCur.FontSize)
                      inlineCur.FontSize = value;
                  }
                }
              }

            }
          }

        }
        else
        {
          // A non-empty selection gets the size applied across the range regardless of the sizes
          // it held before.
          TextRange tr = new TextRange(target.Selection.Start, target.Selection.End);
          tr.ApplyPropertyValue(TextElement.FontSizeProperty, value);
        }
      }
      target.Focus();
    }

    /// <summary>
    /// Sets the Brush of the target RichTextBox selection.
    /// </summary>
    /// <param name="target">Target RichTextBox</param>
    /// <param name="value">Brush value to set to the target selection</param>
    public static void SetSelectionBrush(RichTextBox target, Brush value)
    {
      // Uses the same caret logic as the font-family and font-size helpers, with Foreground as the
      // property that changes.
      if (target == null)
        return;

      if (target.Selection != null)
      {
        if (target.Selection.IsEmpty)
        {
          if (target.Selection.Start.Paragraph == null)
          {
            target.Foreground = value;
          }
          else
          {
            TextPointer curCaret = target.CaretPosition;
            Block block = target.Document.Blocks.Where(x => x.ContentStart.CompareTo(curCaret) == -1
                        && x.ContentEnd.CompareTo(curCaret) == 1).FirstOrDefault();

            if (block != null)
            {

              Paragraph paragraph = block as Paragraph;
              Inline inlineCur = null;
              Inline inlineNext = null;
              int caretPositionIndex = -1;

              if (paragraph != null)
              {
                foreach (Inline inline in paragraph.Inlines)
                {
                  int start = Math.Abs(inline.ContentStart.GetOffsetToPosition(inline.ContentStart.DocumentStart));
                  int end = inline.ContentEnd.GetOffsetToPosition(inline.ContentEnd.DocumentStart);
                  end = Math.Abs(end);
                  int caret = curCaret.GetOffsetToPosition(curCaret.DocumentStart);
                  caret = Math.Abs(caret);

                  if (start <= caret && end >= caret)
                  {
                    inlineCur = inline;

                    Inline prevInline = inline.PreviousInline;
                    inlineNext = inline.NextInline;
                    caretPositionIndex = curCaret.GetOffsetToPosition(inlineCur.ContentEnd); // p i c n => 0 1 2 3

                    break;
                  }
                }

                bool isLastBlock = false;
                if (block.NextBlock == null) isLastBlock = true;

                Block blockPrev = block.PreviousBlock;

                // Brushes are compared by reference, so a new SolidColorBrush of the same colour
                // as the current one still counts as a change.
                if (inlineCur != null && value != inlineCur.Foreground)
                {
                  if ((inlineNext == null && caretPositionIndex == 0) || (inlineNext == null && isLastBlock != false))
                  {
                    Run inBetween = new Run("", curCaret);
                    inBetween.Foreground = value;
                    inBetween.FontFamily = inlineCur.FontFamily;
                    inBetween.FontSize = inlineCur.FontSize;
                    inBetween.FontWeight = inlineCur.FontWeight;
                    inBetween.FontStyle = inlineCur.FontStyle;
                    inBetween.TextDecorations = inlineCur.TextDecorations;
                    target.CaretPosition = inBetween.ElementStart;
                  }
                  else
                  {
                    if (inlineCur != null && value != inlineCur.Foreground)
                      inlineCur.Foreground = value;
                  }
                }
              }
            }

          }
        }
        else
        {
          TextRange tr = new TextRange(target.Selection.Start, target.Selection.End);
          tr.ApplyPropertyValue(TextElement.ForegroundProperty, value);
        }
      }
      target.Focus();
    }

    /// <summary>
    /// Uses the same strict, top-level-only block search as the Set* helpers and returns null for a
    /// null box or pointer.
    /// </summary>
    private static Block GetCurrentBlock(RichTextBox target, TextPointer curPos)
    {
      if (target == null || curPos == null)
        return null;

      return target.Document.Blocks.Where(x => x.ContentStart.CompareTo(curPos) == -1
          && x.ContentEnd.CompareTo(curPos) == 1).FirstOrDefault();
    }

    private static Paragraph GetCurrentParagraph(RichTextBox target, TextPointer curPos)
    {
      if (target == null || curPos == null)
        return null;
      return target.Document.Blocks.Where(x => x.ContentStart.CompareTo(curPos) == -1
        && x.ContentEnd.CompareTo(curPos) == 1).FirstOrDefault() as Paragraph;
    }
    /// <summary>
    /// Repeats the inline search from the Set* helpers: absolute symbol offsets from the document
    /// start, with both ends included, and the first match wins. It returns null when the caret is
    /// outside any top-level Paragraph.
    /// </summary>
    private static Inline GetCurrentInline(RichTextBox target, TextPointer curPos)
    {
      if (target == null || curPos == null)
        return null;

      Block block = target.Document.Blocks.Where(x => x.ContentStart.CompareTo(curPos) == -1
                        && x.ContentEnd.CompareTo(curPos) == 1).FirstOrDefault();
      if (block != null)
      {
        Paragraph paragraph = block as Paragraph;
        if (paragraph != null)
        {
          foreach (Inline inline in paragraph.Inlines)
          {
            int start = Math.Abs(inline.ContentStart.GetOffsetToPosition(inline.ContentStart.DocumentStart));
            int end = inline.ContentEnd.GetOffsetToPosition(inline.ContentEnd.DocumentStart);
            end = Math.Abs(end);
            int caret = curPos.GetOffsetToPosition(curPos.DocumentStart);
            caret = Math.Abs(caret);
            if (start <= caret && end >= caret)
              return inline;

          }
        }
      }

      return null;
    }

    /// <summary>
    /// Returns null when no inline contains curPos. Otherwise it returns the position one context
    /// step backward from the inline's ContentStart, which is the inline's own opening edge.
    /// </summary>
    private static TextPointer GetPreviousTextPointer(RichTextBox target, TextPointer curPos)
    {
      if (target == null || curPos == null)
        return null;

      TextPointer p1 = null;
      TextPointer p2 = null;
      Inline currentInline = GetCurrentInline(target, curPos);
      if (currentInline != null)
      {
        TextPointer currentInlineStart = currentInline.ContentStart;

        p1 = currentInlineStart.GetNextContextPosition(LogicalDirection.Forward); // GO to the next Inline item
        p2 = currentInlineStart.GetNextContextPosition(LogicalDirection.Backward); // GO to the previous Inline item

        if (p1 != null) { string tp1 = p1.GetTextInRun(LogicalDirection.Forward); }
        if (p2 != null) { string tp2 = p2.GetTextInRun(LogicalDirection.Forward); }
      }
      return p2;
    }

    /// <summary>
    /// Sets the font weight of the target RichTextBox selection to bold.
    /// </summary>
    /// <param name="target">Target RichTextBox</param>
    /// <param name="value">bold is set or not for the target selection</param>
    public static void SetSelectionIsBold(RichTextBox target, bool value)
    {
      // Writes Bold or Normal across the current range; other weights such as SemiBold are never
      // produced here.
      SetSelectionProperty(target, TextElement.FontWeightProperty, value ? FontWeights.Bold : FontWeights.Normal);
    }

    /// <summary>
    /// Sets the font style of the target RichTextBox selection.
    /// </summary>
    /// <param name="target">Target RichTextBox</param>
    /// <param name="value">italic is set or not for the target selection</param>
    public static void SetSelectionIsItalic(RichTextBox target, bool value)
    {
      // Writes Italic or Normal only; Oblique is never written, although the getters accept it.
      SetSelectionProperty(target, TextElement.FontStyleProperty, value ? FontStyles.Italic : FontStyles.Normal);
    }

    /// <summary>
    /// Sets the TextDecorations of the target RichTextBox selection.
    /// </summary>
    /// <param name="target">Target RichTextBox</param>
    /// <param name="value">underline is set or not for the target selection</param>
    public static void SetSelectionIsUnderline(RichTextBox target, bool value)
    {
      // Same copy-and-edit approach as the instance SelectionIsUnderline setter, and a
      // mixed-decoration selection also leaves the decorations unchanged.
      TextDecorationCollection tdc = GetSelectionProperty<TextDecorationCollection>(target, Run.TextDecorationsProperty);

      if (tdc == null)
        return;

      //create copy of TextDecorations to preserve original
      TextDecorationCollection atd = new TextDecorationCollection(tdc);

      foreach (var v in TextDecorations.Underline)
      {
        if (value)
        {
          if (!atd.Contains(v))
            atd.Add(v);
        }
        else
        {
          if (atd.Contains(v))
            atd.Remove(v);
        }
      }
      SetSelectionProperty(target, Run.TextDecorationsProperty, atd);
    }

    /// <summary>
    /// Sets the left paragraph alignment of the target RichTextBox selection.
    /// </summary>
    /// <param name="target">target rich text box</param>
    /// <param name="value">left paragraph alignment is set to the target selection</param>
    public static void SetSelectionIsLeftAligned(RichTextBox target, bool value)
    {
      // Passing false applies Right, matching the instance property.
      TextAlignment curValue = GetSelectionProperty<TextAlignment>(target, Block.TextAlignmentProperty);

      TextAlignment newValue = value
        ? TextAlignment.Left
        : TextAlignment.Right;

      SetSelectionProperty(target, Block.TextAlignmentProperty, newValue);
    }

    /// <summary>
    /// Sets the right paragraph alignment of the target RichTextBox selection.
    /// </summary>
    /// <param name="target">target rich text box</param>
    /// <param name="value">right paragraph alignment is set to the target selection</param>
    public static void SetSelectionIsRightAligned(RichTextBox target, bool value)
    {
      TextAlignment curValue = GetSelectionProperty<TextAlignment>(target, Block.TextAlignmentProperty);

      TextAlignment newValue = value
        ? TextAlignment.Right
        : TextAlignment.Left;

      SetSelectionProperty(target, Block.TextAlignmentProperty, newValue);
    }

    /// <summary>
    /// Sets the center paragraph alignment of the target RichTextBox selection.
    /// </summary>
    /// <param name="target">target rich text box</param>
    /// <param name="value">center paragraph alignment is set to the target selection</param>
    public static void SetSelectionIsCenterAligned(RichTextBox target, bool value)
    {
      TextAlignment curValue = GetSelectionProperty<TextAlignment>(target, Block.TextAlignmentProperty);

      TextAlignment newValue = value
        ? TextAlignment.Center
        : TextAlignment.Left;

      SetSelectionProperty(target, Block.TextAlignmentProperty, newValue);
    }

    /// <summary>
    /// Sets the justify paragraph alignment of the target RichTextBox selection.
    /// </summary>
    /// <param name="target">target rich text box</param>
    /// <param name="value">justify paragraph alignment is set to the target selection</param>
    public static void SetSelectionIsJustifyAligned(RichTextBox target, bool value)
    {
      TextAlignment curValue = GetSelectionProperty<TextAlignment>(target, Block.TextAlignmentProperty);

      TextAlignment newValue = value
        ? TextAlignment.Justify
        : TextAlignment.Left;

      SetSelectionProperty(target, Block.TextAlignmentProperty, newValue);
    }

    public Editor()
    {
      InitializeComponent();
    }
    /// <summary>
    /// Removes the four handlers that root_Loaded attaches and clears ToolbarReference, so the
    /// editor no longer calls the toolbar after disposal.
    /// </summary>
    public void Dispose()
    {
      if (theView != null)
      {
        theView.SelectionChanged -= theView_SelectionChanged;
        theView.TextChanged -= theView_TextChanged;
        theView.KeyUp -= theView_KeyUp;
        theView.PreviewKeyDown -= theView_PreviewKeyDown;
      }

      //cleanup set reference
      ToolbarReference = null;
    }


    /// <summary>
    /// The handlers are attached here rather than in the constructor, so they exist only once the
    /// control is loaded, and Dispose is their counterpart. RunAutoSize also runs now, when root
    /// has an ActualWidth and ActualHeight to measure.
    /// </summary>
    private void root_Loaded(object sender, RoutedEventArgs e)
    {
      UIHelpers.ApplyScrollbarStyle(theScrollViewer, theScrollViewer);
      theView.Focus();
      theView.SelectionChanged += theView_SelectionChanged;
      theView.TextChanged += theView_TextChanged;
      theView.KeyUp += theView_KeyUp;
      theView.PreviewKeyDown += theView_PreviewKeyDown;

      #region RunAutoSize
      RunAutoSize();
      #endregion
    }
    /// <summary>
    /// Every document change, including the ones caused by Rtf, OnRtfChanged and LoadFromFile,
    /// passes through here. LoadFromFile therefore resets IsDirty only after its Load call.
    /// </summary>
    private void theView_TextChanged(object sender, TextChangedEventArgs e)
    {
      IsDirty = true;

      this.RaiseEvent(new RoutedEventArgs(Editor.TextChangedEvent));
    }

    /// <summary>
    /// Refreshes the toolbar from theView and raises the Editor's own SelectionChanged, passing the
    /// TextSelection as the event source.
    /// </summary>
    private void theView_SelectionChanged(object sender, RoutedEventArgs e)
    {
      RichTextBox rtb = sender as RichTextBox;
      if (rtb == null)
        return;

      TextSelection selection = rtb.Selection;
      // Marking the RichTextBox's event handled stops it bubbling further, so ancestors observe
      // the Editor's SelectionChangedEvent instead of the inner box's event.
      e.Handled = true;

      //fire editor SelectionChanged event A
      if (ToolbarReference != null)
      {
        ToolbarReference.UpdateFormatToolbar(theView);
      }

      this.RaiseEvent(new RoutedEventArgs(Editor.SelectionChangedEvent, selection));
    }


    /// <summary>
    /// A key released while either Ctrl key is held refreshes the toolbar. Ctrl shortcuts can
    /// change formatting while the selection stays put, so they raise no SelectionChanged.
    /// </summary>
    private void theView_KeyUp(object sender, KeyEventArgs e)
    {
      #region WORKS
      if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl))
      {
        if (ToolbarReference != null)
        {
          ToolbarReference.UpdateFormatToolbar(theView);
        }

      }
      #endregion
    }

    private void theView_PreviewKeyDown(object sender, KeyEventArgs e)
    {
    }

    /// <summary>
    /// Forces a Copy effect and moves the selection to the point under the cursor. The selection is
    /// usually collapsed there, so the later drop loads at that spot.
    /// </summary>
    private void theView_PreviewDragOver(object sender, DragEventArgs e)
    {
      e.Effects = DragDropEffects.Copy;
      e.Handled = true;

      TextPointer tp = theView.GetPositionFromPoint(e.GetPosition(theView), true);
      theView.Selection.Select(tp, tp.GetInsertionPosition(LogicalDirection.Forward));
    }

    /// <summary>
    /// Formats are tried from richest to plainest, and the first one that loads without an
    /// exception wins. An exception moves on to the next format.
    /// </summary>
    private void theView_PreviewDrop(object sender, DragEventArgs e)
    {
      string[] formats = { DataFormats.XamlPackage, DataFormats.Xaml, DataFormats.Rtf, DataFormats.UnicodeText, DataFormats.Text };

      foreach (var item in formats)
      {
        if (e.Data.GetDataPresent(item))
        {
          try
          {
            // Only payloads that arrive as a MemoryStream are used. A format whose data comes back
            // as another type, such as a string, is skipped and the next format is tried.
            MemoryStream dataobj = e.Data.GetData(item) as MemoryStream;
            if (dataobj == null)
              continue;

            TextRange tr = new TextRange(theView.Selection.Start, theView.Selection.End);
            // Loading into the selection range replaces whatever the selection covers, which
            // PreviewDragOver has normally collapsed to the drop point.
            tr.Load(dataobj, item);
            dataobj.Dispose();

            e.Handled = true;
          }
          catch (Exception ex)
          {
            Console.WriteLine(ex.ToString());
            continue;
          }
          break;
        }
      }
    }
    /// <summary>
    /// Focus landing on the UserControl is passed on to the inner RichTextBox so typing goes
    /// straight into the document.
    /// </summary>
    protected override void OnGotFocus(RoutedEventArgs e)
    {
      base.OnGotFocus(e);
      Keyboard.Focus(theView);
    }
    /// <summary>
    /// Keyboard focus reaching the control or any of its children is redirected to theView.
    /// </summary>
    protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
    {
      base.OnGotKeyboardFocus(e);
      this.Focus();
      Keyboard.Focus(theView);
    }
    /// <summary>
    /// Leaving Handled false lets the Undo command continue on to the RichTextBox's own undo
    /// handling, and any exception from the query is only logged.
    /// </summary>
    private void undo_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      e.Handled = false;
      try
      {
        ApplicationCommands.Undo.CanExecute(sender, theView);
      }
      catch (Exception ex) { Log.Debug("Exception", "Error Occured: \n\n" + ex.Message); }
    }

    private void redo_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      e.Handled = false;
      ApplicationCommands.Redo.CanExecute(sender, theView);
    }
    /// <summary>
    /// Each size change recomputes the minimum size of the box when AutoFillPageSize is on.
    /// </summary>
    private void root_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      RunAutoSize();
    }
    /// <summary>
    /// Applies the remembered global font only while the document is still empty, that is, when
    /// there is no paragraph at the caret. A size of 0 or less is ignored, while the colour is
    /// always applied.
    /// </summary>
    public void SetInitialFontProperties()
    {
      if (theView.Selection != null &&
          theView.Selection.IsEmpty == true &&
          theView.Selection.Start.Paragraph == null)
      {
        if (Global.LastFontFamily != null ) theView.FontFamily = Global.LastFontFamily;
        if (Global.LastFontSize > 0d) theView.FontSize = Global.LastFontSize;
        theView.Foreground = Global.LastFontColor;
      }
    }
    /// <summary>
    /// Places the caret at Document.ContentEnd, after all existing content.
    /// </summary>
    public void MoveCaretToEnd()
    {
      if (theView != null)
      {
        TextPointer end = theView.CaretPosition = theView.Document.ContentEnd;
        int offset = theView.CaretPosition.GetOffsetToPosition(theView.Document.ContentEnd);
      }
    }
    /// <summary>
    /// Clears FlowDocument
    /// </summary>
    public void Clear()
    {
      // Replaces rather than empties the document, so anyone still holding the old FlowDocument
      // through Document keeps the previous content.
      theView.Document = new FlowDocument();
    }
    /// <summary>
    /// Inserts an Image into the RichTextBox Controls.Editor
    /// </summary>
    /// <param name="stream">System.IO.Stream</param>
    public void InsertImage(Stream stream)
    {
      // Decodes only the first frame of the stream. The image is placed in a new paragraph after
      // the one holding the selection end, or appended when there is none. The stream is closed by
      // this method.
      Paragraph paragraph = new Paragraph();

      System.Windows.Controls.Image image = new System.Windows.Controls.Image();
      // BitmapCacheOption.Default may read the stream lazily, so the pixels are copied into a
      // separate bitmap below before the stream is closed.
      System.Windows.Media.Imaging.BitmapFrame bitmapFrame =
        System.Windows.Media.Imaging.BitmapDecoder.Create(stream, System.Windows.Media.Imaging.BitmapCreateOptions.None, System.Windows.Media.Imaging.BitmapCacheOption.Default).Frames[0];

      // A row takes whole bytes, so formats under 8 bits per pixel get a stride of at least one byte.
      int stride = (bitmapFrame.PixelWidth * bitmapFrame.Format.BitsPerPixel + 7) / 8;
      // The buffer holds PixelHeight rows of stride bytes. For example, a 10-pixel-wide 1-bpp
      // image gets a stride of (10 + 7) / 8 = 2, and a 32-bpp one gets (320 + 7) / 8 = 40.
      byte[] pixels = new byte[bitmapFrame.PixelHeight * stride];
      bitmapFrame.CopyPixels(pixels, stride, 0);

      // The copy keeps the frame's size, DPI, pixel format and palette, so it renders the same as
      // the decoded frame while depending on nothing but the pixel array.
      ImageSource bitmapSource = System.Windows.Media.Imaging.BitmapSource.Create(bitmapFrame.PixelWidth, bitmapFrame.PixelHeight, bitmapFrame.DpiX, bitmapFrame.DpiY,
        bitmapFrame.Format, bitmapFrame.Palette, pixels, stride);

      image.Source = bitmapSource;

      // Width is in device-independent units, so a 192-pixel image at 192 DPI measures 96. Images
      // no wider than the box's MaxWidth are shown at natural size with no stretching.
      if (bitmapSource.Width <= theView.MaxWidth)
      { image.Stretch = Stretch.None; }

      // The caller's stream is closed here, so callers must not use it again after this call.
      stream.Close();
      stream.Dispose();

      paragraph.Inlines.Add(image);

      //adding paragraph to editor
      Paragraph current = theView.Selection.End.Paragraph;
      // Without a paragraph at the selection end the image goes to the end of the document.
      // Otherwise it goes directly after that paragraph as a sibling in the same block collection.
      if (current == null)
        theView.Document.Blocks.Add(paragraph);
      else
        current.SiblingBlocks.InsertAfter(current, paragraph);
    }
    /// <summary>
    /// Saves RTF document to file.
    /// </summary>
    /// <param name="path">Fully qualified path of file to save to.</param>
    public void SaveToFile(string path)
    {
      // File.Create overwrites any existing file, and the whole document is written as RTF.
      // Exceptions are not caught here and reach the caller.
      TextRange tr = new TextRange(theView.Document.ContentStart, theView.Document.ContentEnd);
      Stream fileStream = System.IO.File.Create(path);
      tr.Save(fileStream, DataFormats.Rtf);
      fileStream.Close();
      fileStream.Dispose();

      // IsDirty is cleared only after the save succeeds, because an exception above skips this
      // line.
      IsDirty = false;
    }
    /// <summary>
    /// Loads Xaml/RTF file into the RichTextBox
    /// </summary>
    /// <param name="path">Fully Qualified filepath of the RTF/Xaml file to load.</param>
    public void LoadFromFile(string path)
    {
      // Replaces the whole document. Any failure, including an unsupported extension, is shown
      // through NavigationManager.ShowError instead of being thrown.
      try
      {
        Stream fileStream = System.IO.File.OpenRead(path);
        TextRange tr = new TextRange(theView.Document.ContentStart, theView.Document.ContentEnd);
        string format = string.Empty;
        // The extension check ignores case, so ".RTF" is accepted, while every other extension
        // throws and ends up in the error dialog.
        if (System.IO.Path.GetExtension(path).ToLower() == ".rtf")
          format = DataFormats.Rtf;
        else
          throw new Exception("File format not supported");

        tr.Load(fileStream, format);
        fileStream.Close();
        fileStream.Dispose();
        // Set after Load, whose document change runs theView_TextChanged and sets IsDirty back to
        // true.
        IsDirty = false;
      }
      catch (Exception ex)
      {
        NavigationManager.ShowError(ex.Message, CPSProUI.i18n.I18n.tr("cpsproi18n_global__general_error_title"));
      }
    }

    /// <summary>
    /// Prints a XamlPackage copy of the document, so the padding and column changes made for
    /// pagination never touch the on-screen FlowDocument. Nothing is printed when the printer
    /// reports no imageable area.
    /// </summary>
    public void PrintDocument(PrintDialog pd)
    {
      FlowDocument doc = new FlowDocument();
      TextRange mydocument = new TextRange(doc.ContentStart, doc.ContentEnd);

      TextRange tr = new TextRange(theView.Document.ContentStart, theView.Document.ContentEnd);
      //Inside the PrintDocument() copy the sms (flowDocument of your richtextBox) into a new doc.
      MemoryStream ms = new MemoryStream();
      // Saving as XamlPackage carries images and formatting into the copy, not just the text.
      tr.Save(ms, DataFormats.XamlPackage);
      mydocument.Load(ms, DataFormats.XamlPackage);

      // PageMediaSize values are in 1/96 inch, the same unit WPF uses for layout, so they serve
      // directly as the paginator's page size.
      PageImageableArea pia = pd.PrintQueue.GetPrintCapabilities().PageImageableArea;
      PrintTicket pt = pd.PrintQueue.UserPrintTicket;
      if (pia != null)
      {
        IDocumentPaginatorSource idpSource = doc;
        DocumentPaginator paginator = idpSource.DocumentPaginator;
        paginator.PageSize = new Size((double)pt.PageMediaSize.Width, (double)pt.PageMediaSize.Height);//one is Width and the other is Height
        Thickness t = doc.PagePadding;
        // Each side of the padding is at least the printer's unprintable strip on that side. For
        // example, a page 816 wide with OriginWidth 24 and ExtentWidth 768 leaves 816 - (24 + 768)
        // = 24 on the right.
        doc.PagePadding = new Thickness(
          Math.Max(pia.OriginWidth, t.Left),
          Math.Max(pia.OriginHeight, t.Top),
          Math.Max((double)pt.PageMediaSize.Width - (pia.OriginWidth + pia.ExtentWidth), t.Right),
          Math.Max((double)pt.PageMediaSize.Height - (pia.OriginHeight + pia.ExtentHeight), t.Bottom));
        // An infinite column width makes the FlowDocument lay out one column across the full
        // printable width instead of several narrow columns.
        doc.ColumnWidth = double.PositiveInfinity;
        pd.PrintDocument(paginator, "printing as paginator");
      }
    }

    /// <summary>
    /// Builds the same padded copy as PrintDocument, using the default queue of a new PrintDialog.
    /// It then writes it to an in-memory XPS document and shows that in a DocumentViewer window.
    /// </summary>
    public void PrintPreview()
    {

      PrintDialog pd = new PrintDialog();
      FlowDocument printdoc = new FlowDocument();
      TextRange mydocument = new TextRange(printdoc.ContentStart, printdoc.ContentEnd);

      TextRange tr = new TextRange(theView.Document.ContentStart, theView.Document.ContentEnd);
      //Inside the PrintDocument() copy the sms (flowDocument of your richtextBox) into a new doc.
      MemoryStream ms = new MemoryStream();
      tr.Save(ms, DataFormats.XamlPackage);
      mydocument.Load(ms, DataFormats.XamlPackage);

      // Line of Code to show Print Preview of Richtext in a Documnet Viewer

      IDocumentPaginatorSource idpSource = printdoc;
      PageImageableArea pia = pd.PrintQueue.GetPrintCapabilities().PageImageableArea;
      PrintTicket pt = pd.PrintQueue.UserPrintTicket;
      if (pia != null)
      {
        DocumentPaginator paginator = idpSource.DocumentPaginator;
        paginator.PageSize = new Size((double)pt.PageMediaSize.Width, (double)pt.PageMediaSize.Height);//one is Width and the other is Height
        Thickness t = printdoc.PagePadding;
        printdoc.PagePadding = new Thickness(
          Math.Max(pia.OriginWidth, t.Left),
          Math.Max(pia.OriginHeight, t.Top),
          Math.Max((double)pt.PageMediaSize.Width - (pia.OriginWidth + pia.ExtentWidth), t.Right),
          Math.Max((double)pt.PageMediaSize.Height - (pia.OriginHeight + pia.ExtentHeight), t.Bottom));
        printdoc.ColumnWidth = double.PositiveInfinity;

        var stream = new MemoryStream();
        Package package = Package.Open(stream, FileMode.Create, FileAccess.ReadWrite);
        string packageUri = "memorystream://" + Guid.NewGuid().ToString("N");
        PackageStore.AddPackage(new Uri(packageUri), package);
        XpsDocument xpsDoc = new XpsDocument(package, CompressionOption.Normal, packageUri);
        XpsDocumentWriter writer = XpsDocument.CreateXpsDocumentWriter(xpsDoc);
        // Writing the paginator renders the pages with the padding and column settings made above.
        // The fixed document sequence read back from the package is what the viewer displays.
        writer.Write(idpSource.DocumentPaginator);
        FixedDocumentSequence fds = xpsDoc.GetFixedDocumentSequence();
        DocumentViewer dv = new DocumentViewer();
        dv.Document = fds;
        Window viewer = new Window();
        viewer.Title = I18n.tr("");
        viewer.Content = dv;
        // Making the editor's window the owner keeps the preview window tied to it, for example
        // closing and minimising with it.
        viewer.Owner = Window.GetWindow(this);
        viewer.Show();
      }
    }
    public void SetViewZoomLevel(double value)
    {
      // A LayoutTransform scales before layout, so the surrounding layout reflows to the zoomed
      // size. For example, 2.0 doubles both dimensions and 1.0 restores actual size.
      theView.LayoutTransform = new ScaleTransform(value, value);
    }
    /// <summary>
    /// Same scaling as the instance method, applied to any box; a null target is ignored.
    /// </summary>
    public static void SetViewZoomLevel(RichTextBox target, double value)
    {
      if (target != null)
      {
        target.LayoutTransform = new ScaleTransform(value, value);
      }
    }


    #endregion

    #region CoreMethods
    /// <summary>
    /// GetSelectionProperty
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="property"></param>
    /// <returns></returns>
    private T GetSelectionProperty<T>(DependencyProperty property)
    {
      // Returns default(T) whenever no single value of type T is found. A selection with mixed
      // values gives UnsetValue, so font size reads 0.0 and font family reads null.
      if (theView.Selection != null)
      {

        // For a collapsed selection the TextSelection itself is asked first, since it reports the
        // formatting at the caret. When that is not a T, the code falls through to the range query
        // below.
        if (theView.Selection.IsEmpty)//zero length
        {
          object iObj = null;
          iObj = theView.Selection.GetPropertyValue(property);
          if (iObj is T)
          {
            if (iObj != null) return (T)iObj;
          }
        }

        // A range query across mixed formatting does not return a T, so the `is T` test fails and
        // the method returns default(T).
        TextRange tr = new TextRange(theView.Selection.Start, theView.Selection.End);
        object obj = tr.GetPropertyValue(property);
        if (obj is T)
        {
          return (T)obj;
        }
      }


      return default(T);
    }
    /// <summary>
    /// GetSelectionProperty
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="target"></param>
    /// <param name="property"></param>
    /// <returns></returns>
    public static T GetSelectionProperty<T>(RichTextBox targetRichTextBox, DependencyProperty property)
    {
      // Unlike the instance version, this one catches every exception and returns default(T), so
      // callers never see a failure from a query.
      if (targetRichTextBox == null || targetRichTextBox.Selection == null)
      {
        return default(T);
      }
      try
      {
        if (targetRichTextBox.Selection != null)
        {
          if (targetRichTextBox.Selection.IsEmpty)//zero length
          {
            // A collapsed selection queries the TextSelection only when GetCurrentInline finds an
            // inline under the caret, for example a caret inside a top-level Paragraph. Otherwise
            // the range query below decides.
            Inline currentInline = GetCurrentInline(targetRichTextBox, targetRichTextBox.CaretPosition);
            if (currentInline != null)
            {
              object iObj = null;
              iObj = targetRichTextBox.Selection.GetPropertyValue(property);
              if (iObj is T)
              {
                if (iObj != null) return (T)iObj;
              }
            }
          }

          TextRange tr = new TextRange(targetRichTextBox.Selection.Start, targetRichTextBox.Selection.End);
          object obj = tr.GetPropertyValue(property);
          if (obj is T)
          {
            return (T)obj;
          }
        }
      }
      catch (Exception ex) { }

      return default(T);
    }
    /// <summary>
    /// SetSelectionProperty
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="property"></param>
    /// <param name="value"></param>
    private bool SetSelectionProperty<T>(DependencyProperty property, T value)
    {
      // Applies the value across the current selection range. The result is true only when that
      // range is non-empty.
      if (theView.Selection != null)
      {
        TextRange tr = new TextRange(theView.Selection.Start, theView.Selection.End);
        tr.ApplyPropertyValue(property, value);
        // An empty range returns false and then focuses theView, while a non-empty one returns
        // true without calling Focus.
        if (!tr.IsEmpty == true)
          return true;
      }

      theView.Focus();
      return false;
    }
    /// <summary>
    /// SetSelectionProperty
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="target"></param>
    /// <param name="property"></param>
    /// <param name="value"></param>
    public static bool SetSelectionProperty<T>(RichTextBox targetRichTextBox, DependencyProperty property, T value)
    {
      // Same contract as the instance version, but a null box returns false, and any exception
      // from the apply is caught and reported as false.
      if (targetRichTextBox == null)
      {
        return false;
      }
      try
      {
        if (targetRichTextBox.Selection != null)
        {
          TextRange tr = new TextRange(targetRichTextBox.Selection.Start, targetRichTextBox.Selection.End);
          tr.ApplyPropertyValue(property, value);
          if (!tr.IsEmpty == true)
            return true;
        }

        targetRichTextBox.Focus();
      }
      catch (Exception ex) { }

      return false;
    }

    #endregion

    #region PrivateMethods
    /// <summary>
    /// Does nothing unless AutoFillPageSize is true. Runs from root_Loaded and root_SizeChanged so
    /// the box tracks the control's current size.
    /// </summary>
    private void RunAutoSize()
    {
      if (AutoFillPageSize)
      {
        double marginWidth = theView.Margin.Left + theView.Margin.Right + theView.BorderThickness.Left + theView.BorderThickness.Right;
        double marginHeight = theView.Margin.Top + theView.Margin.Bottom + theView.BorderThickness.Top + theView.BorderThickness.Bottom;

        // The minimum size is the root's actual size less theView's margins and borders. For
        // example, a root 800 wide with margins 10 + 10 and borders 1 + 1 gives MinWidth 778.
        theView.MinWidth = root.ActualWidth - marginWidth;
        theView.MinHeight = root.ActualHeight - marginHeight;
        // Clearing the explicit size lets the box grow past the minimum with its content instead
        // of staying fixed.
        theView.Width = double.NaN;
        theView.Height = double.NaN;
      }
    }
    #endregion

    #region TextSelectionEvent
    /// <summary>
    /// Fires when editor Selection Property Changes
    /// </summary>
    public event RoutedEventHandler SelectionChanged
    {
      // Handlers are stored through the routed-event system, so they also receive
      // SelectionChangedEvent bubbling up from nested Editor instances.
      add { AddHandler(Editor.SelectionChangedEvent, value); }
      remove { RemoveHandler(Editor.SelectionChangedEvent, value); }
    }

    /// <summary>
    /// The SelectionChanged event.
    /// </summary>
    public static readonly RoutedEvent SelectionChangedEvent =
      EventManager.RegisterRoutedEvent("SelectionChanged", RoutingStrategy.Bubble,
      typeof(RoutedEventHandler), typeof(Editor));
    #endregion
    #region Properties
    /// <summary>
    /// Document dependency property
    /// </summary>
    public FlowDocument Document
    {
      get
      {
        // Reads and writes theView's document directly, so setting it swaps the displayed content
        // without going through Rtf or touching IsDirty.
        return theView.Document;
      }
      set
      {
        theView.Document = value;
      }
    }
    #endregion
    #region TextChangedEvent
    /// <summary>
    /// Fires when editor text is changed
    /// </summary>
    public event RoutedEventHandler TextChanged
    {
      // Raised from theView_TextChanged after IsDirty is set, so a handler that reads IsDirty
      // already sees true.
      add { AddHandler(Editor.TextChangedEvent, value); }
      remove { RemoveHandler(Editor.TextChangedEvent, value); }
    }

    /// <summary>
    /// The TextChanged event.
    /// </summary>
    public static readonly RoutedEvent TextChangedEvent =
      EventManager.RegisterRoutedEvent("TextChanged", RoutingStrategy.Bubble,
      typeof(RoutedEventHandler), typeof(Editor));
    #endregion

    #endregion

    #region ExtraControlEvents

    /// <summary>
    /// On each mouse move, the code walks up the content-element parents from the position under
    /// the pointer. The first Table it finds is passed to theView.SetResizable.
    /// </summary>
    private void theView_MouseMove(object sender, MouseEventArgs e)
    {
      TextPointer tp = theView.GetPositionFromPoint(e.GetPosition(theView), true);
      if (tp == null)
        return;

      FrameworkContentElement fce = tp.Parent as FrameworkContentElement;

      // The walk ends when a parent is not a FrameworkContentElement, so a pointer outside any
      // table makes no call.
      while (fce != null)
      {
        if (fce is Table)
        {
          Table t = fce as Table;

          // The call repeats on every mouse move over the same table, and the return stops the
          // walk at the innermost enclosing table.
          theView.SetResizable(t);

          return;
        }

        fce = fce.Parent as FrameworkContentElement;
      }
    }
    #endregion

  } // E - Editor
}
