/*
 * Shows a yes/no confirmation whose texts and "don't show again" setting are driven by one
 * configuration node path. The static Show method looks up the node and builds the control with
 * translated texts. When the node has a dont-show-again child, it binds DontShowAgain two-way to
 * the active config provider. It then hands the control to NavigationManager.ShowModalDialog with
 * yes and no handlers that set ConfirmationResult. Finally it saves the node's config if it
 * changed and returns the result.
 */
using CPSProUI.i18n;
using CPSProUI.Providers;
using System;
using System.CodeDom.Compiler;
using System.Windows.Controls;
using System.Windows.Data;
using Prinonia.Core.Config;
using IConfigProvider = Prinonia.Core.Config.IConfigProvider;
using System.Windows.Markup;
using System.Windows;

namespace CPSProUI.Controls
{
    /// <summary>
    /// Interaction logic for ModalDialogConfirmationMessage.xaml
    /// </summary>
    public partial class ModalDialogConfirmationMessage : Control
    {
        /// <summary>
        /// No is zero and is the registered default of ConfirmationResult, so a dialog closed
        /// without either handler running reports No.
        /// </summary>
        public enum Result
        {
            No = 0,
            Yes = 1
        }

        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register("Message",
            typeof(string), typeof(ModalDialogConfirmationMessage), new UIPropertyMetadata(string.Empty));
        public static readonly DependencyProperty DontShowMessageProperty = DependencyProperty.Register("DontShowMessage",
            typeof(string), typeof(ModalDialogConfirmationMessage), new UIPropertyMetadata(string.Empty));
        public static readonly DependencyProperty ConfirmationResultProperty = DependencyProperty.Register("ConfirmationResult",
            typeof(Result), typeof(ModalDialogConfirmationMessage), new UIPropertyMetadata(Result.No));
        /// <summary>
        /// This binds two-way by default, so a markup binding to it writes the user's choice back
        /// to whatever source Show has bound it to.
        /// </summary>
        public static readonly DependencyProperty DontShowAgainProperty = DependencyProperty.Register("DontShowAgain",
            typeof(bool), typeof(ModalDialogConfirmationMessage),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender |
            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnDontShowAgainChanged));

        /// <summary>
        /// Defaults to true. Show sets it to false when the config node has no dont-show-again
        /// child, because there is then no setting to store the choice in.
        /// </summary>
        public static readonly DependencyProperty IsDontShowAgainVisibleProperty = DependencyProperty.Register("IsDontShowAgainVisible",
            typeof(bool), typeof(ModalDialogConfirmationMessage), new UIPropertyMetadata(true));

        public ModalDialogConfirmationMessage()
        {
            InitializeComponent();
        }

        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        public string DontShowMessage
        {
            get { return (string)GetValue(DontShowMessageProperty); }
            set { SetValue(DontShowMessageProperty, value); }
        }

        public Result ConfirmationResult
        {
            get { return (Result)GetValue(ConfirmationResultProperty); }
            set { SetValue(ConfirmationResultProperty, value); }
        }

        public bool DontShowAgain
        {
            get { return (bool)GetValue(DontShowAgainProperty); }
            set { SetValue(DontShowAgainProperty, value); }
        }

        private static void OnDontShowAgainChanged(DependencyObject o,
            DependencyPropertyChangedEventArgs e)
        {
            Console.WriteLine("Does this happen?");
        }

        public bool IsDontShowAgainVisible
        {
            get { return (bool)GetValue(IsDontShowAgainVisibleProperty); }
            set { SetValue(IsDontShowAgainVisibleProperty, value); }
        }

        /// <summary>
        /// Builds, shows and resolves one confirmation for configNodePath, which serves both as a
        /// config node path and as the middle part of each translation key.
        /// </summary>
        public static Result Show(string configNodePath)
        {
            IConfigProvider configProvider = ActiveConfigProvider.Instance;

            IConfigNode correspondingConfigNode = configProvider.GetNode(configNodePath);
            // An unknown path throws ArgumentException before any control is created or shown.
            if (correspondingConfigNode == null)
            {
                throw new ArgumentException(string.Format("{0} is not a node", configNodePath));
            }

            // Example: a path of "general.exit" gives the keys
            // "cpsproi18n_pref_general.exit.message" and
            // "cpsproi18n_pref_general.exit.dont-show-message". The title later uses
            // "cpsproi18n_pref_general.exit.title".
            ModalDialogConfirmationMessage msg = new ModalDialogConfirmationMessage
            {
                Message = I18n.tr(string.Format("{0}{1}{2}",
                                                "cpsproi18n_pref_",
                                                configNodePath,
                                                ".message")),
                DontShowMessage = I18n.tr(string.Format("{0}{1}{2}",
                                                        "cpsproi18n_pref_",
                                                        configNodePath,
                                                        ".dont-show-message"))
            };

            if (correspondingConfigNode.GetNode("dont-show-again") != null)
            {
                // Example: "general.exit" becomes "general.exit.dont-show-again" and then
                // "general_exit_dont-show-again". Every dot in the node path is replaced, not only
                // the one that was appended.
                string pathName = string.Format("{0}{1}", configNodePath, ".dont-show-again");
                pathName = pathName.Replace('.', '_'); // convert *.* to *_*

                // The binding source is the config provider itself, so the converted name must be
                // a property path on the provider, not on the node.
                msg.SetBinding(ModalDialogConfirmationMessage.DontShowAgainProperty,
                               new Binding(pathName)
                               {
                                   Source = ActiveConfigProvider.Instance,
                                   Mode = BindingMode.TwoWay
                               });
            }
            else
            {
                msg.IsDontShowAgainVisible = false;
            }

            // The yes and no handlers only set ConfirmationResult. Whatever they have set by the
            // time ShowModalDialog returns is what Show reads at the end.
            ModalDialog dlg = (ModalDialog)NavigationManager.ShowModalDialog(msg,
                new ModalDialogDelegate(I18n.tr(string.Format("{0}{1}{2}",
                                                              "cpsproi18n_pref_",
                                                              configNodePath,
                                                              ".title")),
                                        (s, e) => msg.ConfirmationResult = Result.Yes,
                                        (s, e) => msg.ConfirmationResult = Result.No));

            

            // Saving only when the config is dirty writes back a dont-show-again change made
            // through the binding and skips the write otherwise.
            IConfig config = correspondingConfigNode.GetConfig();
            if(config.IsDirty)
            {
                config.Save();
            }

            // Returns the value the handlers last set, or the default of No if neither ran.
            return msg.ConfirmationResult;
        }
    }
}
