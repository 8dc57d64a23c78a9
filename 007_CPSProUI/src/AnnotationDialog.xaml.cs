/*
 * Lets the user pick a label and place it as an annotation on a chart. When the control loads, it
 * sizes its drag canvas to the host and positions itself at the given start point or at a default
 * spot. It then fills the label combo box from the active config's "annotations" node. Accept
 * builds an AnnotationVisual from the combo text at the stored chart point and adds it to the
 * chart canvas. If a Chart object was supplied, Accept also adds a model Annotation and saves the
 * chart. Both buttons raise their routed event and then call NavigationManager.Navigate.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CPSProUI.Providers;
using System.Windows.Threading;
using WpfChart;
using CPSCore.CPS;
using CPSProUI.Controls;

namespace CPSProUI
{
    /// <summary>
    /// Interaction logic for AnnotationDialog.xaml
    /// </summary>
    public partial class AnnotationDialog : UserControl, DialogControls.INavigationDialog
    {
        /// <summary>
        /// Canvas that receives the new AnnotationVisual; when it is null, Accept adds nothing and
        /// only raises the event and navigates.
        /// </summary>
        ChartCanvas m_ContextChart;
        /// <summary>
        /// Optional chart model; when set, Accept also records the annotation in its Annotations
        /// list and tries to save it.
        /// </summary>
        Chart m_ContextChartObject;
        /// <summary>
        /// Chart coordinates of the mark; X is truncated to an int when copied into the model
        /// Annotation.
        /// </summary>
        Point m_ChartMarkPoint;

        /// <summary>
        /// -1 means no start point was given, and root_Loaded then falls back to default placement.
        /// </summary>
        double m_StartPointX = -1;
        double m_StartPointY = -1;

        /// <summary>
        /// Bubbling events let an enclosing element react when the dialog finishes; each is raised
        /// just before NavigationManager.Navigate.
        /// </summary>
        public static readonly RoutedEvent CompleteAcceptEvent = EventManager.RegisterRoutedEvent("CompleteAccept", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AnnotationDialog));
        public static readonly RoutedEvent CompleteCancelEvent = EventManager.RegisterRoutedEvent("CompleteCancel", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AnnotationDialog));

        public AnnotationDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stores only a start position; with no chart context, Accept adds no annotation.
        /// </summary>
        public AnnotationDialog(double x, double y)
        {
            InitializeComponent();

            m_StartPointX = x;
            m_StartPointY = y;
        }

        /// <summary>
        /// The window coordinates position the dialog, while theChartPoint is where the annotation
        /// lands on the chart.
        /// </summary>
        public AnnotationDialog(double windowX, double windowY, ChartCanvas theChart, Point theChartPoint)
        {
            InitializeComponent();

            m_StartPointX = windowX;
            m_StartPointY = windowY;
            m_ContextChart = theChart;
            m_ChartMarkPoint = theChartPoint;
        }

        public AnnotationDialog(double windowX, double windowY, ChartCanvas theChart, Point theChartPoint, Chart theChartObject)
        {
            InitializeComponent();


            m_StartPointX = windowX;
            m_StartPointY = windowY;
            m_ContextChart = theChart;
            m_ChartMarkPoint = theChartPoint;
            m_ContextChartObject = theChartObject;
        }

        /// <summary>
        /// When the control has been loaded, this operation places it in the starting screen location and loads the annotation choices.
        /// </summary>
        /// <param name="sender">The control</param>
        /// <param name="e">Event args</param>
        private void root_Loaded(object sender, RoutedEventArgs e)
        {
            // Enable dragging
            this.theDragCanvas.DragHandle = theDialogBorder;
            // If any sizing or placement step throws, the exception is logged and LoadChoices is
            // skipped, leaving the combo box empty.
            try
            {

                // Set the defaults
                theDragCanvasContainer.Width = root.ActualWidth;
                // The drag canvas spans the whole control, so the dialog can be dragged anywhere
                // over the host area.
                theDragCanvasContainer.Height = root.ActualHeight;

                theDragCanvas.Width = root.ActualWidth;
                theDragCanvas.Height = root.ActualHeight;
                // Both coordinates must exceed -1, so 0 is a valid coordinate. Example: a 600-high
                // control with start point (200, 150) gives Top 450 and Left 200.
                if (m_StartPointX > -1 && m_StartPointY > -1)
                {
                    // The Top position is the control height minus the clicked vertical pixel.
                    this.theDragCanvas.SetValue(Canvas.TopProperty, root.ActualHeight - m_StartPointY);
                    this.theDragCanvas.SetValue(Canvas.LeftProperty, m_StartPointX);
                }
                else
                {
                    // Default placement example: in an 800x600 control, Top is 150 and Left is 80.
                    this.theDragCanvas.SetValue(Canvas.TopProperty, root.ActualHeight / 4);
                    this.theDragCanvas.SetValue(Canvas.LeftProperty, root.ActualWidth / 10);
                }

                LoadChoices();
            }
            catch (Exception ex)
            {
                Log.Debug("Exception", "Error Occured: \n\n" + ex.Message + "\n\n" + ex.StackTrace);
            }
        }

        public event RoutedEventHandler CompleteAccept
        {
            add { AddHandler(CompleteAcceptEvent, value); }
            remove { RemoveHandler(CompleteAcceptEvent, value); }
        }

        private void RaiseCompleteAcceptEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(CompleteAcceptEvent);
            RaiseEvent(newEventArgs);
        }

        public event RoutedEventHandler CompleteCancel
        {
            add { AddHandler(CompleteCancelEvent, value); }
            remove { RemoveHandler(CompleteCancelEvent, value); }
        }

        private void RaiseCompleteCancelEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(CompleteCancelEvent);
            RaiseEvent(newEventArgs);
        }


        private void btnAccept_Click(object sender, RoutedEventArgs e)
        {
            if (m_ChartMarkPoint != null)
            {
                if (m_ContextChart != null)
                {
                    try
                    {
                        // The label comes from the combo box's Text, not from the selected item's
                        // Tag.
                        AnnotationVisual theNewAnnotation = new AnnotationVisual();
                        theNewAnnotation.Annotation = cmbLabel.Text;
                        theNewAnnotation.Location = m_ChartMarkPoint;

                        // The visual is added before the model is touched, so it stays on the
                        // canvas even if the model add or save throws into the empty catch below.
                        this.m_ContextChart.AddAnnotation(theNewAnnotation);

                        // Attempt to save it into memory
                        if (m_ContextChartObject != null)
                        {
                            // The model entry carries the chart's own version plus both forms of
                            // the rich text box content.
                            m_ContextChartObject.Annotations.Add(new Annotation((int)m_ChartMarkPoint.X, m_ChartMarkPoint.Y, theNewAnnotation.Annotation, m_ContextChartObject.Version, txtText.RtfText, txtText.Rtf));

                            // If the chart information is compatible then allow saving
                            if (!m_ContextChartObject.RequiresNewerSoftware)
                            {
                                // save everything to disk since we have editted the chart..
                                m_ContextChartObject.Save(Prinonia.Core.IO.SerializerKind.CPSpro2010);
                            }
                            else
                            {
                                // The annotation stays in the in-memory model but is not written
                                // to disk; the user sees the newer-software error instead.
                                NavigationManager.ShowChartRequiresNewerVersionError(m_ContextChartObject, CPSProUI.i18n.I18n.tr("cpsproi18n_error_saving_chart_requires_newer_software"));
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }

                }
            }

            // Raised on every accept, including when no annotation was added.
            RaiseCompleteAcceptEvent();
            NavigationManager.Navigate();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            RaiseCompleteCancelEvent();
            NavigationManager.Navigate();
        }

        /// <summary>
        /// Walks the config tree from its root's children to the first node named "annotations",
        /// then through each group under it. Every "label" child of a group becomes a combo item
        /// whose Tag is the group node, not the label.
        /// </summary>
        private void LoadChoices()
        {
            ActiveConfigProvider profileProvider = ActiveConfigProvider.Instance;

            var annotationsNode = profileProvider.GetValue("annotations");
            var childConfigNodes = profileProvider.GetChildren();
            // With no children, the loop is skipped and the combo box stays empty.
            if (childConfigNodes != null && childConfigNodes.Count() > 0)
            {
                foreach (var configNode in childConfigNodes)
                {
                    if (configNode.Name == "annotations")
                    {
                        if (configNode.Children != null && configNode.Children.Count() > 0)
                        {
                            foreach (var labelsNode in configNode.Children)
                            {
                                if (labelsNode.Children != null && labelsNode.Children.Count() > 0)
                                {

                                    foreach (var labelNode in labelsNode.Children)
                                    {
                                        if (labelNode.Name == "label")
                                        {
                                            ComboBoxItem theItem = new ComboBoxItem();
                                            theItem.Content = labelNode.Value.ToString();
                                            theItem.Tag = labelsNode;
                                            this.cmbLabel.Items.Add(theItem);
                                        }
                                    }
                                }
                            }
                        }

                        // Only the first "annotations" node is read; any later ones are ignored.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Ensures this control is destroyed
        /// </summary>
        public void Destroy()
        {
        }
    }
}
