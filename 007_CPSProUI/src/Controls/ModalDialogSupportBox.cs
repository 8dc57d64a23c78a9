using System.Windows.Controls;
using CPSProUI.i18n;

namespace CPSProUI.Controls
{
    /// <summary>
    /// Content of the support dialog: how to reach support (text, e-mail, phone) and the program
    /// version to quote.
    /// </summary>
    public partial class ModalDialogSupportBox : Control
    {
        public ModalDialogSupportBox()
        {
            InitializeComponent();
        }

        public string Information => I18n.tr("cpsproi18n_support__information");

        public string Email => I18n.tr("cpsproi18n_support__email");

        public string Phone => I18n.tr("cpsproi18n_support__phone");

        public string Version => Global.GetFormattedAppVersion();
    }
}
