/*
 * A content control whose text constructor chains to the parameterless one so the XAML loads, then
 * sets the text as Content.
 */
using System.Windows;
using System.Windows.Controls;
using CPSProUI.i18n;

namespace CPSProUI.DialogControls
{
    /// <summary>
    /// Interaction logic for WaitSpinner.xaml
    /// </summary>
    public partial class WaitSpinner : ContentControl
    {
        public WaitSpinner()
        {
            InitializeComponent();
        }

        public WaitSpinner(string text) : this()
        {
            this.Content = text;
        }
    }
}
