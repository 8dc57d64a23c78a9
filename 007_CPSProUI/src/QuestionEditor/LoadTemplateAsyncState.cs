/*
 * Holds a template file name and a flag, both fixed at construction, together with a settable
 * window reference, so they can travel as one state object.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using NLog;

namespace CPSProUI.QuestionEditor
{
    class LoadTemplateAsyncState
    {
        public LoadTemplateAsyncState(string templateFileName, bool templateBehavior)
        {
            TemplateFileName = templateFileName;
            TemplateBehavior = templateBehavior;
        }

        public bool TemplateBehavior { get; private set; }
        public string TemplateFileName { get; private set; }

        public Window SpinnerWindow { get; set; }
    }
}
