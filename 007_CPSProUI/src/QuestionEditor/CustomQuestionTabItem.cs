using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using CPSProUI.QuestionEditor.Model;

namespace CPSProUI.QuestionEditor
{
    /// <summary>
    /// One tab of the question editor: a header with the question list's name (renamed in place
    /// through the label editor) over the question grid of that list. Laid out by
    /// CustomQuestionTabControl like CustomChartTabItem: headers side by side (LeftIndent,
    /// HeaderWidth), only the selected tab's contents visible.
    /// </summary>
    public class CustomQuestionTabItem : UserControl
    {
        public static readonly DependencyProperty LeftIndentProperty = DependencyProperty.Register("LeftIndent", typeof(double), typeof(CustomQuestionTabItem), new PropertyMetadata(0.0, OnLayoutChanged));
        public static readonly DependencyProperty RightIndentProperty = DependencyProperty.Register("RightIndent", typeof(double), typeof(CustomQuestionTabItem), new PropertyMetadata(0.0, OnLayoutChanged));
        public static readonly DependencyProperty HeaderWidthProperty = DependencyProperty.Register("HeaderWidth", typeof(double), typeof(CustomQuestionTabItem), new PropertyMetadata(200.0, OnLayoutChanged));
        public static readonly DependencyProperty ContentVisibleProperty = DependencyProperty.Register("ContentVisible", typeof(bool), typeof(CustomQuestionTabItem), new PropertyMetadata(false, OnLayoutChanged));

        public static readonly RoutedEvent HeaderLeftClickedEvent = EventManager.RegisterRoutedEvent("HeaderLeftClicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CustomQuestionTabItem));
        public static readonly RoutedEvent RemoveItemRequestedEvent = EventManager.RegisterRoutedEvent("RemoveItemRequested", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CustomQuestionTabItem));

        public event RoutedEventHandler HeaderLeftClicked
        {
            add { AddHandler(HeaderLeftClickedEvent, value); }
            remove { RemoveHandler(HeaderLeftClickedEvent, value); }
        }

        public event RoutedEventHandler RemoveItemRequested
        {
            add { AddHandler(RemoveItemRequestedEvent, value); }
            remove { RemoveHandler(RemoveItemRequestedEvent, value); }
        }

        /// <summary>The question grid shown in this tab.</summary>
        public Editor _theEditor;

        private readonly Border _header = new Border { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top, Background = Brushes.Transparent };
        private readonly TextBlock _headerText = new TextBlock { FontSize = 16, TextAlignment = TextAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis };
        private readonly TextBox _labelEditor = new TextBox { Visibility = Visibility.Collapsed };
        private readonly Border _contentBorder = new Border();
        private const double MaxHeaderFontSize = 16, MinHeaderFontSize = 9;

        public CustomQuestionTabItem(QuestionListProvider questionList)
        {
            EditorQuestionList = questionList;
            _theEditor = new Editor { Model = questionList };
            _theEditor.SetBinding(DataGridEditorBase.TitleProperty, new Binding(nameof(QuestionListProvider.Name)) { Source = questionList });
            _theEditor.SetBinding(DataGridEditorBase.HeaderProperty, new Binding(nameof(QuestionListProvider.Header)) { Source = questionList });
            _contentBorder.Child = _theEditor;
            Contents = _contentBorder;

            _headerText.SetBinding(TextBlock.TextProperty, new Binding(nameof(QuestionListProvider.Name)) { Source = questionList });
            _labelEditor.SetBinding(TextBox.TextProperty, new Binding(nameof(QuestionListProvider.Name)) { Source = questionList, Mode = BindingMode.OneWay });
            _labelEditor.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Enter) HideLabelEditor();
                else if (e.Key == Key.Escape) { _labelEditor.Text = EditorQuestionList.Name; HideLabelEditor(); }
            };
            _labelEditor.LostFocus += (s, e) => HideLabelEditor();
            _header.Child = new Grid { Children = { _headerText, _labelEditor } };
            _header.MouseLeftButtonUp += (s, e) => RaiseEvent(new RoutedEventArgs(HeaderLeftClickedEvent, this));
            var remove = new MenuItem { Header = i18n.I18n.tr("cpsproi18n_questioneditor_remove_list") };
            remove.Click += (s, e) => RaiseEvent(new RoutedEventArgs(RemoveItemRequestedEvent, this));
            _header.ContextMenu = new ContextMenu { Items = { remove } };

            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            Grid.SetRow(_contentBorder, 1);
            grid.Children.Add(_contentBorder);
            grid.Children.Add(_header);
            Content = grid;
            UpdateLayoutState();
        }

        public QuestionListProvider EditorQuestionList { get; private set; }

        /// <summary>The element holding the grid; shown only while the tab is selected.</summary>
        public FrameworkElement Contents { get; private set; }

        public double LeftIndent { get { return (double)GetValue(LeftIndentProperty); } set { SetValue(LeftIndentProperty, value); } }
        public double RightIndent { get { return (double)GetValue(RightIndentProperty); } set { SetValue(RightIndentProperty, value); } }
        public double HeaderWidth { get { return (double)GetValue(HeaderWidthProperty); } set { SetValue(HeaderWidthProperty, value); } }
        public bool ContentVisible { get { return (bool)GetValue(ContentVisibleProperty); } set { SetValue(ContentVisibleProperty, value); } }

        private static void OnLayoutChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as CustomQuestionTabItem)?.UpdateLayoutState();
        }

        private void UpdateLayoutState()
        {
            _header.Margin = new Thickness(LeftIndent, 0, 0, 0);
            _header.Width = HeaderWidth;
            _contentBorder.Visibility = ContentVisible ? Visibility.Visible : Visibility.Hidden;
            _headerText.FontWeight = ContentVisible ? FontWeights.Bold : FontWeights.Normal;
            Panel.SetZIndex(this, ContentVisible ? 1 : 0);
        }

        /// <summary>Shrinks the header font until the name fits HeaderWidth (not below 9).</summary>
        public double ReadjustHeaderFontSizeToFit()
        {
            double size = MaxHeaderFontSize;
            var dpi = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            var typeface = new Typeface(_headerText.FontFamily, _headerText.FontStyle, _headerText.FontWeight, _headerText.FontStretch);
            while (size > MinHeaderFontSize)
            {
                var text = new FormattedText(_headerText.Text ?? "", System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, typeface, size, Brushes.Black, dpi);
                if (text.Width <= HeaderWidth - 8) break;
                size -= 1;
            }
            _headerText.FontSize = size;
            return size;
        }

        public void ShowLabelEditor()
        {
            _headerText.Visibility = Visibility.Hidden;
            _labelEditor.Visibility = Visibility.Visible;
            _labelEditor.Focus();
            _labelEditor.SelectAll();
        }

        /// <summary>Closes the label editor; a changed, non-empty name renames the question list.</summary>
        public void HideLabelEditor()
        {
            if (_labelEditor.Visibility != Visibility.Visible) return;
            _labelEditor.Visibility = Visibility.Collapsed;
            _headerText.Visibility = Visibility.Visible;
            if (!string.IsNullOrWhiteSpace(_labelEditor.Text) && _labelEditor.Text != EditorQuestionList.Name)
            {
                EditorQuestionList.Name = _labelEditor.Text;
                _theEditor.IsDirty = true;
            }
        }

        public void Destroy()
        {
            _theEditor.CommitEdits();
            BindingOperations.ClearAllBindings(_theEditor);
            BindingOperations.ClearAllBindings(_headerText);
            BindingOperations.ClearAllBindings(_labelEditor);
            _contentBorder.Child = null;
        }
    }
}
