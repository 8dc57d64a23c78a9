/*
 * Base for preference panels. It holds the config node being edited in the Node dependency
 * property, and each change of Node calls the virtual OnNodeChanged that subclasses override to
 * rebuild. The constructor applies the "PreferencesPanelBase" DataTemplate as the content
 * template. After the template is applied, a deferred lookup finds PART_ResetButton in it and
 * wires it to Reset_Click. Reset_Click asks for confirmation, restores the node from the default
 * config and calls OnNodeChanged again to refresh the display.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CPSProUI.Providers;
using Prinonia.Core.Config;
using Prinonia.Core;
using System;

namespace CPSProUI.Controls
{
    public class PreferencesPanelBase : UserControl
    {
        /// <summary>
        /// Prefix for every translation key built by the panels.
        /// </summary>
        protected string preferenceRersourcesBase = $"cpsproi18n_pref--";
        protected UserProfileManager UserProfileManager { get; private set; }

        [System.Obsolete("This constructor is only available for WPF designer support. Do not use at runtime (it will throw an exception)")]
        public PreferencesPanelBase()
            : this(null)
        {
        }

        public PreferencesPanelBase(UserProfileManager profileManager)
        {
            // Null is allowed only in the designer. At run time a null manager throws.
            if (profileManager == null && !DesignerProperties.GetIsInDesignMode(this))
            {
                throw new System.ArgumentNullException("profileManager");
            }

            // If the resource isn't found, the cast yields null and no content template is set.
            object res = this.TryFindResource("PreferencesPanelBase");
            this.ContentTemplate = res as DataTemplate;
            this.UserProfileManager = profileManager;
        }

        public virtual void Destroy()
        {
        }


        protected virtual void OnNodeChanged(DependencyPropertyChangedEventArgs e)
        {

        }

        public IConfigNode Node
        {
            get { return (IConfigNode)GetValue(NodeProperty); }
            set { SetValue(NodeProperty, value); }
        }

        /// <summary>
        /// Registered callback for Node. It forwards each change to the instance's virtual
        /// OnNodeChanged.
        /// </summary>
        protected static void OnNodePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = d as PreferencesPanelBase;
            if (c != null)
            {
                c.OnNodeChanged(e);
            }
        }

        public static DependencyProperty NodeProperty =
                DependencyProperty.Register("Node",
                        typeof(IConfigNode),
                        typeof(PreferencesPanelBase),
                        new FrameworkPropertyMetadata(null,
                            FrameworkPropertyMetadataOptions.None,
                            new PropertyChangedCallback(OnNodePropertyChanged)));

        protected Button resetButton;

        /// <summary>
        /// Overridden to grab desired control.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // The template lookup is queued with BeginInvoke so it runs after the current call
            // returns, when the content presenter and its template exist. Exceptions thrown here
            // or inside the queued work are caught and ignored, which leaves resetButton null.
            try
            {
                base.OnApplyTemplate();

                Dispatcher.BeginInvoke((Action)(() =>
                {
                    try
                    {
                        DataTemplate dt = null;
                        
                        ContentPresenter presenter = FindVisualChild<ContentPresenter>(this);
                        if(presenter != null)
                        {
                            dt = presenter.ContentTemplate;
                        }
                        
                        if(dt != null)
                        {
                            // The button is looked up by name in the presenter's template
                            // instance, so the template must define PART_ResetButton for reset to
                            // work.
                            resetButton = dt.FindName("PART_ResetButton", presenter) as Button;
                        }

                        if (resetButton != null)
                        {
                            resetButton.Click += this.Reset_Click;
                        }
                    }
                    catch { }
                }), null);

                
            }
            catch
            {
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree. Each child is tested first, then its own subtree,
        /// before moving to the next sibling. It returns the first match, or null if there is none.
        /// </summary>
        private childItem FindVisualChild<childItem>(DependencyObject obj)
            where childItem : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem)
                    return (childItem)child;
                else
                {
                    childItem childOfChild = FindVisualChild<childItem>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }

        protected virtual void Reset_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Only a Yes answer continues. Any other result leaves the node unchanged.
            var confirm = NavigationManager.ShowConfirmation("confirmation-dialogs.reset-preference-panel");
            if (confirm == ModalDialogConfirmationMessage.Result.Yes)
            {
                // This will restore the DEFAULT setup, regardless of what Config object is assigned 
                // (i.e. Factory profile, Named profile, current profile, etc).
                IConfig c = this.UserProfileManager.GetDefaultConfig(null);

                // Restore the node from factory defaults - force it.
                this.Node.RestoreFromDefault(true, c);

                //Refresh the control display.
                this.OnNodeChanged(new DependencyPropertyChangedEventArgs());
            }
        }

        /// <summary>
        /// Defaults to true.
        /// </summary>
        public static readonly DependencyProperty ShowResetButtonProperty = DependencyProperty.Register("ShowResetButton", typeof(bool), typeof(PreferencesPanelBase), new UIPropertyMetadata(true));
        public bool ShowResetButton { get { return (bool)GetValue(ShowResetButtonProperty); } set { SetValue(ShowResetButtonProperty, value); } }

    }
}
