/*
 * A WPF control that shows one question in a sequence and offers a delete button. Its Type
 * property picks a themed border brush from resources and derives a readable title color from that
 * brush. When the template is applied, the control wires mouse enter and leave storyboards that
 * fade the template's border brush and delete button in and out. A click on the delete button
 * bubbles DeleteRequested to the parent. When the inherited ItemForItemContainer value changes,
 * the control binds its properties to the matching Question from Model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using CPSProUI.QuestionEditor.Model;
using CPSCore.CPS;
using System.Windows.Media.Animation;
using System.Windows.Data;
using Question = CPSProUI.QuestionEditor.Model.Question;

namespace CPSProUI.QuestionEditor
{
    /// <summary>
    /// Item in a sequence of questions.
    /// </summary>
    public partial class SequenceItem : Control
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(SequenceItem), 
            new UIPropertyMetadata(string.Empty));

        /// <summary>
        /// Defaults to the neutral type's name; every change runs OnTypePropertyChanged to
        /// recompute BorderBackground and TitleForeground.
        /// </summary>
        public static readonly DependencyProperty TypeProperty = DependencyProperty.Register("Type", typeof(string), typeof(SequenceItem), 
            new UIPropertyMetadata(QuestionType.Neutral.Name, OnTypePropertyChanged));

        public static readonly DependencyProperty BorderBackgroundProperty = DependencyProperty.Register("BorderBackground", typeof(Brush), typeof(SequenceItem), 
            new UIPropertyMetadata(null));

        public static readonly DependencyProperty TitleForegroundProperty = DependencyProperty.Register("TitleForeground", typeof(Brush), typeof(SequenceItem), 
            new UIPropertyMetadata(null));

        /// <summary>
        /// No change callback is registered, so changing Colorful alone does not recompute the
        /// brushes; the new value is used the next time the Type handler runs.
        /// </summary>
        public static readonly DependencyProperty ColorfulProperty = DependencyProperty.Register("Colorful", typeof(bool), typeof(SequenceItem), 
            new UIPropertyMetadata(true));

        /// <summary>
        /// While true, mouse enter does not start the hover storyboard.
        /// </summary>
        public static readonly DependencyProperty IsAskedProperty = DependencyProperty.Register("IsAsked", typeof(bool), typeof(SequenceItem), 
            new UIPropertyMetadata(false));

        public static readonly DependencyProperty ShowAskedStatusProperty = DependencyProperty.Register("ShowAskedStatus", typeof(bool), typeof(SequenceItem), 
            new UIPropertyMetadata(false));

        public static readonly DependencyProperty IDProperty = DependencyProperty.Register("ID", typeof(string), typeof(SequenceItem), 
            new UIPropertyMetadata(string.Empty));

        /// <summary>
        /// Provider that OnPropertyChanged uses to resolve a question ID into a Question; it must
        /// be set before ItemForItemContainer changes.
        /// </summary>
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(QuestionListProvider), typeof(SequenceItem), 
            new UIPropertyMetadata(null));

        /// <summary>
        /// Bubbling event, so ancestors such as the containing list can handle deletion without a
        /// reference to this item.
        /// </summary>
        public static readonly RoutedEvent DeleteRequestedEvent = EventManager.RegisterRoutedEvent("DeleteRequested", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SequenceItem));

        /// <summary>
        /// Delete button found in the applied template; it stays null until OnApplyTemplate runs or
        /// if the template has no element named btnDelete.
        /// </summary>
        private Button _btnDelete;

        /// <summary>
        /// Empty constructor.
        /// </summary>
        public SequenceItem()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Basic constructor. Sets the title and type of the item.
        /// </summary>
        /// <param name="title">Title of the question.</param>
        /// <param name="type">Type of the question.</param>
        /// <param name="tooltip">Tooltip shown for the item.</param>
        /// <param name="colorful">Should the Control use the Type for coloration purposes.</param>
        public SequenceItem(string title, string type, string tooltip = null, bool colorful = true) : this()
        {
            // Type is set before Colorful, so a type callback fired here still sees the old
            // Colorful value; OnApplyTemplate runs the handler again with the final value.
            this.Title = title;
            this.Type = type;
            this.Colorful = colorful;
            ToolTip = tooltip;
        }

        /// <summary>
        /// The question's title.
        /// </summary>
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// The question's type.
        /// </summary>
        public string Type
        {
            get { return (string)GetValue(TypeProperty); }
            set { SetValue(TypeProperty, value); }
        }

        /// <summary>
        /// Called when the Type property is changed, updates the border colors that are displayed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void OnTypePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // A DependencyObject that is not a SequenceItem is ignored.
            SequenceItem si = sender as SequenceItem;
            if (si == null)
            {
                return;
            }

            var type = (string)e.NewValue;
            var brushName = "brsDefault";
            // Colorful picks which resource variant is looked up: "full" or "flat".
            var colorState = si.Colorful ? "full" : "flat";
            try
            {
                // For example, type "Info" with Colorful false looks up "brsInfo_flat"; a resource
                // with that key that is not a Brush gives null.
                brushName = string.Format("brs{0}_{1}", type, colorState);
                Brush border = si.TryFindResource(brushName) as Brush;

                // If the lookup fails, BorderBackground keeps its previous value rather than being
                // cleared.
                if (border != null)
                {
                    si.BorderBackground = border;
                }

                // The title color is derived only for solid brushes; gradient or other brushes
                // leave TitleForeground unchanged.
                SolidColorBrush backgroundBrush = border as SolidColorBrush;
                if (!(backgroundBrush is null))
                {
                    byte newRed = 0x00;
                    byte newGreen = 0x00;
                    byte newBlue = 0x00;
                    // The title is light gray (C5,C5,C5) only when all three channels of the
                    // border color are below 0x55. In every other case it stays black. For
                    // example, border (20,30,40) gives gray, while (60,10,10) gives black because
                    // red reaches 0x55.
                    if (backgroundBrush.Color.R < 0x55)
                    {
                        if (backgroundBrush.Color.G < 0x55)
                        {
                            if (backgroundBrush.Color.B < 0x55)
                            {
                                newRed = 0xC5;
                                newGreen = 0xC5;
                                newBlue = 0xC5;
                            }
                        }
                    }
                    si.TitleForeground = new SolidColorBrush(Color.FromRgb(newRed, newGreen, newBlue));
                }
            }
            catch
            {
                //If this check fails, we won't be updating colors and it won't hurt anything
            }
        }

        /// <summary>
        /// Border color.
        /// </summary>
        public Brush BorderBackground
        {
            // Set from the Type handler with a resource brush; the template is expected to bind
            // its border to this.
            get { return (Brush)GetValue(BorderBackgroundProperty); }
            set { SetValue(BorderBackgroundProperty, value); }
        }

        /// <summary>
        /// Title text color.
        /// </summary>
        public Brush TitleForeground
        {
            // Gray or black, chosen in OnTypePropertyChanged; OnApplyTemplate also reads it for
            // the hover border color.
            get { return (Brush)GetValue(TitleForegroundProperty); }
            set { SetValue(TitleForegroundProperty, value); }
        }

        /// <summary>
        /// Should the item use coloration for the type.
        /// </summary>
        public bool Colorful
        {
            get { return (bool)GetValue(ColorfulProperty); }
            set { SetValue(ColorfulProperty, value); }
        }

        /// <summary>
        /// Is this question the one being asked at the moment.
        /// </summary>
        public bool IsAsked
        {
            get { return (bool)GetValue(IsAskedProperty); }
            set { SetValue(IsAskedProperty, value); }
        }

        /// <summary>
        /// Should the question show the 'asked' status when asked.
        /// </summary>
        public bool ShowAskedStatus
        {
            get { return (bool)GetValue(ShowAskedStatusProperty); }
            set { SetValue(ShowAskedStatusProperty, value); }
        }

        public string ID
        {
            get { return (string)GetValue(IDProperty); }
            set { SetValue(IDProperty, value); }
        }

        public QuestionListProvider Model
        {
            get { return (QuestionListProvider)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        /// <summary>
        /// Hides the delete button and captures the mouse.
        /// </summary>
        /// <param name="e"></param>

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Hiding the button on press keeps it from showing during a drag; the mouse leave
            // storyboard sets it back to Visible.
            if (_btnDelete != null)
            {
                _btnDelete.Visibility = Visibility.Hidden;
            } 

            // Capture keeps mouse events coming to this item until the button is released, even if
            // the pointer leaves it.
            CaptureMouse();

            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            ReleaseMouseCapture();

            base.OnMouseLeftButtonUp(e);
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // FindName against the template resolves the named element inside this control's
            // visual tree; ApplyTemplate builds the button's own parts at once.
            _btnDelete = Template.FindName("btnDelete", this) as Button;
            if (_btnDelete != null)
            {
                _btnDelete.ApplyTemplate();
            }

            //call our OnTypePropertyChanged handler, after the template is loaded
            OnTypePropertyChanged(this, new DependencyPropertyChangedEventArgs(TypeProperty, 0, this.Type));

            #region DeleteBtn Mouse Enter/Leave Storyboards

            //Mouse Enter
            var border = new ColorAnimation();
            // The hover border color is read once here, so later TitleForeground changes do not
            // alter it; Gray is used when the title brush is missing or not solid.
            Color borderColor = Colors.Gray;
            SolidColorBrush titleBrush = TitleForeground as SolidColorBrush;
            if (titleBrush != null)
            {
                borderColor = titleBrush.Color;
            }
            border.To = borderColor;
            border.Duration = TimeSpan.FromMilliseconds(250);
            // bdrBrush must be a SolidColorBrush named in the template; Begin(this, Template)
            // below resolves these target names within that template.
            Storyboard.SetTargetName(border, "bdrBrush");
            Storyboard.SetTargetProperty(border, new PropertyPath(SolidColorBrush.ColorProperty));

            var opacityAnimation = new DoubleAnimation();
            // Opacity goes from whatever it is to 100 over 250 ms.
            opacityAnimation.To = 100;
            opacityAnimation.Duration = TimeSpan.FromMilliseconds(250);
            Storyboard.SetTargetName(opacityAnimation, "btnDelete");
            Storyboard.SetTargetProperty(opacityAnimation, new PropertyPath(UIElement.OpacityProperty));

            // The delete button becomes clickable only after the 250 ms border fade ends, so it
            // cannot be hit while it is still appearing.
            border.Completed += (sender, e) =>
            {
                _btnDelete.IsHitTestVisible = true;
            };

            // Create a storyboard to contain the animations.
            Storyboard mouseEnterStoryboard = new Storyboard();
            mouseEnterStoryboard.Children.Add(border);
            mouseEnterStoryboard.Children.Add(opacityAnimation);

            this.MouseEnter += (s, m) =>
            {
                // The item currently being asked keeps its look and does not show the hover effect
                // or the delete button.
                if (IsAsked == false)
                {
                    mouseEnterStoryboard.Begin(this, Template);
                }
            };

            //Mouse Leave
            var borderleave = new ColorAnimation();
            // The border fades to transparent over 250 ms on leave.
            borderleave.To = Colors.Transparent;
            borderleave.Duration = TimeSpan.FromMilliseconds(250);
            Storyboard.SetTargetName(borderleave, "bdrBrush");
            Storyboard.SetTargetProperty(borderleave, new PropertyPath(SolidColorBrush.ColorProperty));

            var opacityAnimationleave = new DoubleAnimation();
            opacityAnimationleave.To = 0;
            // Zero duration hides the delete button at once on leave.
            opacityAnimationleave.Duration = TimeSpan.FromMilliseconds(0);
            Storyboard.SetTargetName(opacityAnimationleave, "btnDelete");
            Storyboard.SetTargetProperty(opacityAnimationleave, new PropertyPath(UIElement.OpacityProperty));
            // After the hide, the button stops taking clicks and its Visibility, which a mouse
            // press may have set to Hidden, is restored for the next hover.
            opacityAnimationleave.Completed += (sender, e) =>
            {
                _btnDelete.IsHitTestVisible = false;
                _btnDelete.Visibility = Visibility.Visible;
            };

            // Create a storyboard to contain the animations.
            Storyboard mouseLeaveStoryboard = new Storyboard();
            mouseLeaveStoryboard.Children.Add(borderleave);
            mouseLeaveStoryboard.Children.Add(opacityAnimationleave);

            // Leave runs whether or not IsAsked is set, so it also resets an item whose enter
            // animation was skipped.
            this.MouseLeave += (s, m) =>
            {
                mouseLeaveStoryboard.Begin(this, Template);
            };

            #endregion
        }

        /// <summary>
        /// Triggered on deletion button click.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Clicks are turned into the DeleteRequested routed event instead of deleting here.
            RaiseDeleteRequestedEvent();
        }

        public event RoutedEventHandler DeleteRequested
        {
            add { AddHandler(DeleteRequestedEvent, value); }
            remove { RemoveHandler(DeleteRequestedEvent, value); }
        }

        private void RaiseDeleteRequestedEvent()
        {
            // The item itself is the event source, so handlers can tell which item asked to be
            // deleted.
            RoutedEventArgs newEventArgs = new RoutedEventArgs(SequenceItem.DeleteRequestedEvent, this);
            RaiseEvent(newEventArgs);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // Matching is done by property name because ItemForItemContainer is not declared in
            // this class; its value is treated as a question ID string.
            if (e.Property.Name == "ItemForItemContainer")
            {
                // Model must be non-null here. A non-string value becomes null, and the old ID is
                // then tried so the item can still bind when the new value is missing or unknown.
                Question q = Model.GetQuestionById(e.NewValue as string);
                if (q == null)
                {
                    q = Model.GetQuestionById(e.OldValue as string);
                }
                if (q != null) //can be null when the app is first opened.
                {
                    // Each binding uses q as Source, so later changes to the question's label,
                    // type, text, ID or asked state update the item; the Type binding also reruns
                    // the brush handler.
                    this.SetBinding(SequenceItem.TitleProperty, new Binding("Label") { Source = q });
                    this.SetBinding(SequenceItem.TypeProperty, new Binding("Type") { Source = q });
                    // Bound items use the flat brush variants the next time the Type handler runs.
                    Colorful = false;
                    this.SetBinding(ToolTipProperty, new Binding("Text") { Source = q });
                    this.SetBinding(SequenceItem.IDProperty, new Binding("ID") { Source = q });
                    this.SetBinding(SequenceItem.IsAskedProperty, new Binding("IsAsked") { Source = q });
                }
            }
        }


    }
}
