/*
 * Builds an Empirical Scoring System (ESS) table in a WPF grid from the selected charts of an
 * EssScore and writes the computed subtotals, total, cutoffs and decisions back into that
 * EssScore. The constructor fixes the grid's columns first, then the Loaded handler and the
 * Recalculate button fill the rows: one block per chart with respiration, EDA and cardio values
 * for each selected relevant question, then a final total row, then one row per spot score. Every
 * decision reads the cutoff text boxes at the moment it is computed, so changing them only takes
 * effect after Recalculate. Save, Print and Accept buttons hand the same EssScore to a
 * serialization dialog, a print plugin or the navigation framework.
 */
using CPSProUI;
using CPSProUI.i18n;
using Prinonia.Controls;
using Prinonia.Polygraph.Analysis;
using Prinonia.Polygraph.Analysis.IO.EssScore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CPSProUI
{
    public partial class EmpiricalScoringDialog : UserControl, CPSProUI.DialogControls.INavigationDialog
    {
        /// <summary>
        /// Shared score object; CalculateEssWithSpots and the decision helpers write subtotals,
        /// total, cutoffs, decision and spot scores into it.
        /// </summary>
        private EssScore m_essScore;
        /// <summary>
        /// One subtotal per selected chart, in chart order; cleared and refilled on every
        /// calculation and summed into the total.
        /// </summary>
        private List<int> m_chartSums;
        private List<Label> m_chartScoreLabels;
        private Label m_finalDecision;

        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        /// <summary>
        /// Backing dependency property for Header, so the navigation host can bind to the dialog
        /// title.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(string), typeof(EmpiricalScoringDialog));


        /// <summary>
        /// FormatGrid runs here, so essScore must already be set and its relevant question count
        /// must be final before the dialog is built; the rows are added later, when the control
        /// loads.
        /// </summary>
        public EmpiricalScoringDialog(EssScore essScore)
        {
            InitializeComponent();
            this.Header = I18n.tr("");
            m_essScore = essScore;
            m_chartSums = new List<int>();
            m_chartScoreLabels = new List<Label>();
            FormatGrid();
        }

        private void root_Loaded(object sender, RoutedEventArgs e)
        {
            // The calculation creates m_finalDecision, so the next line depends on it having run
            // first.
            CalculateEssWithSpots();
            // Replaces the short decision code set during the calculation with the full formatted
            // total text; Recalculate does not repeat this step, so after it Decision holds the
            // short code.
            m_essScore.Decision = m_finalDecision.Content.ToString();
        }

        private void CalculateEssWithSpots()
        {
            // Each chart takes five grid rows: the name row at relevantRow - 1, then respiration,
            // EDA and cardio rows, then a spacer; with relevantRow starting at 1, the first chart
            // uses rows 0 to 4 and the second starts at 5.
            int relevantRow = 1;
            m_chartScoreLabels.Clear();
            m_chartSums.Clear();
            // Collects each relevant question's cardio, EDA and respiration values across all
            // charts for the spot score section.
            Prinonia.Polygraph.Analysis.IO.EssScore.EssSpotScoreData.SpotScoreContainer containerSpotScoreData = new Prinonia.Polygraph.Analysis.IO.EssScore.EssSpotScoreData.SpotScoreContainer();
            foreach (Chart chart in m_essScore.SelectedCharts)
            {
                TheGrid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition() { Height = new System.Windows.GridLength(1, GridUnitType.Auto) });
                UIElement chartRow = CreateLabel(chart.Model.Label, relevantRow - 1, 0);
                TheGrid.Children.Add(chartRow);
                // Only questions marked Relevant and also selected are scored; the others in the
                // chart are ignored.
                IEnumerable<Question> relevantQuestions = chart.Questions.Where(i => i.Type == CPSCore.CPS.QuestionType.Relevant && i.Selected);
                int col = 1;
                int chartSum = 0;
                TheGrid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition() { Height = new System.Windows.GridLength(1, GridUnitType.Auto) });
                TheGrid.Children.Add(CreateLabel(I18n.tr("cpsproi18n_essdia__respiration"), relevantRow, 0));
                TheGrid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition() { Height = new System.Windows.GridLength(1, GridUnitType.Auto) });
                TheGrid.Children.Add(CreateLabel(I18n.tr(""), relevantRow + 1, 0));
                TheGrid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition() { Height = new System.Windows.GridLength(1, GridUnitType.Auto) });
                TheGrid.Children.Add(CreateLabel(I18n.tr(""), relevantRow + 2, 0));
                foreach (Question relevantQuestion in relevantQuestions)
                {
                    // The list order is cardio, EDA, respiration, which differs from the on-screen
                    // row order of respiration, EDA, cardio.
                    containerSpotScoreData.AddScore(relevantQuestion.Label, new List<int>() { relevantQuestion.EssValue.Cardio, relevantQuestion.EssValue.Eda, relevantQuestion.EssValue.Respiration });
                    // Question labels go on the chart's name row, one column per question starting
                    // at column 1.
                    TheGrid.Children.Add(CreateLabel(relevantQuestion.Label, relevantRow - 1, col));
                    TheGrid.Children.Add(CreateLabel((relevantQuestion.EssValue.Respiration).ToString(), relevantRow, col, GetEssScoringColor(relevantQuestion.EssValue.Respiration)));
                    TheGrid.Children.Add(CreateLabel((relevantQuestion.EssValue.Eda).ToString(), relevantRow + 1, col, GetEssScoringColor(relevantQuestion.EssValue.Eda)));
                    TheGrid.Children.Add(CreateLabel((relevantQuestion.EssValue.Cardio).ToString(), relevantRow + 2, col, GetEssScoringColor(relevantQuestion.EssValue.Cardio)));
                    col++;
                    // The subtotal adds each question's Total, not the three displayed channel
                    // values.
                    chartSum += relevantQuestion.EssValue.Total;
                }
                chart.EssChartSubtotal = chartSum;
                m_chartSums.Add(chartSum);
                string chartSubtotalString = GetChartDecision(chartSum, I18n.tr("cpsproi18n_essdia__chart_total_decision"));
                // The subtotal text goes in the last column, on the cardio row of this chart's
                // block.
                TheGrid.Children.Add(CreateLabel(chartSubtotalString, relevantRow + 2, TheGrid.ColumnDefinitions.Count - 1));
                TheGrid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition() { Height = new System.Windows.GridLength(1, GridUnitType.Auto) });
                // The row after the cardio row becomes a fixed 20-pixel gap between chart blocks.
                TheGrid.RowDefinitions[relevantRow + 3].Height = new GridLength(20);
                relevantRow += 5;
            }
            TheGrid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition() { Height = new System.Windows.GridLength(1, GridUnitType.Auto) });
            m_finalDecision = new Label();
            m_finalDecision.Margin = new Thickness(0, 3, 3, 0);
            // Post-increment places the total on the row after the last chart block and moves the
            // spot section one row below it.
            m_finalDecision.SetValue(Grid.RowProperty, relevantRow++);
            m_finalDecision.SetValue(Grid.ColumnProperty, TheGrid.ColumnDefinitions.Count - 1);
            // Grand total is the sum of the chart subtotals; with no selected charts it is 0.
            m_essScore.EssTotalScore = m_chartSums.Sum();
            // If the cutoffs cannot be parsed, Decision becomes an empty string and the total text
            // shows no decision.
            m_essScore.Decision = GetChartDecisionString(m_essScore.EssTotalScore);
            m_finalDecision.Content = String.Format(I18n.tr("cpsproi18n_essdia__total_decision"), m_essScore.EssTotalScore, m_essScore.Decision);
            m_chartScoreLabels.Add(m_finalDecision);
            TheGrid.Children.Add(m_finalDecision);
            TheGrid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition() { Height = new System.Windows.GridLength(1, GridUnitType.Auto) });
            m_essScore.SpotScores = containerSpotScoreData;
            CalculateSpotScoreRule(containerSpotScoreData, relevantRow);
        }

        /// <summary>
        /// Adds a two-column heading row at rowIndex, then one row for each entry in the container
        /// with its label, the sum of its stored scores and a cutoff decision in the last column;
        /// for example, scores of 2, -1 and 1 show 2, which with cutoffs of 3 and -3 gives "NO".
        /// </summary>
        private void CalculateSpotScoreRule(Prinonia.Polygraph.Analysis.IO.EssScore.EssSpotScoreData.SpotScoreContainer spotScoreData, int rowIndex)
        {
            TheGrid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition() { Height = new System.Windows.GridLength(1, GridUnitType.Auto) });
            TheGrid.Children.Add(CreateLabel(I18n.tr(""), rowIndex, 0));
            TheGrid.Children.Add(CreateLabel(I18n.tr(""), rowIndex, 1));
            rowIndex++;

            foreach (Prinonia.Polygraph.Analysis.IO.EssScore.EssSpotScoreData.SpotScores spotScoreStores in spotScoreData.SpotScoreStores)
            {
                TheGrid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition() { Height = new System.Windows.GridLength(1, GridUnitType.Auto) });
                TheGrid.Children.Add(CreateLabel(spotScoreStores.Label, rowIndex, 0));
                Label spotScoreLabel = new Label();
                spotScoreLabel.Margin = new Thickness(0, 3, 3, 0);
                spotScoreLabel.SetValue(Grid.RowProperty, rowIndex);
                spotScoreLabel.SetValue(Grid.ColumnProperty, 1);
                // Content is set to an int, not a string, so WPF shows the sum's default text
                // form.
                spotScoreLabel.Content = spotScoreStores.Scores.Sum();
                TheGrid.Children.Add(spotScoreLabel);
                Label decisionScoreLabel = new Label();
                decisionScoreLabel.Margin = new Thickness(0, 3, 3, 0);
                decisionScoreLabel.SetValue(Grid.RowProperty, rowIndex);
                decisionScoreLabel.SetValue(Grid.ColumnProperty, TheGrid.ColumnDefinitions.Count - 1);
                decisionScoreLabel.Content = GetChartDecision(spotScoreStores.Scores.Sum(), I18n.tr("cpsproi18n_essdia__spot_total_decision"));
                TheGrid.Children.Add(decisionScoreLabel);
                rowIndex++;
            }
        }

        /// <summary>
        /// Plain label for headings and names; the grid row and column are set as attached
        /// properties, so it only lays out correctly once added to TheGrid.
        /// </summary>
        private UIElement CreateLabel(string content, int row, int colum)
        {
            Label label = new Label() { Content = content };
            label.SetValue(Grid.ColumnProperty, colum);
            label.SetValue(Grid.RowProperty, row);
            label.Margin = new Thickness(2, 0, 2, 0);
            label.VerticalAlignment = VerticalAlignment.Center;
            return label;
        }


        /// <summary>
        /// Same as the plain overload, but also colours the text and centres it horizontally, for
        /// score cells.
        /// </summary>
        private UIElement CreateLabel(string content, int row, int colum, Brush color)
        {
            Label label = new Label() { Content = content };
            label.SetValue(Grid.ColumnProperty, colum);
            label.SetValue(Grid.RowProperty, row);
            label.Foreground = color;
            label.Margin = new Thickness(2, 0, 2, 0);
            label.VerticalAlignment = VerticalAlignment.Center;
            label.HorizontalContentAlignment = HorizontalAlignment.Center;
            return label;
        }

        /// <summary>
        /// Sign-based colour: for example 2 gives green, -1 gives red and 0 gives black.
        /// </summary>
        private Brush GetEssScoringColor(int i)
        {
            if (i > 0)
                return Brushes.Green;
            else if (i < 0)
                return Brushes.Red;
            else
                return Brushes.Black;
        }

        private void FormatGrid()
        {
            // Clearing first means FormatGrid always starts from an empty layout, whatever the
            // XAML defines.
            TheGrid.RowDefinitions.Clear();
            TheGrid.ColumnDefinitions.Clear();
            ColumnDefinition labelColumDefinition = new ColumnDefinition() { Width = new System.Windows.GridLength(1, GridUnitType.Auto), MinWidth = 100 };
            TheGrid.ColumnDefinitions.Add(labelColumDefinition);
            //add one extra for charts totals, another for titles
            for (int i = 1; i < m_essScore.ReleventQuestionCount + 2; i++)
            {
                ColumnDefinition essScoringTableColumnDefinition = new ColumnDefinition() { Width = new System.Windows.GridLength(1, GridUnitType.Auto), MinWidth = 5 };
                TheGrid.ColumnDefinitions.Add(essScoringTableColumnDefinition);
            }
        }

        private void btnRecalculate_Click(object sender, RoutedEventArgs e)
        {
            // Only the child labels are removed; the columns from FormatGrid stay, and the
            // calculation adds new row definitions on top of the existing ones.
            TheGrid.Children.Clear();
            CalculateEssWithSpots();
        }

        /// <summary>
        /// Parses the cutoff text boxes, stores them on the score object and maps the total to a
        /// decision code; an unparsable value or a lower cutoff above the upper one shows an error
        /// toast and returns an empty string.
        /// </summary>
        private string GetChartDecisionString(int finalSum)
        {
            int escScoreUpper = 0;
            int essScoreLower = 0;
            if (!int.TryParse(UpperCutOffTextBox.Text, out escScoreUpper) || !int.TryParse(LowerCutOffTextBox.Text, out essScoreLower) || essScoreLower > (escScoreUpper))
            {
                NavigationManager.ShowToast(I18n.tr("cpsproi18n_unsuccessful_cutscore_parse"), NotificationType.Error, true);
                return string.Empty;
            }
            m_essScore.UpperCutoffScore = escScoreUpper;
            m_essScore.LowerCutoffScore = essScoreLower;

            // The upper cutoff is tested first, so when both cutoffs are equal a sum equal to them
            // gives "NDI/NSR"; with upper 3 and lower -3, a sum of 3 gives "NDI/NSR", -3 gives
            // "DI/SR" and 0 gives "NO".
            if (finalSum >= escScoreUpper)
                return "NDI/NSR";
            else if (finalSum <= essScoreLower)
                return "DI/SR";
            else
                return "NO";
        }

        /// <summary>
        /// Same cutoff check and thresholds as GetChartDecisionString, but returns ParseString
        /// formatted with the sum and the decision code as arguments 0 and 1. Each call parses
        /// again, so bad cutoffs show one toast for every chart and spot row.
        /// </summary>
        private string GetChartDecision(int sum, string ParseString)
        {
            int escScoreUpper = 0;
            int essScoreLower = 0;
            if (!int.TryParse(UpperCutOffTextBox.Text, out escScoreUpper) || !int.TryParse(LowerCutOffTextBox.Text, out essScoreLower) || essScoreLower > (escScoreUpper))
            {
                NavigationManager.ShowToast(I18n.tr("cpsproi18n_unsuccessful_cutscore_parse"), NotificationType.Error, true);
                return string.Empty;
            }
            m_essScore.UpperCutoffScore = escScoreUpper;
            m_essScore.LowerCutoffScore = essScoreLower;

            string chartSubtotal = sum.ToString();
            string decision;
            if (sum >= escScoreUpper)
                decision = "NDI/NSR";
            else if (sum <= essScoreLower)
                decision = "DI/SR";
            else
                decision = "NO";

            return String.Format(ParseString, chartSubtotal, decision);
        }

        /// <summary>
        /// Since we use publishing events in the Navigation Framework and cannot make direct calls to accept buttons etc.
        /// This is for the INavigationDialog interface
        /// </summary>
        public event RoutedEventHandler CompleteAccept
        {
            add { AddHandler(CompleteAcceptEvent, value); }
            remove { RemoveHandler(CompleteAcceptEvent, value); }
        }

        /// <summary>
        /// Bubbling event, so a navigation container higher in the tree can handle acceptance
        /// without a direct reference to this dialog.
        /// </summary>
        public static readonly RoutedEvent CompleteAcceptEvent = EventManager.RegisterRoutedEvent("CompleteAccept", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EmpiricalScoringDialog));

        private void RaiseCompleteAcceptEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(EmpiricalScoringDialog.CompleteAcceptEvent);
            RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// The event is raised before navigating, so handlers run while this dialog is still
        /// current.
        /// </summary>
        private void btnAccept_Click(object sender, RoutedEventArgs e)
        {
            RaiseCompleteAcceptEvent();
            NavigationManager.Navigate();
        }

        public void Destroy()
        {
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Existing EssScore files of the active subject are passed to the naming control so it
            // can show them next to the suggested new name.
            var scoreSheets = Providers.SubjectProvider.ActiveSubject.Subject.GetObjectsFileInfo<EssScore>();
            var control = new Controls.NewSerializableObject(m_essScore);
            control.SetItems(scoreSheets);
            control.FileName = m_essScore.GetNewName(Prinonia.Core.IO.SerializerKind.CPSpro2010);
            // The first delegate runs on confirm; the second, for cancel, does nothing.
            var dialog = new ModalDialogDelegate(I18n.tr("cpsproi18n_ess_scoring_save_dialog_title"), (modalDialog, ev) => HandleSave(modalDialog, ev), (modalDialog, ev) => { });
            NavigationManager.ShowModalDialog(control, dialog);
        }

        private void HandleSave(object modalDialog, RoutedEventArgs ev)
        {
            // The score object comes back from the dialog's control rather than from m_essScore,
            // so the save uses whatever object that control holds.
            var control = ((ModalDialog)modalDialog).Control as Controls.NewSerializableObject;
            Prinonia.Core.IO.ISerializableObject essScore = control.SerializableObject;
            var fileName = control.FileName;

            essScore.SetFileNameWithoutExtension(fileName);
            // The file name is applied before this check, so the existence test uses the chosen
            // name's full path in the CPSpro2010 format.
            if (System.IO.File.Exists(essScore.GetFullPath(Prinonia.Core.IO.SerializerKind.CPSpro2010)))
            {
                var useIt = NavigationManager.ShowConfirmation(I18n.tr("cpsproi18n_ess_scoring_confirm_existing_ss"), I18n.tr("cpsproi18n_overwrite_existing_scoresheet_error_dialog_title"));
                // Only an explicit No cancels the save; any other result overwrites the existing
                // file.
                if (useIt == MessageBoxResult.No)
                {
                    return;
                }
            }
            try
            {
                essScore.Save(Prinonia.Core.IO.SerializerKind.CPSpro2010);
            }
            catch (Exception ex)
            {
                CPSProUI.Log.LogError("", ex);
                NavigationManager.ShowError(I18n.tr("cpsproi18n_essdia__error_saving_scores"), "");
            }
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            // The print plugin receives the same EssScore, so it prints the values from the last
            // calculation.
            CPSProUI.PrintControls.PrintESSPlugin printEssPlugin = new CPSProUI.PrintControls.PrintESSPlugin(m_essScore);
            NavigationManager.ShowPrintDialog(printEssPlugin);
        }
    }
}
