/*
 * Hosts the annotation toolbar and turns each annotation command's shortcut into a keyboard
 * binding on the control. Setting AnnotationCommands rebuilds InputBindings from scratch, so the
 * bindings follow the current sequence rather than piling up.
 */
using CPSProUI.Providers;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CPSProUI.Controls
{
    /// <summary>
    /// Interaction logic for AnnotationsToolbar.xaml
    /// </summary>
    public partial class AnnotationsToolbar : UserControl
    {
        #region Dependency Properties
        public static DependencyProperty AnnotationCommandsProperty = DependencyProperty.Register("AnnotationCommands", typeof(IEnumerable<AnnotationCommand>), typeof(AnnotationsToolbar), new PropertyMetadata(null, new PropertyChangedCallback(AnnotationCommandsPropertyChanged)));

        public IEnumerable<AnnotationCommand> AnnotationCommands
        {
            get { return (IEnumerable<AnnotationCommand>)GetValue(AnnotationCommandsProperty); }
            set { SetValue(AnnotationCommandsProperty, value); }
        }

        /// <summary>
        /// Commands without a Shortcut get no binding, and each command is the ICommand its own
        /// gesture invokes. Assigning a different collection triggers this callback, but changes
        /// made inside the same collection object do not.
        /// </summary>
        private static void AnnotationCommandsPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AnnotationsToolbar at = o as AnnotationsToolbar;
            if(at != null)
            {
                at.InputBindings.Clear();
                if(at.AnnotationCommands != null)
                {
                    foreach(AnnotationCommand c in at.AnnotationCommands)
                    {
                        if(c.Shortcut != null)
                            at.InputBindings.Add(new InputBinding(c, c.Shortcut));
                    }
                }
            }
        }

        #endregion


        public AnnotationsToolbar()
        {
            InitializeComponent();

            // Binds whatever commands the property holds once initialization finishes; later
            // assignments go through the change callback.
            if(AnnotationCommands != null)
            {
                foreach(AnnotationCommand ac in AnnotationCommands)
                {
                    this.InputBindings.Add(new InputBinding(ac, ac.Shortcut));
                }
            }
        }

    }
}
