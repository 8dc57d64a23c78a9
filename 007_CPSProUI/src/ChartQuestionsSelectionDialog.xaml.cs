/*
 * Builds a dialog that gives each chart of a scoresheet its own question selection button, plus
 * four tri-state checkboxes for relevant, control, neutral and other questions, and buttons that
 * pass the scoresheet to probability, objective, empirical and response magnitude scoring views.
 * On load it builds the buttons and subscribes to each chart's SelectionChanged, and on unload it
 * unsubscribes them again. Every selection change recomputes the checkbox states from the selected
 * charts. Clicking a checkbox pushes that state back to all buttons. Accept and Cancel only raise
 * bubbling routed events, and the standalone and service mode properties are kept as opposites.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

using Prinonia.Polygraph.Analysis;
using CPSCore.CPS;
using Prinonia.Polygraph;
using CPSProUI.SequenceManagement;
using Prinonia.Core.IO;
using CPSProUI.DialogControls;
using CPSProUI.i18n;
using Chart = Prinonia.Polygraph.Analysis.Chart;
using Question = Prinonia.Polygraph.Analysis.Question;

namespace CPSProUI
{
	/// <summary>
	/// Interaction logic for ChartQuestionsSelectionDialog.xaml
	/// </summary>
	public partial class ChartQuestionsSelectionDialog : UserControl, INavigationDialog
	{
		// Header
		public static readonly DependencyProperty HeaderProperty =
			DependencyProperty.Register("Header", typeof(string), typeof(ChartQuestionsSelectionDialog), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.None) );
		public string Header
		{
			get { return (string)GetValue(HeaderProperty); }
			set { SetValue(HeaderProperty, value); }
		}

		/// <summary>
		/// Scoresheet that feeds the buttons, checkboxes and scoring views; set once in the
		/// constructor, and the handlers below use it without a null check.
		/// </summary>
		Scoresheet m_Scoresheet = null;

		public ChartQuestionsSelectionDialog(Scoresheet scoresheet)
		{
			InitializeComponent();

			if ( null == scoresheet )
				throw new ArgumentNullException();

			m_Scoresheet = scoresheet;

			// Runs the property setter, which styles theBackgroundBorder; it must follow
			// InitializeComponent, where that element is created.
			ApplyBackgroundBorderStyle = true;

			// Detaching the SelectionChanged handlers on unload stops the scoresheet's charts from
			// holding references to this dialog and calling into it after it leaves the visual
			// tree.
			Unloaded += new RoutedEventHandler(ChartQuestionsSelectionDialog_Unloaded);
		}

		private void root_Loaded(object sender, RoutedEventArgs e)
		{
			UIHelpers.ApplyScrollbarStyle(theScrollView, this);

			// Without an active subject, no buttons are built and a notification is shown instead.
			if (UIContext.CurrentContext.HasSubject)
			{
				if(m_Scoresheet.ChartsCount > 0)
				{
					// Defaults used when a configuration value is missing or fails to parse. The
					// empty catch keeps whatever was already assigned, so if the colorful flag
					// parses but the label size fails, colorful keeps the configured value and
					// labelSize stays 12.
					bool colorful = true;
					double labelSize = 12;
					try
					{
						var provider = CPSProUI.Providers.ActiveConfigProvider.Instance;
						colorful = bool.Parse(provider.GetValue("questions-sequences.colorful").ToString());
						labelSize = double.Parse(provider.GetValue("questions-sequences.sequence-label-size").ToString());
					}
					catch (System.Exception)
					{
					}

					// Each chart gets a Sequence question selection button
					for( int i = 0; i < m_Scoresheet.ChartsCount; i++ )
					{
						Chart chart = m_Scoresheet.GetChart(i);
						// Keeps the checkboxes in sync whenever a chart's selection changes,
						// whether from its button or from elsewhere.
						chart.SelectionChanged += curChart_SelectionChanged;
						SequenceQuestionSelectionButton q_button = new SequenceQuestionSelectionButton(chart);
						// The chart number is 1-based and padded to two digits, so the first chart
						// is labeled with "01" and the twelfth with "12".
						q_button.SequenceName = I18n.tr("cpsproi18n_universal__chart_space", new string[] { String.Format("{0:00}", i + 1) });
						q_button.Colorful = colorful;
						q_button.LabelSize = labelSize;
						if( null != chart )
						{
							// Since we are allowing the user to add questions AND remove questions
							// We need to create a new list here so that we don't inadvertinetly modify the original Scoresheet!!
							q_button.SequencedQuestions = new List<Question>(chart.Questions);
						}
						// FindResource throws if the style key cannot be resolved, unlike the
						// TryFindResource used for the background border.
						q_button.Style = (Style)FindResource("SequenceQuestionSelectionButton");

						System.Windows.Controls.ContentControl content_control = new System.Windows.Controls.ContentControl();
						// The wrapper carries the chart in Tag. GetQuestionSelectionButton unwraps
						// Content to reach the button.
						content_control.Tag = chart;
						content_control.Content = q_button;

						theSequenceEditor.Children.Add( content_control );
					}

					// Sets the initial checkbox states once every button exists.
					UpdateSelectAllCheckboxes();
				}
			}
			else
			{
				NavigationManager.ShowNavAwayNotificationDialog( I18n.tr("cpsproi18n_cqsdia__no_subject_select") + I18n.tr("cpsproi18n_cqsdia__select_subject_view_scoresheets") );
			}
		}

		private void ChartQuestionsSelectionDialog_Unloaded(object sender, RoutedEventArgs e)
		{
			for( int i = 0; i < m_Scoresheet.ChartsCount; i++ )
			{
				Chart chart = m_Scoresheet.GetChart(i);
				chart.SelectionChanged -= curChart_SelectionChanged;
			}
		}

		void curChart_SelectionChanged(object sender, ScorableEntitySelectionChangedEventArgs e)
		{
			UpdateSelectAllCheckboxes();
		}

		/// <summary>
		/// Derives each checkbox from the questions of selected charts only. A box is checked when
		/// no question of that kind is unselected, indeterminate when some but not all are
		/// selected, and unchecked when none are. For example, three relevant questions with one
		/// selected give indeterminate.
		/// </summary>
		void UpdateSelectAllCheckboxes()
		{
			bool allRelevantSelected = true;
			bool oneRelevantSelected = false;

			bool allControlSelected = true;
			bool oneControlSelected = false;

			bool allNeutralSelected = true;
			bool oneNeutralSelected = false;

			bool allOtherSelected = true;
			bool oneOtherSelected = false;

			for( int i = 0; i < m_Scoresheet.ChartsCount; i++ )
			{
				Chart chart = m_Scoresheet.GetChart(i);
				if( chart.Selected )
				{
					foreach (Question q in chart.Questions)
					{
						// Ignored questions are forced unselected here, so this method also
						// changes the model, and an ignored question counts as unselected in the
						// tally.
						if (q.IsIgnored)
							q.Selected = false;

						// Relevance is tested through IsRelevantQuestion rather than Type and
						// takes precedence. Control, neutral and then everything else fall into
						// the later branches.
						if( q.IsRelevantQuestion )
						{
							if( q.Selected )
								oneRelevantSelected = true;
							else
								allRelevantSelected = false;
						}
						else if( QuestionType.Control == q.Type )
						{
							if( q.Selected )
								oneControlSelected = true;
							else
								allControlSelected = false;
						}
						else if( QuestionType.Neutral == q.Type )
						{
							if( q.Selected )
								oneNeutralSelected = true;
							else
								allNeutralSelected = false;
						}
						else
						{
							if( q.Selected )
								oneOtherSelected = true;
							else
								allOtherSelected = false;
						}
					}
				}
			}

			// The all-selected test comes first, so a category with no questions in any selected
			// chart shows as checked rather than unchecked.
			if( allRelevantSelected )
				chkSelectAllRelevant.IsChecked = true;
			else if( oneRelevantSelected )
				chkSelectAllRelevant.IsChecked = null;
			else
				chkSelectAllRelevant.IsChecked = false;

			if( allControlSelected )
				chkSelectAllControl.IsChecked = true;
			else if( oneControlSelected )
				chkSelectAllControl.IsChecked = null;
			else
				chkSelectAllControl.IsChecked = false;

			if( allNeutralSelected )
				chkSelectAllNeutral.IsChecked = true;
			else if( oneNeutralSelected )
				chkSelectAllNeutral.IsChecked = null;
			else
				chkSelectAllNeutral.IsChecked = false;

			if( allOtherSelected )
				chkSelectAllOther.IsChecked = true;
			else if( oneOtherSelected )
				chkSelectAllOther.IsChecked = null;
			else
				chkSelectAllOther.IsChecked = false;
		}

		public event RoutedEventHandler CompleteAccept
		{
			add { AddHandler(CompleteAcceptEvent, value); }
			remove { RemoveHandler(CompleteAcceptEvent, value); }
		}

		/// <summary>
		/// Bubbles up the element tree so an ancestor can handle acceptance; the dialog itself does
		/// nothing else on Accept.
		/// </summary>
		public static readonly RoutedEvent CompleteAcceptEvent =
			EventManager.RegisterRoutedEvent("CompleteAccept", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ChartQuestionsSelectionDialog));

		void RaiseCompleteAcceptEvent()
		{
			RoutedEventArgs newEventArgs = new RoutedEventArgs(ChartQuestionsSelectionDialog.CompleteAcceptEvent);
			RaiseEvent(newEventArgs);
		}

		public event RoutedEventHandler CompleteCancel
		{
			add { AddHandler(CompleteCancelEvent, value); }
			remove { RemoveHandler(CompleteCancelEvent, value); }
		}

		public static readonly RoutedEvent CompleteCancelEvent =
			EventManager.RegisterRoutedEvent("CompleteCancel", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ChartQuestionsSelectionDialog));

		void RaiseCompleteCancelEvent()
		{
			RoutedEventArgs newEventArgs = new RoutedEventArgs(ChartQuestionsSelectionDialog.CompleteCancelEvent);
			RaiseEvent(newEventArgs);
		}

		private void btnAccept_Click(object sender, RoutedEventArgs e)
		{
			RaiseCompleteAcceptEvent();
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			RaiseCompleteCancelEvent();
		}

		/// <summary>
		/// Returns the button held by a ContentControl wrapper built in root_Loaded, or null for
		/// any other child.
		/// </summary>
		SequenceQuestionSelectionButton GetQuestionSelectionButton(object itemObject)
		{
			if (itemObject is System.Windows.Controls.ContentControl)
			{
				var contentControl = itemObject as System.Windows.Controls.ContentControl;
				return contentControl.Content as SequenceQuestionSelectionButton;
			}
			return null;
		}

		/// <summary>
		/// Applies to every button, whether or not its chart is selected.
		/// </summary>
		void SetAllType(QuestionType questionType, bool selected)
		{
			if (selected)
			{
				foreach (var item in theSequenceEditor.Children)
				{
					SequenceQuestionSelectionButton ssButton = GetQuestionSelectionButton(item);
					if (null != ssButton)
					{
						ssButton.SelectAllType(questionType);
					}
				}
			}
			else
			{
				foreach (var item in theSequenceEditor.Children)
				{
					SequenceQuestionSelectionButton ssButton = GetQuestionSelectionButton(item);
					if (null != ssButton)
					{
						ssButton.DeselectAllType(questionType);
					}
				}
			}
		}

		private void chkSelectAllRelevant_Click(object sender, RoutedEventArgs e)
		{
			// Skipped when no buttons were built, for example when there was no subject or the
			// scoresheet has no charts.
			if(null != theSequenceEditor.Children && theSequenceEditor.Children.Count > 0)
			{
				SetAllType(CPSCore.CPS.QuestionType.Relevant, chkSelectAllRelevant.IsChecked.Value);
			}
		}

		private void chkSelectAllControl_Click(object sender, RoutedEventArgs e)
		{
			if (null != theSequenceEditor.Children && theSequenceEditor.Children.Count > 0)
			{
				SetAllType(CPSCore.CPS.QuestionType.Control, chkSelectAllControl.IsChecked.Value);
			}
		}

		private void chkSelectAllNeutral_Click(object sender, RoutedEventArgs e)
		{
			if (null != theSequenceEditor.Children && theSequenceEditor.Children.Count > 0)
			{
				SetAllType(CPSCore.CPS.QuestionType.Neutral, chkSelectAllNeutral.IsChecked.Value);
			}
		}

		private void chkSelectAllOther_Click(object sender, RoutedEventArgs e)
		{
			if (null != theSequenceEditor.Children && theSequenceEditor.Children.Count > 0)
			{
				SetAllType(CPSCore.CPS.QuestionType.Other, chkSelectAllOther.IsChecked.Value);
			}
		}

		private void btnProbabilities_Click(object sender, RoutedEventArgs e)
		{
			//validating the selected charts have control questions
			bool hasControlQuestions = false;
			// Probability scoring needs at least one selected control question across the selected
			// charts. Without one, a message is shown and no score is created.
			foreach (var chart in m_Scoresheet.Charts.Where(i => i.Selected))
			{
				int count = chart.Questions.Where(i => i.Selected == true && i.Type == QuestionType.Control).Count();

				if (count > 0)
				{
					hasControlQuestions = true;
				}
			}

			if (hasControlQuestions)
			{
				// The scoring manager builds the score from m_Scoresheet for the CPSpro2010
				// serializer, and the navigation manager displays it.
				NavigationManager.ShowProbabilitiesDialog(ScoringManager.Manager.CreateProbabilityScore(SerializerKind.CPSpro2010, m_Scoresheet));
			}
			else
			{
				MessageBox.Show(I18n.tr("cpsproi18n_chartquestionsselectiondialog_probabilities_requires_comparison"));
			}
		}

		private void btnObjectiveScoring_Click(object sender, RoutedEventArgs e)
		{
			// No selection check is made here, unlike probability scoring; the score is built from
			// the whole scoresheet state.
			NavigationManager.ShowObjectiveScoringDialog(ScoringManager.Manager.CreateOssScore(SerializerKind.CPSpro2010, m_Scoresheet));
		}

        private void btnEmpiricalScoring_Click(object sender, RoutedEventArgs e)
        {
            NavigationManager.ShowEmpiricalScoringDialog(ScoringManager.Manager.CreateEssScore(SerializerKind.CPSpro2010, m_Scoresheet));
        }

		private void btnResponseMagnitude_Click(object sender, RoutedEventArgs e)
		{
			NavigationManager.ShowResponseMagnitudes(ScoringManager.Manager.CreateResponseMagnitudesScoresheet(SerializerKind.CPSpro2010, m_Scoresheet));
		}

		/// <summary>
		/// Each setter writes the opposite mode first, so the two properties stay inverses when set
		/// through either wrapper. Calling SetValue directly on one property does not update the
		/// other.
		/// </summary>
		public bool IsStandaloneMode
		{
			get { return (bool)GetValue(IsStandaloneModeProperty); }
			set {
                SetValue(IsServiceModeProperty, !value);
                SetValue(IsStandaloneModeProperty, value);
			}
		}
		public static readonly DependencyProperty IsStandaloneModeProperty =
			DependencyProperty.Register("IsStandaloneMode", typeof(bool), typeof(ChartQuestionsSelectionDialog), new UIPropertyMetadata(true));

		public bool IsServiceMode
		{
			get { return (bool)GetValue(IsServiceModeProperty); }
			set {
                SetValue(IsStandaloneModeProperty, !value);
                SetValue(IsServiceModeProperty, value);
			}
		}
		public static readonly DependencyProperty IsServiceModeProperty =
			DependencyProperty.Register("IsServiceMode", typeof(bool), typeof(ChartQuestionsSelectionDialog) , new UIPropertyMetadata(false));

		/// <summary>
		/// Backing field for the style flag. The setter applies or removes the
		/// Dialog_DarkBackgroundShader style on every assignment. If that key is missing,
		/// TryFindResource returns null and the border is left unstyled.
		/// </summary>
		bool _applyBackgroundBorderStyle = true;
		public bool ApplyBackgroundBorderStyle
		{
			get
			{
				return _applyBackgroundBorderStyle;
			}
			set
			{
				_applyBackgroundBorderStyle = value;

				if( value )
				{
					theBackgroundBorder.Style = (Style)TryFindResource("Dialog_DarkBackgroundShader");
				}
				else
				{
					theBackgroundBorder.Style = (Style)null;
				}
			}
		}

		public void Destroy()
		{
		}

	}
}
