/*
 * Hosts a question editor inside a bordered user control and fills it from a template, either when
 * the control loads or on demand. Callers set TemplateFileName and LoadFromTemplate before the
 * control is shown. The Loaded handler then applies the desktop corner radius and, if the flag is
 * set, loads the template. TriggerLoadFromTemplate loads at once and also sets the flag, so a
 * later Loaded event loads again.
 */
using System.Windows;
using System.Windows.Controls;
using CPSProUI.QuestionEditor;
using System.IO;

namespace CPSProUI.PageControls
{
    /// <summary>
    /// Interaction logic for QuestionEditorPage.xaml
    /// </summary>
    public partial class QuestionEditorPage : UserControl
    {
        public QuestionEditorPage()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (theContentBorder != null)
            {
                theContentBorder.CornerRadius = new CornerRadius(Global.PreferedDesktopMatCorner);
            }

            if (LoadFromTemplate)
            {
                // A blank name or a path not found on disk falls back to the parameterless
                // LoadFromTemplate instead of failing.
                if ((!string.IsNullOrWhiteSpace(TemplateFileName)) && File.Exists(TemplateFileName))
                {
                    theQuestionEditor.LoadFromTemplate(TemplateFileName);
                }
                else
                {
                    theQuestionEditor.LoadFromTemplate();
                }
            }
        }

        private void theQuestionEditorControl_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        public void Destroy()
        {
            
        }

        public string TemplateFileName { get; set; }
        public bool LoadFromTemplate { get; set; }

        public void TriggerLoadFromTemplate()
        {
            LoadFromTemplate = true;

            if ((!string.IsNullOrWhiteSpace(TemplateFileName)) && File.Exists(TemplateFileName))
            {
                theQuestionEditor.LoadFromTemplate(TemplateFileName);
            }
            else
            {
                theQuestionEditor.LoadFromTemplate();
            }
        }
    }
}
