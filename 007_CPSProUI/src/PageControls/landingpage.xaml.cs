using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using CPSProUI.i18n;

namespace CPSProUI.PageControls
{
    /// <summary>
    /// Interaction logic for LandingPage.xaml
    /// </summary>
    public partial class LandingPage : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// The default header is built once, when the type is first used, in dark gray; it stays
        /// until the Loaded handler replaces it with a theme-colored one.
        /// </summary>
        public static readonly DependencyProperty WelcomeHeaderProperty = DependencyProperty.Register(
           "WelcomeHeader", typeof(DrawingGroup), typeof(LandingPage), new PropertyMetadata(GenerateWelcomeHeader(Brushes.DarkGray)));

        public LandingPage()
        {
            InitializeComponent();
        }

        public DrawingGroup WelcomeHeader
        {
            get
            {
                return (DrawingGroup) GetValue(WelcomeHeaderProperty);
            }

           set
           {
              SetValue(WelcomeHeaderProperty, value);
           }
        }

        /// <summary>
        /// Handle the loading event of the User Control.
        /// Required GUI elements are only available after the page has been loaded
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Theme resources can only be looked up once the control is in the tree. If
            // "IconColor1" is missing or is not a Brush, the header falls back to dark gray.
            Brush bgAppBrush = null;

            if (TryFindResource("IconColor1") is Brush)
            {
                bgAppBrush = TryFindResource("IconColor1") as Brush;
            }

            if (bgAppBrush != null)
            {
                WelcomeHeader = GenerateWelcomeHeader(bgAppBrush);
            }
            else
            {
                WelcomeHeader = GenerateWelcomeHeader(Brushes.DarkGray);
            }
        }

        /// <summary>
        /// Draws our stroke for us.
        /// </summary>
        private static DrawingGroup GenerateWelcomeHeader(Brush textBrush)
        {
            // The header is drawn as geometry rather than text so that it can have a fill and an
            // outline. The text is Verdana at 72 device-independent units, bold, and always laid
            // out left to right, whatever the culture.
            FormattedText formattedText = new
               FormattedText(
               CPSProUI.i18n.I18n.tr("cpsproi18n_landing_page_header"),
               System.Globalization.CultureInfo.CurrentUICulture,
               FlowDirection.LeftToRight,
               new Typeface("Verdana"),
               72,
               textBrush); // let's use our theme color

            // Set a bold font weight.
            formattedText.SetFontWeight(FontWeights.Bold);

            // Build the geometry object that represents the text.
            Geometry geometry = formattedText.BuildGeometry(
               new Point(0, 0));

            // Freeze the geometry to improve perfomance.
            geometry.Freeze();

            // Create a geometry group to store the 
            // geometry for drawing the string.
            GeometryGroup geoGroup = new GeometryGroup();
            // The group holds a single geometry: the whole translated header string.
            geoGroup.Children.Add(geometry);

            // give our stroke a black border
            Pen pen = new Pen(Brushes.Black, 1);

            // Create a drawing group and add a geometry drawing to it.
            // A drawing group is required for the VisualBrush.
            DrawingGroup textDrawingGroup = new DrawingGroup();
            // The same brush fills the glyphs, and a one-unit black pen outlines them. The result
            // is not frozen, so it stays mutable.
            textDrawingGroup.Children.Add(new GeometryDrawing(textBrush, pen, geoGroup));
            return textDrawingGroup;
        }

        private void btnQuestionEditor_MouseEnter(object sender, MouseEventArgs e)
        {
            // Each hover hint sets the shared message block, and the matching MouseLeave handler
            // clears it. Moving straight from one button to another therefore depends on Leave
            // firing before Enter.
            this.theMessageTextBlock.Text = I18n.tr("cpsproi18n_landingpage__the_question_editor_");
        }

        private void btnQuestionEditor_MouseLeave(object sender, MouseEventArgs e)
        {
            this.theMessageTextBlock.Text = "";
        }

        private void btnNewSubject_MouseEnter(object sender, MouseEventArgs e)
        {
            this.theMessageTextBlock.Text =I18n.tr("cpsproi18n_landingpage__create_a_new_subject");
        }

        private void btnNewSubject_MouseLeave(object sender, MouseEventArgs e)
        {
            this.theMessageTextBlock.Text = "";
        }

        private void btnSubjectList_MouseEnter(object sender, MouseEventArgs e)
        {
            this.theMessageTextBlock.Text =I18n.tr("cpsproi18n_landingpage__view_a_listing_of_su");
        }

        private void btnSubjectList_MouseLeave(object sender, MouseEventArgs e)
        {
            this.theMessageTextBlock.Text = "";
        }

        private void lnkPrinoniaImage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any failure to open the link is swallowed, so a click with no usable browser
                // does nothing.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://www.instruments-vendor.example/polygraphinstruments.html") { UseShellExecute = true });
            }
            catch
            {
                //Do nothing if it cant find the link
            }
        }

        private void Rectangle_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
        }
    }
}
