/*
 * A draggable dialog whose Accept and Cancel buttons report only through bubbling routed events;
 * it holds no data of its own. When loaded, it sizes its drag canvas to fill the root and moves it
 * down by a third of the root's height. Pressing Return anywhere inside the dialog acts like
 * clicking Accept.
 */
using CPSProUI.DialogControls;
using System.Windows;
using System.Windows.Controls;

namespace CPSProUI
{
    /// <summary>
    /// Interaction logic for SubjectSectionsDialog.xaml
    /// </summary>
    public partial class SubjectSectionsDialog : UserControl, INavigationDialog
    {
        public SubjectSectionsDialog()
        {
            // Required to initialize variables
            InitializeComponent();
        }

        private void root_Loaded(object sender, RoutedEventArgs e)
        {
            theDragCanvas.DragHandle = theDialogBorder;

            // Center the dialog
            theDragCanvasContainer.Width = root.ActualWidth;
            // The sizing is done in Loaded because ActualWidth and ActualHeight are still zero
            // before the first layout pass.
            theDragCanvasContainer.Height = root.ActualHeight;
            theDragCanvas.Width = root.ActualWidth;
            theDragCanvas.Height = root.ActualHeight;
            // The canvas top is set to one third of the root height; for example, a root 900 high
            // puts the top at 300.
            theDragCanvas.SetValue(Canvas.TopProperty, root.ActualHeight / 3);
            // The border fills the root width minus its own side margins; for example, 800 wide
            // with margins of 20 and 20 gives 760.
            theDialogBorder.Width = root.ActualWidth - theDialogBorder.Margin.Left - theDialogBorder.Margin.Right;

        }

        #region | Routed Events |
        //Routed event used to let everyone know the Accept button was clicked
        public static readonly RoutedEvent CompleteAcceptEvent = EventManager.RegisterRoutedEvent(
    "CompleteAccept", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SubjectSectionsDialog));
        public event RoutedEventHandler CompleteAccept
        {
            add { AddHandler(CompleteAcceptEvent, value); }
            remove { RemoveHandler(CompleteAcceptEvent, value); }
        }
        void RaiseCompleteAcceptEvent()
        {
            RoutedEventArgs args = new RoutedEventArgs(SubjectSectionsDialog.CompleteAcceptEvent);
            RaiseEvent(args);
        }

        //Routed event used to let everyone know the Cancel button was clicked
        public static readonly RoutedEvent CompleteCancelEvent = EventManager.RegisterRoutedEvent(
            "CompleteCancel", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SubjectSectionsDialog));
        public event RoutedEventHandler CompleteCancel
        {
            add { AddHandler(CompleteCancelEvent, value); }
            remove { RemoveHandler(CompleteCancelEvent, value); }
        }
        void RaiseCompleteCancelEvent()
        {
            RoutedEventArgs args = new RoutedEventArgs(SubjectSectionsDialog.CompleteCancelEvent);
            RaiseEvent(args);
        }
        #endregion

        private void btnAccept_Click(object sender, RoutedEventArgs e)
        {
            RaiseCompleteAcceptEvent();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            RaiseCompleteCancelEvent();
        }

        private void root_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            Log.Debug("Key", "SubjectSectionsDialog KeyDown");
            // PreviewKeyDown tunnels, so this handler sees Return before any child control does.
            // Marking the event Handled keeps the child from also acting on the key.
            if (e.Key == System.Windows.Input.Key.Return)
            {
                RaiseCompleteAcceptEvent();
                e.Handled = true;
            }
        }

        public void Destroy()
        {
            
        }
    }

}
