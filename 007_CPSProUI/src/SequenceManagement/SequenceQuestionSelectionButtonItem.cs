/*
 * Draws one question as a bar: a rounded rectangle coloured by the question's type, a centred
 * label and a checkbox that mirrors IsIncluded. Clicking the rectangle toggles IsIncluded. The
 * setter dims or undims the bar, writes the choice into the question's Selected flag and raises
 * PropertyChanged so the checkbox's one-way binding follows. Dispose detaches the click handler
 * and empties the canvas.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Prinonia.Polygraph.Analysis;

namespace CPSProUI.SequenceManagement
{
    public class SequenceQuestionSelectionButtonItem : Canvas, INotifyPropertyChanged, IDisposable
    {
        private Question m_Question;
        private bool m_IsIncluded;
        private double m_LabelSize = 12.0;
        private double m_barWidth = 0;
        private double m_totalHeight = 0;
        private bool m_Colorful = false;
        private Rectangle m_Rect;

        /// <summary>
        /// The setter needs m_Rect to exist, so the constructor creates it before any assignment.
        /// Each set writes Question.Selected and raises PropertyChanged, even if the value is
        /// unchanged.
        /// </summary>
        public bool IsIncluded
        {
            get
            {
                return m_IsIncluded;
            }
            set
            {
                m_IsIncluded = value;
                if (m_IsIncluded)
                {
                    m_Rect.Opacity = 1.0;
                }
                else
                {
                    m_Rect.Opacity = 0.7;
                }
                m_Question.Selected = value;
                OnPropertyChanged("IsIncluded");
            }
        }
        /// <summary>
        /// Read only once, for the label's font size in the constructor; changing it afterwards
        /// does not resize the text.
        /// </summary>
        public double LabelSize
        {
            get
            {
                return m_LabelSize;
            }
            set
            {
                m_LabelSize = value;
            }
        }
        public Question Question
        {
            get { return m_Question; }
        }

        public SequenceQuestionSelectionButtonItem(Question theQuestion, double barwidth, double totalheight, bool colorful, double labelsize)
        {
            m_Question = theQuestion;
            m_barWidth = barwidth;
            m_totalHeight = totalheight;
            m_Colorful = colorful;
            m_LabelSize = labelsize;
            this.Width = m_barWidth;
            this.Height = m_totalHeight;
            this.Focusable = false;

            m_Rect = new Rectangle();
            m_Rect.Width = m_barWidth;
            // Four units shorter than the item, so bars stacked in a panel show a small gap below.
            m_Rect.Height = m_totalHeight - 4;
            m_Rect.Stroke = Brushes.Transparent;
            m_Rect.StrokeThickness = 1.0;
            m_Rect.Focusable = false;
            m_Rect.Opacity = 0.7;
            // Tooltip is "Label: Text", or just one part when the other is null or empty, e.g.
            // Label "R1" and no text gives "R1: ".
            string desc = "";
            if (theQuestion.Label != null && theQuestion.Label != "")
            {
                desc += theQuestion.Label + ": ";
            }

            if (theQuestion.Text != null && theQuestion.Text != "")
            {
                desc += theQuestion.Text;
            }
            m_Rect.ToolTip = desc;

            m_Rect.RadiusX = 3.0;
            m_Rect.RadiusY = 3.0;
            // A relevant question with no type is disabled and excluded. This setter also writes
            // false into Question.Selected, so the later IsIncluded = theQuestion.Selected keeps
            // it excluded.
            if (theQuestion.Type == null && theQuestion.IsRelevantQuestion)
            {
                // A disabled canvas gets no mouse input, so such a bar cannot be toggled by
                // clicking.
                IsEnabled = false;
                IsIncluded = false;
            }

            m_Rect.Fill = Global.GetSequenceColorBrush(m_Colorful, true, theQuestion.Type);
            this.Children.Add(m_Rect);

            // Same size as the item so the label can be centred over the rectangle.
            Grid g = new Grid();
            g.Width = m_barWidth;
            g.Height = m_totalHeight;
            this.Children.Add(g);


            TextBlock tb1 = new TextBlock();
            tb1.FontSize = LabelSize;
            tb1.Focusable = false;
            // Not hit-testable, so clicks on the label fall through to the rectangle's handler.
            tb1.IsHitTestVisible = false;
            tb1.Foreground = Brushes.White;
            tb1.Margin = new Thickness(0);
            tb1.Text = theQuestion.Label;
            tb1.HorizontalAlignment = HorizontalAlignment.Center;
            tb1.VerticalAlignment = VerticalAlignment.Center;
            g.Children.Add(tb1);

            // Shrinks the label's font until it fits the bar width and item height.
            UIHelpers.ShrinkFontSizeToFit(new Size(m_barWidth, Height), tb1);

            CheckBox b = new CheckBox();
            b.IsHitTestVisible = false;
            b.Focusable = false;

            b.Name = "theQuestionIncludedCheck";

            // Offsets the checkbox 5 units right and down from the bar's top-left corner.
            var group = new TransformGroup();
            group.Children.Add(new TranslateTransform(5.0, 5.0));
            b.RenderTransform = group;
            this.Children.Add(b);

            // One-way from this item's IsIncluded, updated through the PropertyChanged event
            // raised by the setter.
            Binding checkboxBinding = new Binding("IsIncluded");
            checkboxBinding.Source = this;
            checkboxBinding.Mode = BindingMode.OneWay;

            b.SetBinding(CheckBox.IsCheckedProperty, checkboxBinding);

            // Starts from the question's own Selected flag, so earlier selection survives a
            // rebuild of the bars.
            IsIncluded = theQuestion.Selected;

            m_Rect.PreviewMouseLeftButtonDown += m_Rect_PreviewMouseLeftButtonDown;
        }

        /// <summary>
        /// Flips inclusion on each left press on the rectangle.
        /// </summary>
        private void m_Rect_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (m_IsIncluded)
            {
                IsIncluded = false;
            }
            else
            {
                IsIncluded = true;
            }
        }

        protected virtual void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Exceptions during cleanup are swallowed.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (m_Rect != null)
                {
                    m_Rect.PreviewMouseLeftButtonDown -= m_Rect_PreviewMouseLeftButtonDown;   
                }
                if (this.Children != null && this.Children.Count > 0)
                {
                    this.Children.Clear();
                }
            }
            catch (System.Exception)
            {
            }
        }

    }
}
