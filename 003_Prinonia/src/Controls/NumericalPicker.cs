/*
 * Implements a single-digit numeric spinner control that edits an integer Number and shows it
 * through a read-only DisplayText string, formatting positives with a leading plus. Keyboard
 * handling, the SpinUp and SpinDown commands and the Min and Max callbacks all write Number, and
 * every write goes through OnNumberCoerce and then OnNumberChanged, which rebuilds DisplayText and
 * asks the command system to re-query CanExecute. Two sentinel values sit outside the Min to Max
 * clamping: one shown as "Ø", which the spin order places between -1 and 0, and one shown as an
 * empty string that marks no value. Shift, Ctrl and pending-minus state is kept in private flags
 * between key events and cleared on focus loss or after the next key.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Prinonia.Controls
{
    /// <summary>
    /// The template is expected to supply a TextBox under this name; focus is forwarded to it when
    /// the control gains focus.
    /// </summary>
    [TemplatePart(Name = PART_TextBox, Type = typeof(TextBox))]
    public class NumericalPicker : Control
    {
        #region Defaults
        internal const string PART_TextBox = "PART_TextBox";
#pragma warning disable S3218 // Inner class members should not shadow outer class "static" or type members
        /// <summary>
        /// Coercion passes this value through unclamped and FormatDisplayText shows it as "Ø";
        /// AdjustNumber steps -1 up to it and 0 down to it.
        /// </summary>
        private static readonly int NP_SPECIAL_VALUE = -999;
        /// <summary>
        /// Coercion passes this value through unclamped and FormatDisplayText turns it into an
        /// empty string; Delete and Backspace set it.
        /// </summary>
        private static readonly int NP_UNASSIGNED_VALUE = 999;
#pragma warning restore S3218 // Inner class members should not shadow outer class "static" or type members
        #endregion

        #region Protected Data Members
        /// <summary>
        /// Stays null until OnApplyTemplate runs, or if the template has no TextBox under
        /// PART_TextBox, so every use checks for null.
        /// </summary>
        private TextBox _textBox = null;
        #endregion

        #region Constructor
        /// <summary>
        /// Static field initializers run before this body, so HasFocusPropertyKey,
        /// DisplayTextPropertyKey and both spin commands already exist when they are read here.
        /// </summary>
        static NumericalPicker()
        {
            MaxProperty = DependencyProperty.Register("Max", typeof(int), typeof(NumericalPicker), new FrameworkPropertyMetadata(9, FrameworkPropertyMetadataOptions.None, OnMaxChanged));
            MinProperty = DependencyProperty.Register("Min", typeof(int), typeof(NumericalPicker), new FrameworkPropertyMetadata(-9, FrameworkPropertyMetadataOptions.None, OnMinChanged));
            HasFocusProperty = HasFocusPropertyKey.DependencyProperty;
            ClipNumberToMinMaxProperty = DependencyProperty.Register("ClipNumberToMinMax", typeof(bool), typeof(NumericalPicker), new PropertyMetadata(false));
            DisplayTextProperty = DisplayTextPropertyKey.DependencyProperty;
            // Number defaults to 0 and is clamped to Min and Max (-9 and 9 unless changed) by
            // OnNumberCoerce before OnNumberChanged sees it.
            NumberProperty = DependencyProperty.Register("Number", typeof(int), typeof(NumericalPicker), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.None, OnNumberChanged, OnNumberCoerce));

            // Makes WPF look up the default style and template under the NumericalPicker type key
            // rather than the Control key.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(NumericalPicker),
                new FrameworkPropertyMetadata(typeof(NumericalPicker)));
            // Class-level bindings apply to every instance, so each picker handles SpinUp and
            // SpinDown without per-instance bindings.
            CommandManager.RegisterClassCommandBinding(typeof(NumericalPicker),
                new CommandBinding(SpinUpCommand, NumericalPicker_ExecutedCommandHandler, NumericalPicker_CanExecuteCommandHandler));
            CommandManager.RegisterClassCommandBinding(typeof(NumericalPicker),
                new CommandBinding(SpinDownCommand, NumericalPicker_ExecutedCommandHandler, NumericalPicker_CanExecuteCommandHandler));
        }
        public NumericalPicker()
        {
            PreviewKeyDown += NumericalPicker_PreviewKeyDown;
            PreviewKeyUp += NumericalPicker_PreviewKeyUp;
            GotFocus += NumericalPicker_GotFocus;
            LostFocus += NumericalPicker_LostFocus;
        }
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // When Number has no local value and still holds its default 0, the picker starts
            // blank instead of showing "0"; any other value, such as 0 set explicitly, is
            // formatted.
            if (ReadLocalValue(NumberProperty) == DependencyProperty.UnsetValue && object.Equals(Number, NumberProperty.DefaultMetadata.DefaultValue))
            {
                DisplayText = "";
                return;
            }

            DisplayText = FormatDisplayText(Number);
        }
        #endregion

        #region DllImports for User32.dll, VkKeyScan, MapVirtualKey
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern short VkKeyScan(char ch);
        /// <summary>
        /// With map type 2 this converts a virtual key code to its unshifted character, which the
        /// digit branch of PreviewKeyDown parses into a number.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern int MapVirtualKey(uint uCode, uint uMapType);
#endregion

        #region GotFocus, LostFocus, Execute, CanExecute, KeyUp, KeyDown
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Yields null when the template lacks the part or the part is not a TextBox.
            _textBox = GetTemplateChild(PART_TextBox) as TextBox;
        }
        /// <summary>
        /// GotFocus is a routed event, so this also runs when the inner TextBox receives focus;
        /// HasFocus gates whether the spin commands can execute.
        /// </summary>
        private void NumericalPicker_GotFocus(object sender, RoutedEventArgs e)
        {
            HasFocus = true;
            if (_textBox != null)
            {
                _textBox.Focus();
            }
        }

        /// <summary>
        /// Modifier flags are cleared here because the matching key-up may arrive after focus has
        /// left and would then be missed.
        /// </summary>
        private void NumericalPicker_LostFocus(object sender, RoutedEventArgs e)
        {
            mShiftKeyDown = false;
            mCtrlKeyDown = false;
            HasFocus = false;
        }
        private static void NumericalPicker_ExecutedCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            // The direction flag must be set before AdjustNumber, which reads it to decide between
            // increment and decrement.
            if (e.Command == NumericalPicker.SpinUpCommand || e.Command == NumericalPicker.SpinDownCommand)
            {
                ((NumericalPicker)sender)._lastOperationWasIncrement = e.Command == NumericalPicker.SpinUpCommand;
                ((NumericalPicker)sender).AdjustNumber();
                e.Handled = true;
            }
        }

        private static void NumericalPicker_CanExecuteCommandHandler(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Command == NumericalPicker.SpinUpCommand || e.Command == NumericalPicker.SpinDownCommand)
            {
                if (sender is NumericalPicker control)
                {
                    if (e.Command == NumericalPicker.SpinUpCommand)
                    {
                        // Both commands are disabled unless the picker has focus, so spin buttons
                        // elsewhere grey out when the picker is not focused.
                        e.CanExecute = control.HasFocus && control.CanSpinUp;
                    }
                    else if (e.Command == NumericalPicker.SpinDownCommand)
                    {
                        e.CanExecute = control.HasFocus && control.CanSpinDown;
                    }
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Only tracks modifier releases; all other keys are processed in PreviewKeyDown.
        /// </summary>
        private void NumericalPicker_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if ((e.Key == Key.LeftShift) || (e.Key == Key.RightShift))
            {
                mShiftKeyDown = false;
                return;
            }

            if ((e.Key == Key.LeftCtrl) || (e.Key == Key.RightCtrl))
            {
                mCtrlKeyDown = false;
                return;
            }
        }
        private void NumericalPicker_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key == Key.LeftShift) || (e.Key == Key.RightShift))
            {
                mShiftKeyDown = true;
                return;
            }

            if ((e.Key == Key.LeftCtrl) || (e.Key == Key.RightCtrl))
            {
                mCtrlKeyDown = true;
                return;
            }

            // A minus only arms mPendingMinus and shows "-" without changing Number; it returns
            // early so the reset at the end of this method does not clear it at once.
            if ((e.Key == Key.OemMinus) || (e.Key == Key.Subtract)) //OemMinus is "-" on the keyboard and Subtract is the numpad minus key
            {
                mPendingMinus = true;
                DisplayText = "-";
                e.Handled = true;
                return;
            }

            // Each digit replaces Number outright rather than appending, so the control holds one
            // digit at a time; with Shift held the digit is ignored but still swallowed.
            if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9))
            {
                if (!mShiftKeyDown)
                {
                    int unicode = MapVirtualKey((uint)KeyInterop.VirtualKeyFromKey(e.Key), 2);

                    // Ctrl or a preceding minus makes the digit negative: "-" then 5 gives -5,
                    // while "-" then 0 gives the "Ø" sentinel because -0 equals 0.
                    if (!mCtrlKeyDown && !mPendingMinus)
                    {
                        // The value is coerced, so with Max 3 pressing 7 stores 3.
                        Number = int.Parse(new string((char)unicode, 1));
                        DisplayText = FormatDisplayText(Number);
                    }
                    else
                    {
                        int temp = int.Parse(new string((char)unicode, 1));
                        if (temp == 0)
                        {
                            Number = NP_SPECIAL_VALUE;
                        }
                        else
                        {
                            Number = -1 * temp;
                        }
                    }
                }
                e.Handled = true;
            }
            else if (e.Key == Key.Up)
            {
                // Ctrl+arrow moves keyboard focus to a neighbouring element in the same focus
                // scope instead of spinning; the event is only handled when a focused element was
                // found.
                if (e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control))
                {
                    DependencyObject focusScope = FocusManager.GetFocusScope(this);
                    if (focusScope != null)
                    {
                        if (FocusManager.GetFocusedElement(focusScope) is FrameworkElement focusedElement)
                        {
                            focusedElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
                            e.Handled = true;
                        }
                    }
                }
                else if (!mShiftKeyDown)
                {
                    // Arrow keys call AdjustNumber directly without checking CanSpinUp, so at the
                    // limit the coercion keeps Number at Max.
                    _lastOperationWasIncrement = true;
                    AdjustNumber();
                }
            }
            else if (e.Key == Key.Down)
            {
                if (e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control))
                {
                    DependencyObject focusScope = FocusManager.GetFocusScope(this);
                    if (focusScope != null)
                    {
                        if (FocusManager.GetFocusedElement(focusScope) is FrameworkElement focusedElement)
                        {
                            focusedElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
                            e.Handled = true;
                        }
                    }
                }
                else if (!mShiftKeyDown)
                {
                    _lastOperationWasIncrement = false;
                    AdjustNumber();
                }
            }
            else if (e.Key == Key.Left)
            {
                if (e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control))
                {
                    DependencyObject focusScope = FocusManager.GetFocusScope(this);
                    if (focusScope != null)
                    {
                        if (FocusManager.GetFocusedElement(focusScope) is FrameworkElement focusedElement)
                        {
                            focusedElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Left));
                            e.Handled = true;
                        }
                    }
                }
            }
            else if (e.Key == Key.Right)
            {
                if (e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control))
                {
                    DependencyObject focusScope = FocusManager.GetFocusScope(this);
                    if (focusScope != null)
                    {
                        if (FocusManager.GetFocusedElement(focusScope) is FrameworkElement focusedElement)
                        {
                            focusedElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Right));
                            e.Handled = true;
                        }
                    }
                }
            }
            else if ((e.Key == Key.Delete) || (e.Key == Key.Back))
            {
                // Setting the no-value sentinel makes DisplayText empty.
                Number = NP_UNASSIGNED_VALUE;
                DisplayText = FormatDisplayText(Number);
                e.Handled = true;
            }
            else if ((e.Key != Key.Return) && (e.Key != Key.Return) && (e.Key != Key.Tab))
            {
                e.Handled = true;
            }
            // Any key after a minus, other than another minus, Shift or Ctrl, drops the pending
            // minus and restores DisplayText from Number, replacing the lone "-".
            if (mPendingMinus)
            {
                mPendingMinus = false;
                DisplayText = FormatDisplayText(Number);
            }
        }
        #endregion

        #region Protected Operations
        public static RoutedUICommand SpinUpCommand => spinUpCommand;
        public static RoutedUICommand SpinDownCommand => spinDownCommand;

        private static RoutedUICommand spinUpCommand = new RoutedUICommand("SpinUp", "SpinUpCommand", typeof(NumericalPicker));
        private static RoutedUICommand spinDownCommand = new RoutedUICommand("SpinDown", "SpinDownCommand", typeof(NumericalPicker));
        /// <summary>
        /// Tracked from key events because the digit branch reads these flags instead of the
        /// keyboard modifier state.
        /// </summary>
        private bool mShiftKeyDown;
        private bool mCtrlKeyDown;
        private bool mPendingMinus;
        #endregion

        #region Max Property
        public int Max
        {
            get { return (int)GetValue(MaxProperty); }
            set { SetValue(MaxProperty, value); }
        }
        public static DependencyProperty MaxProperty;

        /// <summary>
        /// Lowering Max below a non-sentinel Number pulls Number down: with Number 7 and Max set to
        /// 5, Number becomes 5; raising Max leaves Number alone.
        /// </summary>
        private static void OnMaxChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d.GetValue(NumberProperty) is int number)
            {
                if ((number != NP_UNASSIGNED_VALUE) && (number != NP_SPECIAL_VALUE) && (number > (int)e.NewValue))
                {
                    d.SetValue(NumberProperty, e.NewValue);
                }
            }
        }
        #endregion

        #region Min Property
        public int Min
        {
            get { return (int)GetValue(MinProperty); }
            set { SetValue(MinProperty, value); }
        }
        public static DependencyProperty MinProperty;

        /// <summary>
        /// Mirror of OnMaxChanged: with Number -7 and Min raised to -4, Number becomes -4.
        /// </summary>
        private static void OnMinChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d.GetValue(NumberProperty) is int number)
            {
                if ((number != NP_UNASSIGNED_VALUE) && (number != NP_SPECIAL_VALUE) && (number < (int)e.NewValue))
                {
                    d.SetValue(NumberProperty, e.NewValue);
                }
            }
        }
        #endregion

        #region HasFocus Property
        public bool HasFocus
        {
            get { return (bool)GetValue(HasFocusProperty); }
            private set { SetValue(HasFocusPropertyKey, value); }
        }
        /// <summary>
        /// Read-only from outside; only the focus handlers write it through the key.
        /// </summary>
        private static readonly DependencyPropertyKey HasFocusPropertyKey =
            DependencyProperty.RegisterReadOnly("HasFocus", typeof(bool), typeof(NumericalPicker), new PropertyMetadata(false));

        public static readonly DependencyProperty HasFocusProperty;
        #endregion

        #region ClipNumberToMinMax Property
        public bool ClipNumberToMinMax
        {
            get { return (bool)GetValue(ClipNumberToMinMaxProperty); }
            set { SetValue(ClipNumberToMinMaxProperty, value); }
        }
        private static readonly DependencyProperty ClipNumberToMinMaxProperty;
        #endregion

        #region DisplayText Property
        public string DisplayText
        {
            get { return (string)GetValue(DisplayTextProperty); }
            private set { SetValue(DisplayTextPropertyKey, value); }
        }
        /// <summary>
        /// Only this class can set the text; it is normally derived from Number, but PreviewKeyDown
        /// writes "-" and "" directly.
        /// </summary>
        private static readonly DependencyPropertyKey DisplayTextPropertyKey =
            DependencyProperty.RegisterReadOnly("DisplayText", typeof(string), typeof(NumericalPicker), new PropertyMetadata(""));

        public static readonly DependencyProperty DisplayTextProperty;

        #endregion

        #region Number Property
        public int Number
        {
            get { return (int)GetValue(NumberProperty); }
            set { SetValue(NumberProperty, value); }
        }
        public static DependencyProperty NumberProperty;

        #endregion

        #region Number Coersion, Property Changed, Calcs
        private static void OnNumberChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The ToString fallback is used only if the owner is not a NumericalPicker; otherwise
            // the text comes from FormatDisplayText.
            string displayText = e.NewValue.ToString();
            if (d is NumericalPicker numericalPicker)
            {
                int Number = (int)e.NewValue;
                displayText = numericalPicker.FormatDisplayText(Number);
            }

            d.SetValue(DisplayTextPropertyKey, displayText);

            // Forces CanExecute to be re-evaluated so spin buttons enable or disable as Number
            // reaches or leaves Max or Min.
            CommandManager.InvalidateRequerySuggested();
        }
        private bool _lastOperationWasIncrement;
        private static object OnNumberCoerce(DependencyObject d, object value)
        {
            NumericalPicker control = (NumericalPicker)d;
            int intValue = (int)value;
            // Both sentinels skip clamping, so they are stored even when they fall outside Min and
            // Max.
            if ((intValue == NP_UNASSIGNED_VALUE) || (intValue == NP_SPECIAL_VALUE))
            {
                return value;
            }

            if (control != null)
            {
                // Out-of-range values are replaced by the nearer bound, so with Min -9 the value
                // -12 becomes -9.
                if (intValue > control.Max)
                {
                    intValue = control.Max;

                    // With ClipNumberToMinMax on, the clamped value is also written back as
                    // Number's local value, so the stored base value matches the coerced one.
                    if (control.ClipNumberToMinMax)
                    {
                        control.SetValue(NumberProperty, intValue);
                    }
                }
                else if (intValue < control.Min)
                {
                    intValue = control.Min;

                    if (control.ClipNumberToMinMax)
                    {
                        control.SetValue(NumberProperty, intValue);
                    }
                }
            }

            return intValue;
        }

        /// <summary>
        /// Sentinels can always spin, since AdjustNumber maps them back into the numeric range.
        /// </summary>
        public virtual bool CanSpinUp
        {
            get
            {
                if (Number == NP_SPECIAL_VALUE || Number == NP_UNASSIGNED_VALUE)
                {
                    return true;
                }
                return Number < Max;
            }
        }
        public virtual bool CanSpinDown
        {
            get
            {
                if (Number == NP_SPECIAL_VALUE || Number == NP_UNASSIGNED_VALUE)
                {
                    return true;
                }
                return Number > Min;
            }
        }
        /// <summary>
        /// Examples: 3 gives "+3", 0 gives "0", -4 gives "-4", the special sentinel gives "Ø" and
        /// the unassigned sentinel gives an empty string.
        /// </summary>
        private string FormatDisplayText(int number)
        {
            if (number == NP_UNASSIGNED_VALUE)
            {
                return "";
            }
            else if (number == NP_SPECIAL_VALUE)
            {
                return "Ø";
            }
            else if (number <= 0)
            {
                return number.ToString();
            }

            return string.Format("+{0}", number);
        }

        /// <summary>
        /// Spinning down walks 1, 0, Ø, -1, -2 and spinning up walks back through -1, Ø, 0, 1; the
        /// empty state moves to 0 in either direction.
        /// </summary>
        private void AdjustNumber()
        {
            if (_lastOperationWasIncrement)
            {
                //Increment
                if (Number == NP_SPECIAL_VALUE || Number == NP_UNASSIGNED_VALUE)
                {
                    Number = 0;
                }
                else if (Number == -1)
                {
                    Number = NP_SPECIAL_VALUE;
                }
                else
                {
                    // The ++ and -- results are clamped by coercion, so at Max 9 incrementing 9
                    // stays 9.
                    Number++;
                }
            }
            else
            {
                //Decrement
                if (Number == 0)
                {
                    Number = NP_SPECIAL_VALUE;
                }
                else if (Number == NP_SPECIAL_VALUE)
                {
                    Number = -1;
                }
                else if (Number == NP_UNASSIGNED_VALUE)
                {
                    Number = 0;
                }
                else
                {
                    Number--;
                }
            }
        }
        #endregion
    }
}
