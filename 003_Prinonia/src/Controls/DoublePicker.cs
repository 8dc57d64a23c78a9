/*
 * A spin-box control that holds a double Number between Min and Max and steps it by Increment
 * through the Up/Down keys, the mouse wheel or the class-wide SpinUp/SpinDown commands. All of
 * these inputs go through AdjustNumber. The Number coercion callback then clamps the result into
 * range, and OnMaxChanged/OnMinChanged pull Number back inside when a bound moves past it. Focus
 * entering or leaving the template sets HasFocus, which decides whether the wheel is honoured.
 * OnApplyTemplate hooks the template TextBox's paste command to AllowPaste, and every Number
 * change makes the command manager requery the spin commands.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System;

namespace Prinonia.Controls
{
    /// <summary>
    /// The template is expected to supply a TextBox under this name, and OnApplyTemplate looks it
    /// up by the name and copes if it is absent.
    /// </summary>
    [TemplatePart(Name = PART_TextBox, Type = typeof(TextBox))]
    public class DoublePicker : System.Windows.Controls.Control
    {
        internal const string PART_TextBox = "PART_TextBox";

        /// <summary>
        /// Set in OnApplyTemplate; null until a template is applied, or when the template has no
        /// such part.
        /// </summary>
        private System.Windows.Controls.TextBox _textBox;
        /// <summary>
        /// Found on Loaded and kept so that Unloaded detaches the wheel handler from the same
        /// window it was attached to.
        /// </summary>
        private System.Windows.Window _windowHost;

        /// <summary>
        /// Created once in the static constructor and shared by every instance; template buttons
        /// reach them through SpinUpCommand and SpinDownCommand.
        /// </summary>
        private static RoutedUICommand spinUpCommand;
        private static RoutedUICommand spinDownCommand;

        #region Dependency Properties

        /// <summary>
        /// Default true; when false, the paste CanExecute handler on the template TextBox reports
        /// paste as unavailable.
        /// </summary>
        public static DependencyProperty AllowPasteProperty = DependencyProperty.Register("AllowPaste",
            typeof(bool), typeof(DoublePicker), new FrameworkPropertyMetadata(true));

        /// <summary>
        /// Decides when the wheel changes Number: never when Disabled, and only while focus is
        /// inside the control when EnabledWhenFocused.
        /// </summary>
        public static DependencyProperty MouseWheelScrollProperty = DependencyProperty.Register("MouseWheelScroll",
            typeof(MouseWheelMode), typeof(DoublePicker), new FrameworkPropertyMetadata(MouseWheelMode.EnabledWhenFocused));

        /// <summary>
        /// Default 100; OnMaxChanged pulls Number down when a new Max falls below it, e.g. Number
        /// 80 with Max set to 50 becomes 50.
        /// </summary>
        public static DependencyProperty MaxProperty = DependencyProperty.Register("Max",
            typeof(double), typeof(DoublePicker), new FrameworkPropertyMetadata(100.0, FrameworkPropertyMetadataOptions.None, OnMaxChanged));

        /// <summary>
        /// Default 0; OnMinChanged raises Number when a new Min lies above it.
        /// </summary>
        public static DependencyProperty MinProperty = DependencyProperty.Register("Min",
            typeof(double), typeof(DoublePicker), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.None, OnMinChanged));

        /// <summary>
        /// Step that AdjustNumber adds or subtracts for each key press, wheel notch or spin
        /// command.
        /// </summary>
        public static DependencyProperty IncrementProperty = DependencyProperty.Register("Increment",
            typeof(double), typeof(DoublePicker), new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Registered read-only, so only this class can set HasFocus through the key, while
        /// templates and callers can still read or bind it.
        /// </summary>
        private static DependencyPropertyKey HasFocusPropertyKey = DependencyProperty.RegisterReadOnly("HasFocus", typeof(bool), typeof(DoublePicker), new PropertyMetadata(false));
        public static readonly DependencyProperty HasFocusProperty = HasFocusPropertyKey.DependencyProperty;

        /// <summary>
        /// When true, coercion also writes the clamped value back as Number's own value instead of
        /// only returning it as the effective value.
        /// </summary>
        private static DependencyProperty ClipNumberToMinMaxProperty = DependencyProperty.Register("ClipNumberToMinMax",
            typeof(bool), typeof(DoublePicker), new PropertyMetadata(false));

        /// <summary>
        /// Every write passes through OnNumberCoerce, which clamps into Min..Max, before
        /// OnNumberChanged runs.
        /// </summary>
        public static DependencyProperty NumberProperty = DependencyProperty.Register("Number",
            typeof(double), typeof(DoublePicker), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.None, OnNumberChanged, OnNumberCoerce));

        /// <summary>
        /// AffectsRender makes a brush change invalidate the control's rendering.
        /// </summary>
        public static DependencyProperty TextBrushProperty = DependencyProperty.Register("TextBrush",
            typeof(System.Windows.Media.Brush), typeof(DoublePicker), new FrameworkPropertyMetadata(System.Windows.Media.Brushes.Black, FrameworkPropertyMetadataOptions.AffectsRender));

        #endregion

        static DoublePicker()
        {
            spinUpCommand = new RoutedUICommand("SpinUp", "SpinUpCommand", typeof(DoublePicker));
            spinDownCommand = new RoutedUICommand("SpinDown", "SpinDownCommand", typeof(DoublePicker));

            // Makes the control look up its default style, and so its template, by its own type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DoublePicker), new FrameworkPropertyMetadata(typeof(DoublePicker)));
            // Class bindings cover every DoublePicker, so a spin command raised from any element
            // inside the template routes here without per-instance bindings; they must come after
            // the commands are created above.
            CommandManager.RegisterClassCommandBinding(typeof(DoublePicker), new CommandBinding(SpinUpCommand, DoublePicker_ExecutedCommandHandler, DoublePicker_CanExecuteCommandHandler));
            CommandManager.RegisterClassCommandBinding(typeof(DoublePicker), new CommandBinding(SpinDownCommand, DoublePicker_ExecutedCommandHandler, DoublePicker_CanExecuteCommandHandler));
        }

        public DoublePicker()
        {
            // The control itself takes no focus; focus lands on template elements such as the
            // TextBox, whose bubbling GotFocus/LostFocus events drive HasFocus.
            Focusable = false;

            // Wiring waits for Loaded because only then can the hosting window be found.
            Loaded += new System.Windows.RoutedEventHandler(ControlLoaded);
            Unloaded += new RoutedEventHandler(ControlUnloaded);
        }

        private void ControlLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            GotFocus += new RoutedEventHandler(HandleControlGotFocus);
            LostFocus += new RoutedEventHandler(HandleControlLostFocus);
            PreviewKeyDown += new KeyEventHandler(HandleControlPreviewKeyDown);
            PreviewMouseWheel += new System.Windows.Input.MouseWheelEventHandler(HandleControlPreviewMouseWheel);

            // GetWindow gives null when the control is not inside a Window, and then only the
            // control's own wheel handler applies.
            _windowHost = Window.GetWindow(this);
            if (_windowHost != null)
            {
                // A window-level handler lets the wheel change Number while focus is inside the
                // control, even when the pointer is elsewhere in the window.
                _windowHost.PreviewMouseWheel += new System.Windows.Input.MouseWheelEventHandler(HandleWindowPreviewMouseWheel);
            }
        }

        /// <summary>
        /// Handling these keys in the preview phase marks them handled before the TextBox receives
        /// KeyDown, so Up/Down step the number instead of moving the caret.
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
                        // Takes the element that holds focus in this control's focus scope and
                        // moves focus to the element above it, taking it off the text entry.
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
            if (_windowHost != null)
            {
                // A new delegate still removes the earlier one, because delegates to the same
                // method on the same instance compare equal.
                _windowHost.PreviewMouseWheel -= new System.Windows.Input.MouseWheelEventHandler(HandleWindowPreviewMouseWheel);
            }
        }

        /// <summary>
        /// Tunnels from the window before any inner element sees the wheel. Delta above zero spins
        /// up, anything else spins down. Marking the event handled keeps the control's own wheel
        /// handler from stepping a second time.
        /// </summary>
        private void HandleWindowPreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            if (HasFocus && MouseWheelScroll != MouseWheelMode.Disabled)
            {
                AdjustNumber(e.Delta > 0);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Runs when the wheel event tunnels to this control, that is, when the pointer is over it.
        /// In EnabledWhenFocused mode focus must also be inside, while any mode other than Disabled
        /// and EnabledWhenFocused steps regardless of focus.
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
        /// Only a false AllowPaste answers the query; otherwise the query stays unhandled and other
        /// bindings decide.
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
        /// GotFocus bubbles, so this fires when any element inside the template gains focus, since
        /// the control itself cannot.
        /// </summary>
        private void HandleControlGotFocus(object sender, RoutedEventArgs e)
        {
            HasFocus = true;
        }

        /// <summary>
        /// When focus moves between two inner elements, LostFocus is followed by GotFocus, so
        /// HasFocus ends up true again.
        /// </summary>
        private void HandleControlLostFocus(object sender, RoutedEventArgs e)
        {
            HasFocus = false;
        }

        /// <summary>
        /// Runs each time a template is applied, so the paste binding goes on whichever TextBox the
        /// current template supplies.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The as-cast gives null when the part is missing or is not a TextBox, and the paste
            // binding is then skipped.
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

        public double Max
        {
            get { return (double)GetValue(MaxProperty); }
            set { SetValue(MaxProperty, value); }
        }
        /// <summary>
        /// Runs after Max changes; the SetValue here still goes through OnNumberCoerce.
        /// </summary>
        private static void OnMaxChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((double)d.GetValue(NumberProperty) > (double)e.NewValue)
            {
                d.SetValue(NumberProperty, e.NewValue);
            }
        }

        public double Min
        {
            get { return (double)GetValue(MinProperty); }
            set { SetValue(MinProperty, value); }
        }
        /// <summary>
        /// For example, Number 5 with Min raised to 10 becomes 10.
        /// </summary>
        private static void OnMinChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((double)d.GetValue(NumberProperty) < (double)e.NewValue)
            {
                d.SetValue(NumberProperty, e.NewValue);
            }
        }

        public double Increment
        {
            get { return (double)GetValue(IncrementProperty); }
            set { SetValue(IncrementProperty, value); }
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

        public double Number
        {
            get { return (double)GetValue(NumberProperty); }
            set { SetValue(NumberProperty, value); }
        }
        /// <summary>
        /// Changing Number does not by itself make WPF ask commands again, so this forces a fresh
        /// CanExecute and spin buttons follow CanSpinUp/CanSpinDown.
        /// </summary>
        private static void OnNumberChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CommandManager.InvalidateRequerySuggested();
        }
        /// <summary>
        /// Returns the effective Number. The upper clamp applies only when Max is nonzero: Max 100
        /// turns 105 into 100, and Min 0 turns -3 into 0. With Max 0, a value above Max is kept
        /// unless it is below Min.
        /// </summary>
        private static object OnNumberCoerce(DependencyObject d, object value)
        {
            DoublePicker targetDoublePicker = (DoublePicker)d;
            double doubleValue = (double)value;
            if (targetDoublePicker != null)
            {
                if (targetDoublePicker.Max != 0 && doubleValue > targetDoublePicker.Max)
                {
                    doubleValue = targetDoublePicker.Max;

                    if (targetDoublePicker.ClipNumberToMinMax)
                    {
                        // Storing the clamped value re-enters this callback with an in-range
                        // value, which comes back unchanged.
                        targetDoublePicker.SetValue(NumberProperty, doubleValue);
                    }
                }
                else if (doubleValue < targetDoublePicker.Min)
                {
                    doubleValue = targetDoublePicker.Min;
                    if (targetDoublePicker.ClipNumberToMinMax)
                    {
                        targetDoublePicker.SetValue(NumberProperty, doubleValue);
                    }
                }
            }
            return doubleValue;
        }

        public System.Windows.Media.Brush TextBrush
        {
            get { return (System.Windows.Media.Brush)GetValue(TextBrushProperty); }
            set { SetValue(TextBrushProperty, value); }
        }

        /// <summary>
        /// Virtual so a subclass can change when spinning up is allowed; the CanExecute handler
        /// reads it.
        /// </summary>
        public virtual bool CanSpinUp
        {
            get
            {
                return Number < Max;
            }
        }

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
        /// Class handler for both spin commands; sender is the DoublePicker that the command
        /// reached.
        /// </summary>
        private static void DoublePicker_ExecutedCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == SpinUpCommand || e.Command == SpinDownCommand)
            {
                (sender as DoublePicker).AdjustNumber(e.Command == SpinUpCommand);
                e.Handled = true;
            }
        }

        /// <summary>
        /// The guard checks before stepping, so a step can overshoot and coercion then clamps it.
        /// For example, Number 99.5, Max 100 and Increment 1 give 100.5, coerced to 100, after
        /// which a further spin up is refused because 100 &lt; 100 is false.
        /// </summary>
        private void AdjustNumber(bool increment)
        {
            if (increment)
            {
                if (Number < Max)
                    Number += Increment;
            }
            else if (Number > Min)
            {
                Number -= Increment;
            }
        }

        /// <summary>
        /// Sets the enabled state of the two spin commands from CanSpinUp/CanSpinDown; other
        /// commands pass through unhandled.
        /// </summary>
        private static void DoublePicker_CanExecuteCommandHandler(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Command == SpinUpCommand || e.Command == SpinDownCommand)
            {
                DoublePicker target = sender as DoublePicker;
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
