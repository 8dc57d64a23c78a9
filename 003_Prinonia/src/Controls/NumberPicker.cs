/*
 * An integer spin-box control that keeps Number between Min and Max and steps it by exactly one
 * through the Up/Down keys, the mouse wheel over the control, or the class-wide SpinUp/SpinDown
 * commands. Every input goes through AdjustNumber, whose guards keep each step inside the range,
 * while the coercion callback clamps values written from outside. Input handlers are attached on
 * Loaded and removed on Unloaded. HasFocus, set from bubbling focus events, decides whether the
 * wheel is honoured, and the template TextBox's paste command follows AllowPaste. Each Number
 * change makes the spin commands be asked again whether they can run.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System;

namespace Prinonia.Controls
{
    /// <summary>
    /// OnApplyTemplate fetches a TextBox by this name and tolerates a template without one.
    /// </summary>
    [TemplatePart(Name = PART_TextBox, Type = typeof(TextBox))]
    public class NumberPicker : System.Windows.Controls.Control
    {
        internal const string PART_TextBox = "PART_TextBox";

        /// <summary>
        /// Null until a template supplying the part has been applied.
        /// </summary>
        private System.Windows.Controls.TextBox _textBox;

        /// <summary>
        /// Shared by all instances and created in the static constructor before the class bindings
        /// that use them.
        /// </summary>
        private static RoutedUICommand spinUpCommand;
        private static RoutedUICommand spinDownCommand;

        #region Dependency Properties

        /// <summary>
        /// Default true; when false, paste on the template TextBox reports as unavailable.
        /// </summary>
        public static DependencyProperty AllowPasteProperty = DependencyProperty.Register("AllowPaste",
            typeof(bool), typeof(NumberPicker), new FrameworkPropertyMetadata(true));

        /// <summary>
        /// EnabledWhenFocused, the default, makes the wheel count only while focus is inside the
        /// control.
        /// </summary>
        public static DependencyProperty MouseWheelScrollProperty = DependencyProperty.Register("MouseWheelScroll",
            typeof(MouseWheelMode), typeof(NumberPicker), new FrameworkPropertyMetadata(MouseWheelMode.EnabledWhenFocused));

        /// <summary>
        /// Defaults to the largest int, so the range is open upward until set; lowering Max below
        /// Number pulls Number down in OnMaxChanged.
        /// </summary>
        public static DependencyProperty MaxProperty = DependencyProperty.Register("Max",
            typeof(int), typeof(NumberPicker), new FrameworkPropertyMetadata(
                int.MaxValue, FrameworkPropertyMetadataOptions.None, OnMaxChanged));

        /// <summary>
        /// Defaults to the smallest int; raising Min above Number lifts Number in OnMinChanged.
        /// </summary>
        public static DependencyProperty MinProperty = DependencyProperty.Register("Min",
            typeof(int), typeof(NumberPicker), new FrameworkPropertyMetadata(
                int.MinValue, FrameworkPropertyMetadataOptions.None, OnMinChanged));

        /// <summary>
        /// Read-only outside the class; the private setter writes through this key.
        /// </summary>
        private static DependencyPropertyKey HasFocusPropertyKey = DependencyProperty.RegisterReadOnly("HasFocus", typeof(bool), typeof(NumberPicker), new PropertyMetadata(false));
        public static readonly DependencyProperty HasFocusProperty = HasFocusPropertyKey.DependencyProperty;

        /// <summary>
        /// When true, coercion stores the clamped value as Number's own value as well as returning
        /// it.
        /// </summary>
        private static DependencyProperty ClipNumberToMinMaxProperty = DependencyProperty.Register("ClipNumberToMinMax",
            typeof(bool), typeof(NumberPicker), new PropertyMetadata(false));

        /// <summary>
        /// Every write is clamped by OnNumberCoerce and then triggers a command requery in
        /// OnNumberChanged.
        /// </summary>
        public static DependencyProperty NumberProperty = DependencyProperty.Register("Number",
            typeof(int), typeof(NumberPicker), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.None, OnNumberChanged, OnNumberCoerce));

        /// <summary>
        /// Changing the brush invalidates rendering because of AffectsRender.
        /// </summary>
        public static DependencyProperty TextBrushProperty = DependencyProperty.Register("TextBrush",
            typeof(System.Windows.Media.Brush), typeof(NumberPicker), new FrameworkPropertyMetadata(System.Windows.Media.Brushes.Black, FrameworkPropertyMetadataOptions.AffectsRender));

        #endregion

        /// <summary>
        /// Static property registrations run before this body, and the commands are created before
        /// the class bindings refer to them.
        /// </summary>
        static NumberPicker()
        {
            spinUpCommand = new RoutedUICommand("SpinUp", "SpinUpCommand", typeof(NumberPicker));
            spinDownCommand = new RoutedUICommand("SpinDown", "SpinDownCommand", typeof(NumberPicker));

            // The default style, and with it the template, is looked up by this control's type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NumberPicker), new FrameworkPropertyMetadata(typeof(NumberPicker)));
            // Registered once for the class, so every NumberPicker answers the spin commands
            // raised from inside its template.
            CommandManager.RegisterClassCommandBinding(typeof(NumberPicker), new CommandBinding(SpinUpCommand, NumberPicker_ExecutedCommandHandler, NumberPicker_CanExecuteCommandHandler));
            CommandManager.RegisterClassCommandBinding(typeof(NumberPicker), new CommandBinding(SpinDownCommand, NumberPicker_ExecutedCommandHandler, NumberPicker_CanExecuteCommandHandler));
        }

        public NumberPicker()
        {
            // Focus goes to template elements such as the TextBox instead of the control, and
            // their bubbling focus events maintain HasFocus.
            Focusable = false;

            // Loaded and Unloaded attach and remove the same four input handlers as a pair.
            Loaded += new System.Windows.RoutedEventHandler(ControlLoaded);
            Unloaded += new RoutedEventHandler(ControlUnloaded);
        }

        private void ControlLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            GotFocus += new RoutedEventHandler(HandleControlGotFocus);
            LostFocus += new RoutedEventHandler(HandleControlLostFocus);
            PreviewKeyDown += new KeyEventHandler(HandleControlPreviewKeyDown);
            PreviewMouseWheel += new System.Windows.Input.MouseWheelEventHandler(HandleControlPreviewMouseWheel);
        }

        /// <summary>
        /// Handled in the preview phase so that Up and Down change the number before the TextBox
        /// can use them to move the caret.
        /// </summary>
        private void HandleControlPreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Up:
                    AdjustNumber(true);
                    e.Handled = true;
                    break;
                case Key.Down:
                    AdjustNumber(false);
                    e.Handled = true;
                    break;
                case Key.Escape:
                    {
                        // Focus moves from the element that holds it in this focus scope to the
                        // element above, taking it off the text entry.
                        FrameworkElement focused = FocusManager.GetFocusedElement(FocusManager.GetFocusScope(this)) as FrameworkElement;
                        if (focused != null)
                        {
                            focused.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
                        }
                        e.Handled = true;
                    }
                    break;
            }
        }

        private void ControlUnloaded(object sender, RoutedEventArgs e)
        {
            // Loaded attaches these again, so a control that is unloaded and loaded again keeps
            // its input handlers, wheel mode and paste binding.
            PreviewMouseWheel -= new System.Windows.Input.MouseWheelEventHandler(HandleControlPreviewMouseWheel);
            GotFocus -= new RoutedEventHandler(HandleControlGotFocus);
            LostFocus -= new RoutedEventHandler(HandleControlLostFocus);
            PreviewKeyDown -= new KeyEventHandler(HandleControlPreviewKeyDown);
        }


        private void HandleWindowPreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            if (HasFocus && MouseWheelScroll != MouseWheelMode.Disabled)
            {
                AdjustNumber(e.Delta > 0);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Acts only while the pointer is over the control. Zero deltas and Disabled mode do
        /// nothing, EnabledWhenFocused also needs focus inside, and a positive delta spins up.
        /// </summary>
        private void HandleControlPreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            if (e.Delta == 0)
            {
                return;
            }

            if (MouseWheelScroll == MouseWheelMode.Disabled)
            {
                return;
            }

            if (MouseWheelScroll == MouseWheelMode.EnabledWhenFocused && !HasFocus)
            {
                return;
            }

            AdjustNumber(e.Delta > 0);
            e.Handled = true;
        }

        private void PasteCommandBinding_Execute(object sender, ExecutedRoutedEventArgs e)
        {
           
        }

        /// <summary>
        /// Refuses paste only when AllowPaste is false and leaves the query for other bindings
        /// otherwise.
        /// </summary>
        private void PasteCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!AllowPaste)
            {
                e.CanExecute = false;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Fires for focus gained by any inner element, because GotFocus bubbles up to this
        /// control.
        /// </summary>
        private void HandleControlGotFocus(object sender, RoutedEventArgs e)
        {
            HasFocus = true;
        }

        /// <summary>
        /// Moving focus between two inner elements raises LostFocus before GotFocus, so HasFocus
        /// ends true.
        /// </summary>
        private void HandleControlLostFocus(object sender, RoutedEventArgs e)
        {
            HasFocus = false;
        }


        /// <summary>
        /// Each template application re-finds the TextBox and adds the paste binding to it.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The binding is skipped when the part is missing or is not a TextBox.
            _textBox = GetTemplateChild(PART_TextBox) as System.Windows.Controls.TextBox;
            if (_textBox != null)
            {
                _textBox.CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, new ExecutedRoutedEventHandler(PasteCommandBinding_Execute), new CanExecuteRoutedEventHandler(PasteCommandBinding_CanExecute)));
            }
        }

        #region Properties

        public bool AllowPaste
        {
            get { return (bool)GetValue(AllowPasteProperty); }
            set { SetValue(AllowPasteProperty, value); }
        }

        public MouseWheelMode MouseWheelScroll
        {
            get { return (MouseWheelMode)GetValue(MouseWheelScrollProperty); }
            set { SetValue(MouseWheelScrollProperty, value); }
        }

        public int Max
        {
            get { return (int)GetValue(MaxProperty); }
            set { SetValue(MaxProperty, value); }
        }
        /// <summary>
        /// For example, Number 80 with Max set to 50 becomes 50; this write is also coerced.
        /// </summary>
        private static void OnMaxChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((int)d.GetValue(NumberProperty) > (int)e.NewValue)
            {
                d.SetValue(NumberProperty, e.NewValue);
            }
        }

        public int Min
        {
            get { return (int)GetValue(MinProperty); }
            set { SetValue(MinProperty, value); }
        }
        /// <summary>
        /// For example, Number 3 with Min set to 10 becomes 10.
        /// </summary>
        private static void OnMinChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((int)d.GetValue(NumberProperty) < (int)e.NewValue)
            {
                d.SetValue(NumberProperty, e.NewValue);
            }
        }

        public bool HasFocus
        {
            get { return (bool)GetValue(HasFocusProperty); }
            private set { SetValue(HasFocusPropertyKey, value); }
        }

        public bool ClipNumberToMinMax
        {
            get { return (bool)GetValue(ClipNumberToMinMaxProperty); }
            set { SetValue(ClipNumberToMinMaxProperty, value); }
        }

        public static RoutedUICommand SpinUpCommand
        {
            get { return spinUpCommand; }
        }

        public static RoutedUICommand SpinDownCommand
        {
            get { return spinDownCommand; }
        }

        public int Number
        {
            get { return (int)GetValue(NumberProperty); }
            set { SetValue(NumberProperty, value); }
        }
        /// <summary>
        /// Forces CanExecute to be asked again, so spin buttons follow CanSpinUp/CanSpinDown after
        /// each change.
        /// </summary>
        private static void OnNumberChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CommandManager.InvalidateRequerySuggested();
        }
        /// <summary>
        /// Gives the effective Number: with Max 10, a value of 12 becomes 10, and with Min -5, a
        /// value of -9 becomes -5. When Max is 0 the upper clamp is skipped, so only Min limits the
        /// value.
        /// </summary>
        private static object OnNumberCoerce(DependencyObject d, object value)
        {
            NumberPicker targetNumberPicker = (NumberPicker)d;
            int intValue = (int)value;
            if (targetNumberPicker != null)
            {
                if (targetNumberPicker.Max != 0 && intValue > targetNumberPicker.Max)
                {
                    intValue = targetNumberPicker.Max;

                    if (targetNumberPicker.ClipNumberToMinMax)
                    {
                        // Writing the clamped value re-enters coercion with an in-range value,
                        // which is returned unchanged.
                        targetNumberPicker.SetValue(NumberProperty, intValue);
                    }
                }

                else if (intValue < targetNumberPicker.Min)
                {
                    intValue = targetNumberPicker.Min;
                    if (targetNumberPicker.ClipNumberToMinMax)
                    {
                        targetNumberPicker.SetValue(NumberProperty, intValue);
                    }

                }
            }
            return intValue;
        }

        public System.Windows.Media.Brush TextBrush
        {
            get { return (System.Windows.Media.Brush)GetValue(TextBrushProperty); }
            set { SetValue(TextBrushProperty, value); }
        }

        /// <summary>
        /// At the default Max this is false only when Number is the largest int; the CanExecute
        /// handler reads it.
        /// </summary>
        public virtual bool CanSpinUp
        {
            get
            {
                return Number < Max;
            }
        }

        /// <summary>
        /// Virtual like CanSpinUp; at the default Min it is false only at the smallest int.
        /// </summary>
        public virtual bool CanSpinDown
        {
            get
            {
                return Number > Min;
            }
        }

        #endregion


        #region Command Handling

        /// <summary>
        /// Class handler for the two spin commands; sender is the NumberPicker that the command
        /// reached.
        /// </summary>
        private static void NumberPicker_ExecutedCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == SpinUpCommand || e.Command == SpinDownCommand)
            {
                (sender as NumberPicker).AdjustNumber(e.Command == SpinUpCommand);
                e.Handled = true;
            }
        }

        /// <summary>
        /// The guards keep each step inside the range and away from int overflow: Number++ runs
        /// only when Number &lt; Max ≤ int.MaxValue, and Number-- only when Number &gt; Min ≥
        /// int.MinValue. For example, with Max 10 and Number 10, spinning up does nothing.
        /// </summary>
        private void AdjustNumber(bool increment)
        {
            if (increment)
            {
                if (Number < Max)
                    Number++;
            }
            else if (Number > Min)
            {
                Number--;
            }
        }

        /// <summary>
        /// Supplies the enabled state of the spin commands from CanSpinUp/CanSpinDown and marks the
        /// query handled; other commands are left alone.
        /// </summary>
        private static void NumberPicker_CanExecuteCommandHandler(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Command == SpinUpCommand || e.Command == SpinDownCommand)
            {
                NumberPicker target = sender as NumberPicker;
                if (target != null)
                {
                    if (e.Command == SpinUpCommand)
                    {
                        e.CanExecute = target.CanSpinUp;
                    }
                    else if (e.Command == SpinDownCommand)
                    {
                        e.CanExecute = target.CanSpinDown;
                    }
                    e.Handled = true;
                }
            }
        }

        #endregion
    }
}
