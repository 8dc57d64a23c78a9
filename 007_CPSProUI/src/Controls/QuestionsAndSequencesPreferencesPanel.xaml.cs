/*
 * Backs the questions-and-sequences preferences panel. It exposes lists of choices as dependency
 * properties, fills the text-to-speech voice list from the installed voices, and handles two
 * buttons. The constructor points Node at the "questions-sequences" config node before the XAML is
 * loaded. The template browse button turns a chosen file path into a %Documents% or %Desktop% form
 * and puts it in the text box. The font button reads and writes the default-editor-font child of
 * Node through a Windows Forms font dialog, then updates its own caption.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Media;
using Prinonia.Core;
using Microsoft.Win32;
using Environment = System.Environment;
using Prinonia.TTS;

using Color = System.Drawing.Color;
using Prinonia.Core.Config;

// IMPORTANT: IF ADDING OR CHANGING PREFERENCES IN THIS FILE, _MAKE_SURE_ TO UPDATE PreferencesReportPanel, which mirrors
//      the preferences here!

namespace CPSProUI.Controls
{
    /// <summary>
    /// Interaction logic for QuestionsAndSequencesPreferencesPanel.xaml
    /// </summary>
    public partial class QuestionsAndSequencesPreferencesPanel : PreferencesPanelBase
    {
        /// <summary>
        /// The default value is one list of true then false, created once at registration. The
        /// other boolean choice properties in this panel follow the same pattern.
        /// </summary>
        public static DependencyProperty HoldSpaceChoicesProperty = DependencyProperty.Register(
            "HoldSpaceChoices",
            typeof(List<Boolean>),
            typeof(QuestionsAndSequencesPreferencesPanel),
            new FrameworkPropertyMetadata(new List<Boolean>() { true, false }));

        public List<Boolean> HoldSpaceChoices
        {
            get { return (List<Boolean>)GetValue(HoldSpaceChoicesProperty); }
            set { SetValue(HoldSpaceChoicesProperty, value); }
        }

        /// <summary>
        /// Registered under the name AutoShowQuestionLibraryChoices, which matches the CLR wrapper.
        /// Bindings must use that name, not the static field's name.
        /// </summary>
        public static DependencyProperty AutoShowQuestionLibraryProperty = DependencyProperty.Register(
            "AutoShowQuestionLibraryChoices",
            typeof(List<Boolean>),
            typeof(QuestionsAndSequencesPreferencesPanel),
            new FrameworkPropertyMetadata(new List<Boolean> { true, false }));

        public List<Boolean> AutoShowQuestionLibraryChoices
        {
            get { return (List<Boolean>)GetValue(AutoShowQuestionLibraryProperty); }
            set { SetValue(AutoShowQuestionLibraryProperty, value); }
        }

        public static DependencyProperty AutoShowEditorToolbarPopupProperty = DependencyProperty.Register(
            "AutoShowEditorToolbarPopupChoices",
            typeof(List<Boolean>),
            typeof(QuestionsAndSequencesPreferencesPanel),
            new FrameworkPropertyMetadata(new List<Boolean> { true, false }));

        public List<Boolean> AutoShowEditorToolbarPopupChoices
        {
            get { return (List<Boolean>)GetValue(AutoShowEditorToolbarPopupProperty); }
            set { SetValue(AutoShowEditorToolbarPopupProperty, value); }
        }

        public static DependencyProperty UseTTSProperty = DependencyProperty.Register(
            "UseTTSChoices",
            typeof(List<Boolean>),
            typeof(QuestionsAndSequencesPreferencesPanel),
            new FrameworkPropertyMetadata(new List<Boolean> { true, false }));

        public List<Boolean> UseTTSChoices
        {
            get { return (List<Boolean>)GetValue(UseTTSProperty); }
            set { SetValue(UseTTSProperty, value); }
        }

        /// <summary>
        /// The constructor overwrites this default with the voices the speech renderer reports as
        /// installed.
        /// </summary>
        public static DependencyProperty TTSVoiceChoicesProperty = DependencyProperty.Register(
           "TTSVoiceChoices",
           typeof(List<String>),
           typeof(QuestionsAndSequencesPreferencesPanel),
           new FrameworkPropertyMetadata(new List<String>() { "system default", "voice 1", "voice 2" }));

        public List<String> TTSVoiceChoices
        {
            get { return (List<String>)GetValue(TTSVoiceChoicesProperty); }
            set { SetValue(TTSVoiceChoicesProperty, value); }
        }

        /// <summary>
        /// Created in the constructor and used there only, to read the installed voices.
        /// </summary>
        TTSRenderer tts;

        // placeholder constructor for the desginer
        [Obsolete("This constructor is only available for WPF designer support. Do not use at runtime (it will throw an exception)")]
        public QuestionsAndSequencesPreferencesPanel() : this(null)
        {
        }

        /// <summary>
        /// The speech renderer and voice list are set up before InitializeComponent, so the voices
        /// combo box already has them when it first binds to TTSVoiceChoices. Node is set to the
        /// "questions-sequences" config node, whose default-editor-font child the font button edits.
        /// </summary>
        public QuestionsAndSequencesPreferencesPanel(UserProfileManager profileManager) : base(profileManager)
        {
            tts = new TTSRenderer();
            TTSVoiceChoices = tts.GetInstalledVoices();
            Node = profileManager.CurrentProfile.Config.GetNode("questions-sequences");

            InitializeComponent();
        }

        private void BrowseDefaultACQTTemplate_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
            ofd.Filter = "ACQT Template Files (*.ques)|*.ques|All Files (*.*)|*.*";

            if (ofd.ShowDialog() == true)
            {
                string path = ofd.FileName;

                // convert full-path to use directive friendly paths (%Documents%, etc)
                string docs = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                string desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

                if (path.StartsWith(docs))
                {
                    path = path.Replace(docs, "%Documents%");
                }
                else if (path.StartsWith(desktop))
                {
                    path = path.Replace(desktop, "%Desktop%");
                }

                txtDefaultACQTTemplate.Text = path;
            }
        }

        private void BtnEditorFont_Click(object sender, RoutedEventArgs e)
        {
            IConfigNode fontNode = Node.GetNode("default-editor-font");
            // Falls back to "Segoe UI, 12pt" when the node has no value. The string is parsed by
            // the Font type converter, so it must be in that converter's name-and-size form.
            string fontName = (fontNode.Value?.ToString() ?? "Segoe UI, 12pt");

            using (var fd = new FontDialog())
            {
                fd.Font = (Font)TypeDescriptor.GetConverter(typeof(Font)).ConvertFromString(fontName);
                fd.FontMustExist = true;
                fd.ShowColor = false;
                fd.ShowHelp = false;
                fd.ShowEffects = false;

                if (fd.ShowDialog(new Win32Window(this)) == System.Windows.Forms.DialogResult.OK)
                {
                    // The chosen font is saved in the converter's string form, so the next click
                    // can parse it back into a Font.
                    fontNode.Value = TypeDescriptor.GetConverter(typeof(Font)).ConvertToString(fd.Font);
                    // The binding on the button's content is refreshed first. SetCurrentValue then
                    // sets the caption to name and point size without removing that binding; for
                    // example, Arial at 10pt becomes "Arial, 10pt".
                    BindingOperations.GetBindingExpression((System.Windows.Controls.Button)sender, System.Windows.Controls.Button.ContentProperty).UpdateTarget();
                    ((System.Windows.Controls.Button)sender).SetCurrentValue(System.Windows.Controls.Button.ContentProperty, $"{fd.Font.Name}, {fd.Font.SizeInPoints}pt");
                }
            }
        }
    }
}
