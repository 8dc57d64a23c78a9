/*
 * Shows a floating window with one button per annotation label. Clicking a button adds that
 * annotation to a chart control and to its chart model, then saves the model. Only one picker is
 * kept at a time. GetPicker reuses the static instance, moving it and swapping its chart context,
 * or creates a new one, and always sets the owner to the chart's window. root_Closed clears the
 * static so the next call builds a fresh window. SetXY keeps the window on the screen containing
 * the X coordinate; accept and cancel raise their routed event before closing.
 */
using Prinonia.Core.Config;
using CPSCore.CPS;
using CPSProUI.ChartController.Wpf;
using CPSProUI.i18n;
using CPSProUI.Providers;
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Annotation = CPSCore.CPS.Annotation;
using Prinonia.Core;

namespace CPSProUI
{
    /// <summary>
    /// Interaction logic for AnnotationPicker.xaml
    /// </summary>
    public partial class AnnotationPicker : Window
    {
        /// <summary>
        /// Chart control that receives the annotation; when it is null, a button click only raises
        /// CompleteAccept and closes.
        /// </summary>
        private ChartControl m_ContextChart;
        /// <summary>
        /// Shared single picker, set by GetPicker and cleared when the window closes.
        /// </summary>
        private static AnnotationPicker _pickerInstance = null;

        private Chart m_ContextChartObject;
        private Point m_ChartMarkPoint;

        private AnnotationPicker()
        {
            InitializeComponent();

            // Copies the main window's font so the picker text matches the rest of the
            // application; this needs Application.Current.MainWindow to exist.
            FontFamily = Application.Current.MainWindow.FontFamily;
            FontSize = Application.Current.MainWindow.FontSize;
        }

        private AnnotationPicker(double x, double y)
        {
            InitializeComponent();
            // The window has no height yet here, so SetXY just stores x and y as Left and Top;
            // clamping happens later in root_SizeChanged.
            SetXY(x, y);

            FontFamily = Application.Current.MainWindow.FontFamily;
            FontSize = Application.Current.MainWindow.FontSize;
        }

        /// <summary>
        /// Chains through the (x, y) constructor, so positioning and font setup run before the
        /// context fields are stored.
        /// </summary>
        private AnnotationPicker(double windowX, double windowY, ChartControl theChart, Point theChartPoint) : this(windowX, windowY)
        {
            m_ContextChart = theChart;
            m_ChartMarkPoint = theChartPoint;
        }

        private AnnotationPicker(double windowX, double windowY, ChartControl theChart, Point theChartPoint, Chart theChartObject) : this(windowX, windowY, theChart, theChartPoint)
        {
            m_ContextChartObject = theChartObject;
        }

        /// <summary>
        /// When reused, the existing window keeps the buttons it already built, and only its
        /// position and chart context change. Owner is reassigned on every call so the picker
        /// belongs to the current chart's window.
        /// </summary>
        public static AnnotationPicker GetPicker(double windowX, double windowY, ChartControl theChart, Point theChartPoint, Chart theChartObject)
        {
            if (_pickerInstance != null)
            {
                _pickerInstance.SetXY(windowX, windowY);
                _pickerInstance.m_ContextChart = theChart;
                _pickerInstance.m_ContextChartObject = theChartObject;
                _pickerInstance.m_ChartMarkPoint = theChartPoint;
            }
            else
            {
                _pickerInstance = new AnnotationPicker(windowX, windowY, theChart, theChartPoint, theChartObject);
            }
            _pickerInstance.Owner = Window.GetWindow(theChart);
            return _pickerInstance;
        }

        /// <summary>
        /// On reuse, this overload replaces the chart and point but leaves m_ContextChartObject as
        /// it was.
        /// </summary>
        public static AnnotationPicker GetPicker(double windowX, double windowY, ChartControl theChart, Point theChartPoint)
        {
            if (_pickerInstance != null)
            {
                _pickerInstance.SetXY(windowX, windowY);
                _pickerInstance.m_ContextChart = theChart;
                _pickerInstance.m_ChartMarkPoint = theChartPoint;
            }
            else
            {
                _pickerInstance = new AnnotationPicker(windowX, windowY, theChart, theChartPoint);
            }
            _pickerInstance.Owner = Window.GetWindow(theChart);
            return _pickerInstance;
        }

        /// <summary>
        /// Exceptions from LoadChoices are logged, and any buttons created before the failure
        /// remain.
        /// </summary>
        private void root_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                LoadChoices();
            }
            catch (Exception ex)
            {
                Log.Debug("Exception", "Error Occured: \n\n" + ex.Message + "\n\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// These events are registered with AnnotationPicker as the owner type.
        /// </summary>
        public static readonly RoutedEvent CompleteAcceptEvent = EventManager.RegisterRoutedEvent("CompleteAccept", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AnnotationPicker));
        public static readonly RoutedEvent CompleteCancelEvent = EventManager.RegisterRoutedEvent("CompleteCancel", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AnnotationPicker));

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

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            RaiseCompleteCancelEvent();
            Close();
        }

        /// <summary>
        /// Adds the button to theMainContent itself, so callers need not use the return value. The
        /// tag is the config group node whose "note" string becomes the annotation text.
        /// </summary>
        private Control CreateAnnotationChoiceButton(string annotation, object tag)
        {
            Button theButton = new Button();
            theButton.Margin = new Thickness(1);
            theButton.Content = annotation;
            theButton.Tag = tag;
            theMainContent.Children.Add(theButton);
            theButton.Click += AnnotationButton_Click;
            return theButton;
        }

        private void LoadChoices()
        {
            ActiveConfigProvider profileProvider = ActiveConfigProvider.Instance;
            IConfigNode annotationsNode = profileProvider.GetNode("annotations");

            // Pass and Fail come first and have a null tag, so they carry no note text.
            if (UIContext.CurrentContext.IsFunctionaliltyCheck)
            {
                CreateAnnotationChoiceButton("Pass", null);
                CreateAnnotationChoiceButton("Fail", null);
            }


            // Two-level walk: each child of "annotations" is a group, and each "label" child of a
            // group yields one button tagged with that group.
            if (annotationsNode.Children != null && annotationsNode.Children.Count() > 0)
            {
                foreach (var configNode in annotationsNode.Children)
                {
                    if (configNode.Children != null && configNode.Children.Count() > 0)
                    {
                        foreach (var labelsNode in configNode.Children)
                        {
                            if (labelsNode.Name == "label")
                            {
                                CreateAnnotationChoiceButton(labelsNode.Value.ToString(), configNode);
                            }
                        }
                    }
                }
            }
        }

        #region SetUpMonitorRelativeToWindow

        /// <summary>
        /// Finds the first screen whose working area horizontally contains x, converting device
        /// pixels to WPF units with 96/DPI. For example, at 144 DPI the ratio is about 0.667, so a
        /// right edge at pixel 1920 becomes 1280.
        /// </summary>
        void SetXY(double x, double y)
        {
            double deviceRatio = 96.0 / Win32.DPI;
            double screenRightLimit = 0;
            double screenHeight = 0;
            double screenTopLimit = 0;
            double screenLeftLimit = 0;
            System.Windows.Forms.Screen s = null;
            foreach (System.Windows.Forms.Screen screen in System.Windows.Forms.Screen.AllScreens)
            {
                if ((x >= (screen.WorkingArea.Left * deviceRatio)) && (x <= (screen.WorkingArea.Right * deviceRatio)))
                {

                    s = screen;
                    screenRightLimit = screen.WorkingArea.Right * deviceRatio;
                    screenTopLimit = screen.WorkingArea.Top * deviceRatio;
                    screenHeight = screen.WorkingArea.Height * deviceRatio;
                    break;
                }
            }

            Left = x;
            // When no screen matches, or before the first layout while ActualHeight is 0, x and y
            // are used unchanged.
            if (s != null && ActualHeight != 0)
            {
                if (Left + ActualWidth > screenRightLimit)
                {
                    // Example: with a right limit of 1280, width 300 and Left 1100, the window
                    // overflows, so Left becomes 975, leaving a 5-unit margin.
                    Left = screenRightLimit - ActualWidth - 5;
                }
                // Vertically the window is centred in the working area and y is ignored. Example:
                // top 0, height 1040 and window height 200 give Top 420.
                Top = screenTopLimit + (screenHeight - ActualHeight) / 2;
            }
            else
                Top = y;
        }
        #endregion

        private void AnnotationButton_Click(object sender, RoutedEventArgs e)
        {
            if (m_ChartMarkPoint != null)
            {
                if (m_ContextChart != null)
                {
                    try
                    {
                        var theButton = (Button)sender;
                        // Pass and Fail buttons have a null Tag, so theMessageId stays null and
                        // the annotation holds only its label.
                        var theAnnotationDefinition = theButton.Tag as IConfigNode;
                        string theMessageId = null;
                        if (theAnnotationDefinition != null)
                        {
                            theMessageId = theAnnotationDefinition.GetString("note");
                        }

                        // Attempt to save it into memory
                        Annotation theAnnotation = new Annotation((int)m_ChartMarkPoint.X, m_ChartMarkPoint.Y, theButton.Content.ToString(), Chart.LatestChartVersion);
                        if (theMessageId != null)
                        {
                            theAnnotation.Text = theMessageId;
                        }

                        // The annotation goes on the chart control first, so it remains there even
                        // if the model step below throws into the empty catch.
                        m_ContextChart.AddAnnotation(theAnnotation, false);

                        // The model is read through the chart control, not through
                        // m_ContextChartObject; if the cast yields null, the Model access throws
                        // and the catch absorbs it.
                        ChartController.IViewElement<ChartControl, Chart> theChartView = m_ContextChart as ChartController.IViewElement<ChartControl, Chart>;
                        if (theChartView.Model != null)
                        {
                            theChartView.Model.Annotations.Add(theAnnotation);

                            // If the chart information is compatible then allow saving
                            if (!theChartView.Model.RequiresNewerSoftware)
                            {
                                // save everything to disk since we have editted the chart..
                                theChartView.Model.Save(Prinonia.Core.IO.SerializerKind.CPSpro2010);
                            }
                            else
                            {
                                // The annotation stays in the in-memory model but is not saved;
                                // the user sees the newer-software error instead.
                                NavigationManager.ShowChartRequiresNewerVersionError(theChartView.Model, I18n.tr("cpsproi18n_error_saving_chart_requires_newer_software"));
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }

                }
            }

            // Raised whether or not an annotation was added.
            RaiseCompleteAcceptEvent();
            Close();
        }

        private void root_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Begin dragging the window
            if (e.ClickCount == 1) { Window wnd = Window.GetWindow(this); wnd.DragMove(); }
        }

        /// <summary>
        /// Clearing the singleton makes the next GetPicker create a new window, because a closed
        /// WPF window cannot be shown again.
        /// </summary>
        private void root_Closed(object sender, EventArgs e)
        {
            if (_pickerInstance != null)
                _pickerInstance = null;
        }

        private void root_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Once the size is known, this re-runs placement with the current Left and Top. This
            // is where the right-edge clamp and vertical centring actually take effect.
            SetXY(Left, Top);
        }
    }
}
