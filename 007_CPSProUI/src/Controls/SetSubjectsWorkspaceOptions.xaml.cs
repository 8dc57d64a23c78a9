/*
 * Holds two bindable yes/no options: IsSetAsDefault, which starts false, and IsSetAsTemporary,
 * which starts true. Each is a dependency property with a plain CLR wrapper, so XAML bindings and
 * code see the same value. The change callbacks only cast the sender to this control.
 */
using System.Windows;
using System.Windows.Controls;

namespace CPSProUI.Controls
{
    /// <summary>
    /// Interaction logic for SetSubjectsWorkspaceOptions.xaml
    /// </summary>
    public partial class SetSubjectsWorkspaceOptions : UserControl
    {
        /// <summary>
        /// Default false; FrameworkPropertyMetadataOptions.None means a change does not request
        /// layout or render updates and does not bind two-way by default.
        /// </summary>
        public static DependencyProperty IsSetAsDefaultProperty = DependencyProperty.Register("IsSetAsDefault", typeof(bool), typeof(SetSubjectsWorkspaceOptions),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, OnIsSetAsDefaultChanged));

        /// <summary>
        /// Default true, so a new control reads as temporary and not default until either value is
        /// set.
        /// </summary>
        public static DependencyProperty IsSetAsTemporaryProperty = DependencyProperty.Register("IsSetAsTemporary", typeof(bool), typeof(SetSubjectsWorkspaceOptions),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None, OnIsSetAsTemporaryChanged));

        public SetSubjectsWorkspaceOptions()
        {
            InitializeComponent();
        }

        public bool IsSetAsDefault
        {
            get { return (bool)GetValue(IsSetAsDefaultProperty); }
            set { SetValue(IsSetAsDefaultProperty, value); }
        }

        private static void OnIsSetAsDefaultChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var o = (SetSubjectsWorkspaceOptions)d;
        }

        public bool IsSetAsTemporary
        {
            get { return (bool)GetValue(IsSetAsTemporaryProperty); }
            set { SetValue(IsSetAsTemporaryProperty, value); }
        }

        private static void OnIsSetAsTemporaryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var o = (SetSubjectsWorkspaceOptions)d;
        }
    }
}
