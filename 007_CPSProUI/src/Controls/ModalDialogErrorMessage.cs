using System.Windows;
using System.Windows.Controls;

namespace CPSProUI.Controls
{
    /// <summary>
    /// Content of a modal error or information dialog: the message text; the title and the
    /// accept button come from the ModalDialog that hosts it.
    /// </summary>
    public partial class ModalDialogErrorMessage : Control
    {
        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register("Message",
            typeof(string), typeof(ModalDialogErrorMessage), new UIPropertyMetadata(string.Empty));

        public ModalDialogErrorMessage()
        {
            InitializeComponent();
        }

        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }
    }
}
