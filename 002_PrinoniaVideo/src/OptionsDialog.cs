namespace Prinonia.Video
{
    using System;
    using System.Windows.Forms;
    using System.Diagnostics;
    using System.ComponentModel;
    using System.Linq;
    using PrinoniaVideo.i18n;

    public class OptionsDialog : CustomTitleBarForm
    {
        private const bool TRUE = true;
        private ConfigurationWrapper config;

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool UserConfirmed { get; set; }

        public OptionsDialog(ConfigurationWrapper cfg)
        {
            config = cfg;

            InitializeComponent();

            // Set version number from assembly
            var versionInfo = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
            if (!string.IsNullOrEmpty(versionInfo.FileVersion))
            {
                labelVersion.Text = I18n.tr("version_with_number", versionInfo.FileVersion);
            }
            else
            {
                labelVersion.Text = I18n.tr("version_unknown");
            }

            UpdateTranslations();
            SetupCustomTitleBar();
            LoadOptions();
        }

        public void UpdateTranslations()
        {
            this.Text = I18n.tr("options_title");
            UpdateTitleLabelText();

            labelQuality.Text = I18n.tr("options_quality");

            int oldQuality = comboBoxQuality.SelectedIndex;
            comboBoxQuality.Items.Clear();
            comboBoxQuality.Items.Add(I18n.tr("options_quality_low"));
            comboBoxQuality.Items.Add(I18n.tr("options_quality_medium"));
            comboBoxQuality.Items.Add(I18n.tr("options_quality_high"));

            labelDateStamp.Text = I18n.tr("options_date_stamp");
            labelTimeStamp.Text = I18n.tr("options_time_stamp");
            labelQuestionTag.Text = I18n.tr("options_question_tag");
            labelQuestionText.Text = I18n.tr("options_question_text");
            labelColourSyncQs.Text = I18n.tr("options_sync_question_colors");
            labelSessionID.Text = I18n.tr("options_session_id");
            labelExaminee.Text = I18n.tr("options_examinee");
            labelExaminer.Text = I18n.tr("options_examiner");
            labelChartInfo.Text = I18n.tr("options_chart_info");
            labelCameraLayout.Text = I18n.tr("options_camera_layout");

            int oldLayout = comboBoxLayout.SelectedIndex;
            comboBoxLayout.Items.Clear();
            comboBoxLayout.Items.Add(I18n.tr("options_layout_auto"));
            comboBoxLayout.Items.Add(I18n.tr("options_layout_horizontal"));
            comboBoxLayout.Items.Add(I18n.tr("options_layout_vertical"));

            labelCam1Name.Text = I18n.tr("options_camera_1_name");
            labelCam2Name.Text = I18n.tr("options_camera_2_name");
            labelCam3Name.Text = I18n.tr("options_camera_3_name");

            // Update default text box values when in English (detect by checking if current value matches typical English defaults)
            // Only update if the textbox contains the default English name pattern
            if (string.IsNullOrWhiteSpace(textBoxCam1Name.Text) || textBoxCam1Name.Text == "Cam 1")
            {
                textBoxCam1Name.Text = I18n.tr("options_cam_1");
            }
            if (string.IsNullOrWhiteSpace(textBoxCam2Name.Text) || textBoxCam2Name.Text == "Cam 2")
            {
                textBoxCam2Name.Text = I18n.tr("options_cam_2");
            }
            if (string.IsNullOrWhiteSpace(textBoxCam3Name.Text) || textBoxCam3Name.Text == "Cam 3")
            {
                textBoxCam3Name.Text = I18n.tr("options_cam_3");
            }

            labelTopMost.Text = I18n.tr("options_make_topmost");
            labelAllowBookmarks.Text = I18n.tr("options_enable_examiner_bookmarks");
            labelAllowAutomaticQuestionBookmarks.Text = I18n.tr("options_enable_automatic_question_bookmarks");
            labelBookmarkHotkey.Text = I18n.tr("options_bookmark_hotkey") ?? "Bookmark Hotkey";

            int oldHotkey = comboBoxBookmarkHotkey.SelectedIndex;
            comboBoxBookmarkHotkey.Items.Clear();
            comboBoxBookmarkHotkey.Items.Add(I18n.tr("options_hotkey_b") ?? "B (Keyboard)");
            comboBoxBookmarkHotkey.Items.Add(I18n.tr("options_hotkey_pagedown") ?? "Page Down (Presenter Next)");
            comboBoxBookmarkHotkey.Items.Add(I18n.tr("options_hotkey_pageup") ?? "Page Up (Presenter Previous)");
            comboBoxBookmarkHotkey.Items.Add(I18n.tr("options_hotkey_f5") ?? "F5 (Presenter Start)");
            comboBoxBookmarkHotkey.Items.Add(I18n.tr("options_hotkey_period") ?? "Period (Presenter Black Screen)");

            if (oldHotkey >= 0 && oldHotkey < comboBoxBookmarkHotkey.Items.Count)
            {
                comboBoxBookmarkHotkey.SelectedIndex = oldHotkey;
            }
            else if (config != null)
            {
                comboBoxBookmarkHotkey.SelectedIndex = GetHotkeyIndex(config.BookmarkHotkey);
            }

            buttonConfirm.Text = I18n.tr("options_confirm");
            buttonCancel.Text = I18n.tr("options_cancel");

            // Update version label
            var versionInfo = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
            if (!string.IsNullOrEmpty(versionInfo.FileVersion))
            {
                labelVersion.Text = I18n.tr("version_with_number", versionInfo.FileVersion);
            }
            else
            {
                labelVersion.Text = I18n.tr("version_unknown");
            }

            // Re-populate from config to ensure correct selection after language change
            if (config != null)
            {
                // Use config values if valid
                if (config.VideoQuality >= 0 && config.VideoQuality < comboBoxQuality.Items.Count)
                {
                    comboBoxQuality.SelectedIndex = config.VideoQuality;
                }
                else if (oldQuality >= 0 && oldQuality < comboBoxQuality.Items.Count)
                {
                    comboBoxQuality.SelectedIndex = oldQuality;
                }

                if (config.CameraLayout >= 0 && config.CameraLayout < comboBoxLayout.Items.Count)
                {
                    comboBoxLayout.SelectedIndex = config.CameraLayout;
                }
                else if (oldLayout >= 0 && oldLayout < comboBoxLayout.Items.Count)
                {
                    comboBoxLayout.SelectedIndex = oldLayout;
                }
            }
        }

        public void EnableLimitedMode()
        {
            foreach (Control control in tableLayoutPanel1.Controls)
            {
                if (!(control is Button))
                {
                    control.Enabled = false;
                }
            }
            
            // Append Elite-only notice to title
            if (TitleLabelText != null)
            {
                TitleLabelText.Text = TitleLabelText.Text + " " + I18n.tr("elite_only_suffix");
            }
        }

        public bool LoadOptions()
        {
            if (config == null)
            {
                return false;
            }

            try
            {
                comboBoxQuality.SelectedIndex = config.VideoQuality;
                comboBoxLayout.SelectedIndex = config.CameraLayout;
                checkBoxDateStamp.Checked = config.ShowDate;
                checkBoxTimeStamp.Checked = config.ShowTime;
                checkBoxQuestionTag.Checked = config.ShowQTag;
                checkBoxQuestionText.Checked = config.ShowQText;
                checkBoxColourSyncQs.Checked = config.ShowColourSyncQs;
                checkBoxSessionID.Checked = config.ShowSessionID;
                checkBoxExaminee.Checked = config.ShowExaminee;
                checkBoxExaminer.Checked = config.ShowExaminer;
                checkBoxChartInfo.Checked = config.ShowChartInfo;
                checkBoxTopMost.Checked = config.MakeTopMost;
                checkBoxAllowBookmarks.Checked = config.AllowExaminerBookmarks;
                checkBoxAllowAutomaticQuestionBookmarks.Checked = config.AllowAutomaticQuestionBookmarks;
                comboBoxBookmarkHotkey.SelectedIndex = GetHotkeyIndex(config.BookmarkHotkey);

                textBoxCam1Name.Text = config.TextCam1Label;
                textBoxCam2Name.Text = config.TextCam2Label;
                textBoxCam3Name.Text = config.TextCam3Label;

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, I18n.tr("error"));
                return false;
            }
        }

        public bool LoadLimitedOptions()
        {
            if (config == null)
            {
                return false;
            }

            try
            {
                comboBoxQuality.SelectedIndex = config.VideoQuality;
                comboBoxLayout.SelectedIndex = config.CameraLayout;
                checkBoxDateStamp.Checked = config.ShowDate;
                checkBoxTimeStamp.Checked = config.ShowTime;

                checkBoxQuestionTag.Checked = false;
                checkBoxQuestionText.Checked = false;
                checkBoxColourSyncQs.Checked = false;
                checkBoxSessionID.Checked = false;
                checkBoxExaminee.Checked = false;
                checkBoxExaminer.Checked = false;
                checkBoxChartInfo.Checked = false;
                checkBoxTopMost.Checked = config.MakeTopMost;
                checkBoxAllowBookmarks.Checked = false;
                checkBoxAllowAutomaticQuestionBookmarks.Checked = false;
                comboBoxBookmarkHotkey.SelectedIndex = GetHotkeyIndex(config.BookmarkHotkey);

                textBoxCam1Name.Text = config.TextCam1Label;
                textBoxCam2Name.Text = config.TextCam2Label;
                textBoxCam3Name.Text = config.TextCam3Label;

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, I18n.tr("error"));
                return false;
            }
        }

        private void ButtonConfirm_Click(object sender, EventArgs e)
        {
            config.VideoQuality = comboBoxQuality.SelectedIndex;
            config.CameraLayout = comboBoxLayout.SelectedIndex;
            config.ShowDate = checkBoxDateStamp.Checked;
            config.ShowTime = checkBoxTimeStamp.Checked;
            config.ShowQTag = checkBoxQuestionTag.Checked;
            config.ShowQText = checkBoxQuestionText.Checked;
            config.ShowColourSyncQs = checkBoxColourSyncQs.Checked;
            config.ShowSessionID = checkBoxSessionID.Checked;
            config.ShowExaminee = checkBoxExaminee.Checked;
            config.ShowExaminer = checkBoxExaminer.Checked;
            config.ShowChartInfo = checkBoxChartInfo.Checked;
            config.MakeTopMost = checkBoxTopMost.Checked;
            config.AllowExaminerBookmarks = checkBoxAllowBookmarks.Checked;
            config.AllowAutomaticQuestionBookmarks = checkBoxAllowAutomaticQuestionBookmarks.Checked;
            config.BookmarkHotkey = GetHotkeyFromIndex(comboBoxBookmarkHotkey.SelectedIndex);

            config.TextCam1Label = textBoxCam1Name.Text;
            config.TextCam2Label = textBoxCam2Name.Text;
            config.TextCam3Label = textBoxCam3Name.Text;

            UserConfirmed = true;
            Close();
        }

        private void ButtonCancel_Click(object sender, EventArgs e)
        {
            UserConfirmed = false;
            Close();
        }

        private static int GetHotkeyIndex(string hotkey)
        {
            switch (hotkey)
            {
                case "B": return 0;
                case "PageDown": return 1;
                case "PageUp": return 2;
                case "F5": return 3;
                case "Period": return 4;
                default: return 0;
            }
        }

        private static string GetHotkeyFromIndex(int index)
        {
            switch (index)
            {
                case 0: return "B";
                case 1: return "PageDown";
                case 2: return "PageUp";
                case 3: return "F5";
                case 4: return "Period";
                default: return "B";
            }
        }

        // ============================================================
        // Windows Form Designer generated code - DO NOT EDIT
        // ============================================================

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.checkBoxChartInfo = new System.Windows.Forms.CheckBox();
            this.labelChartInfo = new System.Windows.Forms.Label();
            this.checkBoxExaminer = new System.Windows.Forms.CheckBox();
            this.checkBoxExaminee = new System.Windows.Forms.CheckBox();
            this.checkBoxSessionID = new System.Windows.Forms.CheckBox();
            this.labelExaminer = new System.Windows.Forms.Label();
            this.labelExaminee = new System.Windows.Forms.Label();
            this.labelSessionID = new System.Windows.Forms.Label();
            this.checkBoxColourSyncQs = new System.Windows.Forms.CheckBox();
            this.labelColourSyncQs = new System.Windows.Forms.Label();
            this.checkBoxQuestionText = new System.Windows.Forms.CheckBox();
            this.checkBoxQuestionTag = new System.Windows.Forms.CheckBox();
            this.checkBoxTimeStamp = new System.Windows.Forms.CheckBox();
            this.comboBoxQuality = new System.Windows.Forms.ComboBox();
            this.labelQuality = new System.Windows.Forms.Label();
            this.labelDateStamp = new System.Windows.Forms.Label();
            this.labelTimeStamp = new System.Windows.Forms.Label();
            this.labelQuestionTag = new System.Windows.Forms.Label();
            this.labelQuestionText = new System.Windows.Forms.Label();
            this.checkBoxDateStamp = new System.Windows.Forms.CheckBox();
            this.labelCam2Name = new System.Windows.Forms.Label();
            this.labelCam1Name = new System.Windows.Forms.Label();
            this.textBoxCam2Name = new System.Windows.Forms.TextBox();
            this.textBoxCam1Name = new System.Windows.Forms.TextBox();
            this.textBoxCam3Name = new System.Windows.Forms.TextBox();
            this.labelCam3Name = new System.Windows.Forms.Label();
            this.labelTopMost = new System.Windows.Forms.Label();
            this.checkBoxTopMost = new System.Windows.Forms.CheckBox();
            this.labelCameraLayout = new System.Windows.Forms.Label();
            this.comboBoxLayout = new System.Windows.Forms.ComboBox();
            this.labelAllowBookmarks = new System.Windows.Forms.Label();
            this.checkBoxAllowBookmarks = new System.Windows.Forms.CheckBox();
            this.labelBookmarkHotkey = new System.Windows.Forms.Label();
            this.comboBoxBookmarkHotkey = new System.Windows.Forms.ComboBox();
            this.labelAllowAutomaticQuestionBookmarks = new System.Windows.Forms.Label();
            this.checkBoxAllowAutomaticQuestionBookmarks = new System.Windows.Forms.CheckBox();
            this.buttonConfirm = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.labelVersion = new System.Windows.Forms.Label();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();

            // tableLayoutPanel1
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Controls.Add(this.checkBoxChartInfo, 1, 10);
            this.tableLayoutPanel1.Controls.Add(this.labelChartInfo, 0, 10);
            this.tableLayoutPanel1.Controls.Add(this.checkBoxExaminer, 1, 9);
            this.tableLayoutPanel1.Controls.Add(this.checkBoxExaminee, 1, 8);
            this.tableLayoutPanel1.Controls.Add(this.checkBoxSessionID, 1, 7);
            this.tableLayoutPanel1.Controls.Add(this.labelExaminer, 0, 9);
            this.tableLayoutPanel1.Controls.Add(this.labelExaminee, 0, 8);
            this.tableLayoutPanel1.Controls.Add(this.labelSessionID, 0, 7);
            this.tableLayoutPanel1.Controls.Add(this.checkBoxColourSyncQs, 1, 6);
            this.tableLayoutPanel1.Controls.Add(this.labelColourSyncQs, 0, 6);
            this.tableLayoutPanel1.Controls.Add(this.checkBoxQuestionText, 1, 4);
            this.tableLayoutPanel1.Controls.Add(this.checkBoxQuestionTag, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.checkBoxTimeStamp, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.comboBoxQuality, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.labelQuality, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.labelDateStamp, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.labelTimeStamp, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.labelQuestionTag, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.labelQuestionText, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.checkBoxDateStamp, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.labelCam2Name, 0, 13);
            this.tableLayoutPanel1.Controls.Add(this.labelCam1Name, 0, 12);
            this.tableLayoutPanel1.Controls.Add(this.textBoxCam2Name, 1, 13);
            this.tableLayoutPanel1.Controls.Add(this.textBoxCam1Name, 1, 12);
            this.tableLayoutPanel1.Controls.Add(this.textBoxCam3Name, 1, 14);
            this.tableLayoutPanel1.Controls.Add(this.labelCam3Name, 0, 14);
            this.tableLayoutPanel1.Controls.Add(this.labelTopMost, 0, 15);
            this.tableLayoutPanel1.Controls.Add(this.checkBoxTopMost, 1, 15);
            this.tableLayoutPanel1.Controls.Add(this.labelCameraLayout, 0, 11);
            this.tableLayoutPanel1.Controls.Add(this.comboBoxLayout, 1, 11);
            this.tableLayoutPanel1.Controls.Add(this.labelAllowBookmarks, 0, 16);
            this.tableLayoutPanel1.Controls.Add(this.checkBoxAllowBookmarks, 1, 16);
            this.tableLayoutPanel1.Controls.Add(this.labelBookmarkHotkey, 0, 17);
            this.tableLayoutPanel1.Controls.Add(this.comboBoxBookmarkHotkey, 1, 17);
            this.tableLayoutPanel1.Controls.Add(this.labelAllowAutomaticQuestionBookmarks, 0, 18);
            this.tableLayoutPanel1.Controls.Add(this.checkBoxAllowAutomaticQuestionBookmarks, 1, 18);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 20;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 22F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 22F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 22F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 22F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 22F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 22F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 22F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 22F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 22F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 22F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 22F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 22F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 22F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 22F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 22F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 22F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 22F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 22F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 22F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 22F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(496, 479);
            this.tableLayoutPanel1.TabIndex = 0;

            // checkBoxChartInfo
            this.checkBoxChartInfo.AutoSize = true;
            this.checkBoxChartInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.checkBoxChartInfo.Location = new System.Drawing.Point(251, 223);
            this.checkBoxChartInfo.Name = "checkBoxChartInfo";
            this.checkBoxChartInfo.Size = new System.Drawing.Size(242, 16);
            this.checkBoxChartInfo.TabIndex = 10;
            this.checkBoxChartInfo.UseVisualStyleBackColor = true;

            // labelChartInfo
            this.labelChartInfo.AutoSize = true;
            this.labelChartInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelChartInfo.Location = new System.Drawing.Point(3, 220);
            this.labelChartInfo.Name = "labelChartInfo";
            this.labelChartInfo.Size = new System.Drawing.Size(242, 22);
            this.labelChartInfo.TabIndex = 25;
            this.labelChartInfo.Text = "Chart Info";

            // checkBoxExaminer
            this.checkBoxExaminer.AutoSize = true;
            this.checkBoxExaminer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.checkBoxExaminer.Location = new System.Drawing.Point(251, 201);
            this.checkBoxExaminer.Name = "checkBoxExaminer";
            this.checkBoxExaminer.Size = new System.Drawing.Size(242, 16);
            this.checkBoxExaminer.TabIndex = 9;
            this.checkBoxExaminer.UseVisualStyleBackColor = true;

            // checkBoxExaminee
            this.checkBoxExaminee.AutoSize = true;
            this.checkBoxExaminee.Dock = System.Windows.Forms.DockStyle.Fill;
            this.checkBoxExaminee.Location = new System.Drawing.Point(251, 179);
            this.checkBoxExaminee.Name = "checkBoxExaminee";
            this.checkBoxExaminee.Size = new System.Drawing.Size(242, 16);
            this.checkBoxExaminee.TabIndex = 8;
            this.checkBoxExaminee.UseVisualStyleBackColor = true;

            // checkBoxSessionID
            this.checkBoxSessionID.AutoSize = true;
            this.checkBoxSessionID.Dock = System.Windows.Forms.DockStyle.Fill;
            this.checkBoxSessionID.Location = new System.Drawing.Point(251, 157);
            this.checkBoxSessionID.Name = "checkBoxSessionID";
            this.checkBoxSessionID.Size = new System.Drawing.Size(242, 16);
            this.checkBoxSessionID.TabIndex = 7;
            this.checkBoxSessionID.UseVisualStyleBackColor = true;

            // labelExaminer
            this.labelExaminer.AutoSize = true;
            this.labelExaminer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelExaminer.Location = new System.Drawing.Point(3, 198);
            this.labelExaminer.Name = "labelExaminer";
            this.labelExaminer.Size = new System.Drawing.Size(242, 22);
            this.labelExaminer.TabIndex = 21;
            this.labelExaminer.Text = "Examiner";

            // labelExaminee
            this.labelExaminee.AutoSize = true;
            this.labelExaminee.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelExaminee.Location = new System.Drawing.Point(3, 176);
            this.labelExaminee.Name = "labelExaminee";
            this.labelExaminee.Size = new System.Drawing.Size(242, 22);
            this.labelExaminee.TabIndex = 20;
            this.labelExaminee.Text = "Examinee";

            // labelSessionID
            this.labelSessionID.AutoSize = true;
            this.labelSessionID.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelSessionID.Location = new System.Drawing.Point(3, 154);
            this.labelSessionID.Name = "labelSessionID";
            this.labelSessionID.Size = new System.Drawing.Size(242, 22);
            this.labelSessionID.TabIndex = 19;
            this.labelSessionID.Text = "Session ID";

            // checkBoxColourSyncQs
            this.checkBoxColourSyncQs.AutoSize = true;
            this.checkBoxColourSyncQs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.checkBoxColourSyncQs.Location = new System.Drawing.Point(251, 135);
            this.checkBoxColourSyncQs.Name = "checkBoxColourSyncQs";
            this.checkBoxColourSyncQs.Size = new System.Drawing.Size(242, 16);
            this.checkBoxColourSyncQs.TabIndex = 6;
            this.checkBoxColourSyncQs.UseVisualStyleBackColor = true;

            // labelColourSyncQs
            this.labelColourSyncQs.AutoSize = true;
            this.labelColourSyncQs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelColourSyncQs.Location = new System.Drawing.Point(3, 132);
            this.labelColourSyncQs.Name = "labelColourSyncQs";
            this.labelColourSyncQs.Size = new System.Drawing.Size(242, 22);
            this.labelColourSyncQs.TabIndex = 11;
            this.labelColourSyncQs.Text = "Sync Question Colors";

            // checkBoxQuestionText
            this.checkBoxQuestionText.AutoSize = true;
            this.checkBoxQuestionText.Dock = System.Windows.Forms.DockStyle.Fill;
            this.checkBoxQuestionText.Location = new System.Drawing.Point(251, 91);
            this.checkBoxQuestionText.Name = "checkBoxQuestionText";
            this.checkBoxQuestionText.Size = new System.Drawing.Size(242, 16);
            this.checkBoxQuestionText.TabIndex = 5;
            this.checkBoxQuestionText.UseVisualStyleBackColor = true;

            // checkBoxQuestionTag
            this.checkBoxQuestionTag.AutoSize = true;
            this.checkBoxQuestionTag.Dock = System.Windows.Forms.DockStyle.Fill;
            this.checkBoxQuestionTag.Location = new System.Drawing.Point(251, 69);
            this.checkBoxQuestionTag.Name = "checkBoxQuestionTag";
            this.checkBoxQuestionTag.Size = new System.Drawing.Size(242, 16);
            this.checkBoxQuestionTag.TabIndex = 4;
            this.checkBoxQuestionTag.UseVisualStyleBackColor = true;

            // checkBoxTimeStamp
            this.checkBoxTimeStamp.AutoSize = true;
            this.checkBoxTimeStamp.Dock = System.Windows.Forms.DockStyle.Fill;
            this.checkBoxTimeStamp.Location = new System.Drawing.Point(251, 47);
            this.checkBoxTimeStamp.Name = "checkBoxTimeStamp";
            this.checkBoxTimeStamp.Size = new System.Drawing.Size(242, 16);
            this.checkBoxTimeStamp.TabIndex = 3;
            this.checkBoxTimeStamp.UseVisualStyleBackColor = true;

            // comboBoxQuality
            this.comboBoxQuality.Dock = System.Windows.Forms.DockStyle.Fill;
            this.comboBoxQuality.FormattingEnabled = true;
            this.comboBoxQuality.Items.AddRange(new object[] { "Low (120mb/hr)", "Medium (200mb/hr)", "High (2,500mb/hr)" });
            this.comboBoxQuality.Location = new System.Drawing.Point(251, 3);
            this.comboBoxQuality.Name = "comboBoxQuality";
            this.comboBoxQuality.Size = new System.Drawing.Size(242, 23);
            this.comboBoxQuality.TabIndex = 1;

            // labelQuality
            this.labelQuality.AutoSize = true;
            this.labelQuality.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelQuality.Location = new System.Drawing.Point(3, 0);
            this.labelQuality.Name = "labelQuality";
            this.labelQuality.Size = new System.Drawing.Size(242, 22);
            this.labelQuality.TabIndex = 1;
            this.labelQuality.Text = "Quality";

            // labelDateStamp
            this.labelDateStamp.AutoSize = true;
            this.labelDateStamp.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelDateStamp.Location = new System.Drawing.Point(3, 22);
            this.labelDateStamp.Name = "labelDateStamp";
            this.labelDateStamp.Size = new System.Drawing.Size(242, 22);
            this.labelDateStamp.TabIndex = 2;
            this.labelDateStamp.Text = "Date Stamp";

            // labelTimeStamp
            this.labelTimeStamp.AutoSize = true;
            this.labelTimeStamp.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelTimeStamp.Location = new System.Drawing.Point(3, 44);
            this.labelTimeStamp.Name = "labelTimeStamp";
            this.labelTimeStamp.Size = new System.Drawing.Size(242, 22);
            this.labelTimeStamp.TabIndex = 3;
            this.labelTimeStamp.Text = "Time Stamp";

            // labelQuestionTag
            this.labelQuestionTag.AutoSize = true;
            this.labelQuestionTag.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelQuestionTag.Location = new System.Drawing.Point(3, 66);
            this.labelQuestionTag.Name = "labelQuestionTag";
            this.labelQuestionTag.Size = new System.Drawing.Size(242, 22);
            this.labelQuestionTag.TabIndex = 4;
            this.labelQuestionTag.Text = "Question Tag";

            // labelQuestionText
            this.labelQuestionText.AutoSize = true;
            this.labelQuestionText.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelQuestionText.Location = new System.Drawing.Point(3, 88);
            this.labelQuestionText.Name = "labelQuestionText";
            this.labelQuestionText.Size = new System.Drawing.Size(242, 22);
            this.labelQuestionText.TabIndex = 5;
            this.labelQuestionText.Text = "Question Text";

            // checkBoxDateStamp
            this.checkBoxDateStamp.AutoSize = true;
            this.checkBoxDateStamp.Dock = System.Windows.Forms.DockStyle.Fill;
            this.checkBoxDateStamp.Location = new System.Drawing.Point(251, 25);
            this.checkBoxDateStamp.Name = "checkBoxDateStamp";
            this.checkBoxDateStamp.Size = new System.Drawing.Size(242, 16);
            this.checkBoxDateStamp.TabIndex = 2;
            this.checkBoxDateStamp.UseVisualStyleBackColor = true;

            // labelCam2Name
            this.labelCam2Name.AutoSize = true;
            this.labelCam2Name.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelCam2Name.Location = new System.Drawing.Point(3, 286);
            this.labelCam2Name.Name = "labelCam2Name";
            this.labelCam2Name.Size = new System.Drawing.Size(242, 22);
            this.labelCam2Name.TabIndex = 15;
            this.labelCam2Name.Text = "Camera 2 Name";

            // labelCam1Name
            this.labelCam1Name.AutoSize = true;
            this.labelCam1Name.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelCam1Name.Location = new System.Drawing.Point(3, 264);
            this.labelCam1Name.Name = "labelCam1Name";
            this.labelCam1Name.Size = new System.Drawing.Size(242, 22);
            this.labelCam1Name.TabIndex = 14;
            this.labelCam1Name.Text = "Camera 1 Name";

            // textBoxCam2Name
            this.textBoxCam2Name.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxCam2Name.Location = new System.Drawing.Point(251, 289);
            this.textBoxCam2Name.Name = "textBoxCam2Name";
            this.textBoxCam2Name.Size = new System.Drawing.Size(242, 23);
            this.textBoxCam2Name.TabIndex = 12;
            this.textBoxCam2Name.Text = "Cam 2";

            // textBoxCam1Name
            this.textBoxCam1Name.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxCam1Name.Location = new System.Drawing.Point(251, 267);
            this.textBoxCam1Name.Name = "textBoxCam1Name";
            this.textBoxCam1Name.Size = new System.Drawing.Size(242, 23);
            this.textBoxCam1Name.TabIndex = 11;
            this.textBoxCam1Name.Text = "Cam 1";

            // textBoxCam3Name
            this.textBoxCam3Name.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxCam3Name.Location = new System.Drawing.Point(251, 311);
            this.textBoxCam3Name.Name = "textBoxCam3Name";
            this.textBoxCam3Name.Size = new System.Drawing.Size(242, 23);
            this.textBoxCam3Name.TabIndex = 13;
            this.textBoxCam3Name.Text = "Cam 3";

            // labelCam3Name
            this.labelCam3Name.AutoSize = true;
            this.labelCam3Name.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelCam3Name.Location = new System.Drawing.Point(3, 308);
            this.labelCam3Name.Name = "labelCam3Name";
            this.labelCam3Name.Size = new System.Drawing.Size(242, 22);
            this.labelCam3Name.TabIndex = 29;
            this.labelCam3Name.Text = "Camera 3 Name";

            // labelTopMost
            this.labelTopMost.AutoSize = true;
            this.labelTopMost.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelTopMost.Location = new System.Drawing.Point(3, 330);
            this.labelTopMost.Name = "labelTopMost";
            this.labelTopMost.Size = new System.Drawing.Size(242, 22);
            this.labelTopMost.TabIndex = 30;
            this.labelTopMost.Text = "Make Topmost";

            // checkBoxTopMost
            this.checkBoxTopMost.AutoSize = true;
            this.checkBoxTopMost.Dock = System.Windows.Forms.DockStyle.Fill;
            this.checkBoxTopMost.Location = new System.Drawing.Point(251, 333);
            this.checkBoxTopMost.Name = "checkBoxTopMost";
            this.checkBoxTopMost.Size = new System.Drawing.Size(242, 16);
            this.checkBoxTopMost.TabIndex = 31;
            this.checkBoxTopMost.UseVisualStyleBackColor = true;

            // labelCameraLayout
            this.labelCameraLayout.AutoSize = true;
            this.labelCameraLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelCameraLayout.Location = new System.Drawing.Point(3, 242);
            this.labelCameraLayout.Name = "labelCameraLayout";
            this.labelCameraLayout.Size = new System.Drawing.Size(242, 22);
            this.labelCameraLayout.TabIndex = 32;
            this.labelCameraLayout.Text = "Camera Layout";

            // comboBoxLayout
            this.comboBoxLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.comboBoxLayout.FormattingEnabled = true;
            this.comboBoxLayout.Items.AddRange(new object[] { "Auto", "Horizontal", "Vertical" });
            this.comboBoxLayout.Location = new System.Drawing.Point(251, 245);
            this.comboBoxLayout.Name = "comboBoxLayout";
            this.comboBoxLayout.Size = new System.Drawing.Size(242, 23);
            this.comboBoxLayout.TabIndex = 33;

            // labelAllowBookmarks
            this.labelAllowBookmarks.AutoSize = true;
            this.labelAllowBookmarks.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelAllowBookmarks.Location = new System.Drawing.Point(3, 352);
            this.labelAllowBookmarks.Name = "labelAllowBookmarks";
            this.labelAllowBookmarks.Size = new System.Drawing.Size(242, 22);
            this.labelAllowBookmarks.TabIndex = 34;
            this.labelAllowBookmarks.Text = "Allow Bookmarks";

            // checkBoxAllowBookmarks
            this.checkBoxAllowBookmarks.AutoSize = true;
            this.checkBoxAllowBookmarks.Dock = System.Windows.Forms.DockStyle.Fill;
            this.checkBoxAllowBookmarks.Location = new System.Drawing.Point(251, 355);
            this.checkBoxAllowBookmarks.Name = "checkBoxAllowBookmarks";
            this.checkBoxAllowBookmarks.Size = new System.Drawing.Size(242, 16);
            this.checkBoxAllowBookmarks.TabIndex = 35;
            this.checkBoxAllowBookmarks.UseVisualStyleBackColor = true;

            // labelBookmarkHotkey
            this.labelBookmarkHotkey.AutoSize = true;
            this.labelBookmarkHotkey.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelBookmarkHotkey.Location = new System.Drawing.Point(3, 374);
            this.labelBookmarkHotkey.Name = "labelBookmarkHotkey";
            this.labelBookmarkHotkey.Size = new System.Drawing.Size(242, 22);
            this.labelBookmarkHotkey.TabIndex = 38;
            this.labelBookmarkHotkey.Text = "Bookmark Hotkey";

            // comboBoxBookmarkHotkey
            this.comboBoxBookmarkHotkey.Dock = System.Windows.Forms.DockStyle.Fill;
            this.comboBoxBookmarkHotkey.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxBookmarkHotkey.FormattingEnabled = true;
            this.comboBoxBookmarkHotkey.Location = new System.Drawing.Point(251, 377);
            this.comboBoxBookmarkHotkey.Name = "comboBoxBookmarkHotkey";
            this.comboBoxBookmarkHotkey.Size = new System.Drawing.Size(242, 23);
            this.comboBoxBookmarkHotkey.TabIndex = 39;

            // labelAllowAutomaticQuestionBookmarks
            this.labelAllowAutomaticQuestionBookmarks.AutoSize = true;
            this.labelAllowAutomaticQuestionBookmarks.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelAllowAutomaticQuestionBookmarks.Location = new System.Drawing.Point(3, 396);
            this.labelAllowAutomaticQuestionBookmarks.Name = "labelAllowAutomaticQuestionBookmarks";
            this.labelAllowAutomaticQuestionBookmarks.Size = new System.Drawing.Size(242, 22);
            this.labelAllowAutomaticQuestionBookmarks.TabIndex = 40;
            this.labelAllowAutomaticQuestionBookmarks.Text = "Automatic Question Bookmarks";

            // checkBoxAllowAutomaticQuestionBookmarks
            this.checkBoxAllowAutomaticQuestionBookmarks.AutoSize = true;
            this.checkBoxAllowAutomaticQuestionBookmarks.Dock = System.Windows.Forms.DockStyle.Fill;
            this.checkBoxAllowAutomaticQuestionBookmarks.Location = new System.Drawing.Point(251, 399);
            this.checkBoxAllowAutomaticQuestionBookmarks.Name = "checkBoxAllowAutomaticQuestionBookmarks";
            this.checkBoxAllowAutomaticQuestionBookmarks.Size = new System.Drawing.Size(242, 16);
            this.checkBoxAllowAutomaticQuestionBookmarks.TabIndex = 41;
            this.checkBoxAllowAutomaticQuestionBookmarks.UseVisualStyleBackColor = true;

            // buttonConfirm
            this.buttonConfirm.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonConfirm.Location = new System.Drawing.Point(400, 462);
            this.buttonConfirm.Name = "buttonConfirm";
            this.buttonConfirm.Size = new System.Drawing.Size(90, 33);
            this.buttonConfirm.TabIndex = 15;
            this.buttonConfirm.Text = "Confirm";
            this.buttonConfirm.UseVisualStyleBackColor = true;
            this.buttonConfirm.Click += new System.EventHandler(this.ButtonConfirm_Click);

            // buttonCancel
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.Location = new System.Drawing.Point(300, 462);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(90, 33);
            this.buttonCancel.TabIndex = 16;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.ButtonCancel_Click);

            // labelVersion
            this.labelVersion.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.labelVersion.AutoSize = true;
            this.labelVersion.Location = new System.Drawing.Point(0, 472);
            this.labelVersion.Name = "labelVersion";
            this.labelVersion.Size = new System.Drawing.Size(75, 15);
            this.labelVersion.TabIndex = 14;
            this.labelVersion.Text = "Version: 0.0.0";

            // OptionsDialog
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(496, 500);
            this.Controls.Add(this.labelVersion);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonConfirm);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "OptionsDialog";
            this.Text = "Options";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        // ============================================================
        // Control fields
        // ============================================================

        private System.ComponentModel.IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CheckBox checkBoxQuestionText;
        private CheckBox checkBoxQuestionTag;
        private CheckBox checkBoxTimeStamp;
        private ComboBox comboBoxQuality;
        private Label labelQuality;
        private Label labelDateStamp;
        private Label labelTimeStamp;
        private Label labelQuestionTag;
        private Label labelQuestionText;
        private CheckBox checkBoxDateStamp;
        private Button buttonConfirm;
        private Button buttonCancel;
        private CheckBox checkBoxColourSyncQs;
        private Label labelColourSyncQs;
        private CheckBox checkBoxExaminer;
        private CheckBox checkBoxExaminee;
        private CheckBox checkBoxSessionID;
        private Label labelExaminer;
        private Label labelExaminee;
        private Label labelSessionID;
        private Label labelVersion;
        private TextBox textBoxCam1Name;
        private TextBox textBoxCam2Name;
        private Label labelCam2Name;
        private Label labelCam1Name;
        private TextBox textBoxCam3Name;
        private CheckBox checkBoxChartInfo;
        private Label labelChartInfo;
        private Label labelTopMost;
        private CheckBox checkBoxTopMost;
        private Label labelCam3Name;
        private Label labelCameraLayout;
        private ComboBox comboBoxLayout;
        private Label labelAllowBookmarks;
        private CheckBox checkBoxAllowBookmarks;
        private Label labelBookmarkHotkey;
        private ComboBox comboBoxBookmarkHotkey;
        private Label labelAllowAutomaticQuestionBookmarks;
        private CheckBox checkBoxAllowAutomaticQuestionBookmarks;
    }
}
