using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;

using CPSProUI.Controls;
using CPSProUI.PrintControls;
using CPSProUI.Providers;
using Prinonia.Polygraph.Analysis;
using Prinonia.Core.IO;
using CPSProUI.DialogControls;
using CPSProUI.i18n;

namespace CPSProUI
{
	/// <summary>
	/// User Control for Probabilities Dialog
	/// </summary>
	public partial class ProbabilitiesDialog : UserControl, INavigationDialog
	{
		/// <summary>
		/// Dialog Header
		/// </summary>
		public static readonly DependencyProperty HeaderProperty =
			DependencyProperty.Register("Header", typeof(string), typeof(ProbabilitiesDialog), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.None) );
		public string Header
		{
			get { return (string)GetValue(HeaderProperty); }
			set { SetValue(HeaderProperty, value); }
		}

		ProbabilityScore m_probScore;

		/// <summary>
		/// Initializes a new instance of the ProbabilitiesDialog class.
		/// </summary>
		public ProbabilitiesDialog(ProbabilityScore probScore)
		{
			InitializeComponent();
			m_probScore = probScore;
		}

		/// <summary>
		/// Dialog Loaded Event
		/// </summary>
		/// <param name="sender">Event Source</param>
		/// <param name="e">Event Parameters</param>
		private void root_Loaded(object sender, RoutedEventArgs e)
		{
			Header = I18n.tr("cpsproi18n_probabilitiesdia__probabilities");

			lblCharts.Content = m_probScore.Title;
			theDataGrid.Columns[0].Header = I18n.tr("cpsproi18n_probabilitiesdia__questions");
            theDataGrid.Columns[1].Header = I18n.tr("");
			theDataGrid.Columns[2].Header = I18n.tr("cpsproi18n_probabilitiesdia__truthful_probability");
			theDataGrid.Columns[3].Header = I18n.tr("cpsproi18n_probabilitiesdia__deceptive_probabilit");
			SetProbabilities();
		}

		/// <summary>
		/// Accept Button Event
		/// </summary>
		public event RoutedEventHandler CompleteAccept
		{
			add { AddHandler(CompleteAcceptEvent, value); }
			remove { RemoveHandler(CompleteAcceptEvent, value); }
		}
		/// <summary>
		/// Accept Button Event as Routed
		/// </summary>
		public static readonly RoutedEvent CompleteAcceptEvent =
			EventManager.RegisterRoutedEvent("CompleteAccept", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ProbabilitiesDialog));

		/// <summary>
		/// Raises the routed event
		/// </summary>
		void RaiseCompleteAcceptEvent()
		{
			RoutedEventArgs newEventArgs = new RoutedEventArgs(ProbabilitiesDialog.CompleteAcceptEvent);
			RaiseEvent(newEventArgs);
		}
		/// <summary>
		/// Accept Button Click Event
		/// </summary>
		/// <param name="sender">Event Source</param>
		/// <param name="e">Event Parameters</param>
		private void btnAccept_Click(object sender, RoutedEventArgs e)
		{
			RaiseCompleteAcceptEvent();

			NavigationManager.Navigate();
		}

		/// <summary>
		/// Cancel Button Event
		/// </summary>
		public event RoutedEventHandler CompleteCancel
		{
			add { AddHandler(CompleteCancelEvent, value); }
			remove { RemoveHandler(CompleteCancelEvent, value); }
		}
		/// <summary>
		/// Cancel Button Event as Routed
		/// </summary>
		public static readonly RoutedEvent CompleteCancelEvent =
			EventManager.RegisterRoutedEvent("CompleteCancel", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ProbabilitiesDialog));

		/// <summary>
		/// Raises the routed event
		/// </summary>
		void RaiseCompleteCancelEvent()
		{
			RoutedEventArgs newEventArgs = new RoutedEventArgs( ProbabilitiesDialog.CompleteCancelEvent );
			RaiseEvent(newEventArgs);
		}
		/// <summary>
		/// Cancel Button Click Event
		/// </summary>
		/// <param name="sender">Event Source</param>
		/// <param name="e">Event Parameters</param>
		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			RaiseCompleteCancelEvent();

			NavigationManager.Navigate();
		}

		/// <summary>
		/// Event for recalculate button
		/// </summary>
		/// <param name="sender">Event Source</param>
		/// <param name="e">Event Parameters</param>
		private void btnRecalculate_Click(object sender, RoutedEventArgs e)
		{
			double priorProbOfTruthfulness = 0.0;
			if(!double.TryParse(txtPriorProbabilityOfTruthfulness.Text, out priorProbOfTruthfulness))
				return;
			m_probScore.Recalculate(priorProbOfTruthfulness);
			SetProbabilities();
		}

		/// <summary>
		/// set the datagrid items
		/// </summary>
		private void SetProbabilities()
		{
			theDataGrid.Visibility = Visibility.Hidden;
			List<ProbabilityScoreRow> dataGridRows = new List<ProbabilityScoreRow>();
			int combinedSampleSize = 0;
			for (int i = 0; i < m_probScore.TotalsChart.QuestionsCount; ++i)
			{
				Question curQuestion = m_probScore.TotalsChart.GetQuestion(i);
				double curTruthful = curQuestion.ProbabilityTruthful;
				double curDeceptive = curQuestion.ProbabilityDeceptive;
				int maxN = 0;
				foreach (Channel channel in m_probScore.TotalsChart.Channels)
				{
					var chartScore = FindScore(channel.RelevantMeanZScores, curQuestion);
					maxN = Math.Max(maxN, chartScore.Count);
				}
				var row = new ProbabilityScoreRow(curQuestion.Label, maxN, curTruthful, curDeceptive);
				dataGridRows.Add(row);
				combinedSampleSize += maxN;
			}
			theDataGrid.ItemsSource = dataGridRows;
			lblCombinedN.Content = combinedSampleSize;
			lblCombinedTruthful.Content = String.Format("{0:0.0000}", m_probScore.CombinedProbabilityTruthful);
			lblCombinedDeceptive.Content = String.Format("{0:0.0000}", m_probScore.CombinedProbabilityDeceptive);
			theDataGrid.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// find a score and return it
		/// </summary>
		/// <param name="scores">list of scores to find from</param>
		/// <param name="question">question to search for</param>
		/// <returns>the score object</returns>
		private Score FindScore(List<Score> scores, Question question)
		{
			foreach (Score score in scores)
			{
				if (String.Compare(score.Question.Label, question.Label, true) == 0)
				{
					return score;
				}
			}
			return null;
		}

		/// <summary>
		/// click event for save button
		/// </summary>
		/// <param name="sender">Event Source</param>
		/// <param name="e">Event Parameters</param>
		private void btnSave_Click(object sender, RoutedEventArgs e)
		{
			var fileList = SubjectProvider.ActiveSubject.Subject.GetObjectsFileInfo<ProbabilityScore>();
			NewSerializableObject theNewSerializableObject = new NewSerializableObject(m_probScore);
			theNewSerializableObject.SetItems(fileList);
			var defaultFilename = m_probScore.GetNewName(SerializerKind.CPSpro2010);

			theNewSerializableObject.FileName = defaultFilename;

			ModalDialogDelegate mdd = new ModalDialogDelegate(I18n.tr("cpsproi18n_prob_scoring_save_dialog_title"), HandleSave,
				delegate(object a, RoutedEventArgs b)
				{

				});

			NavigationManager.ShowModalDialog(theNewSerializableObject, mdd);
		}

		/// <summary>
		/// Event Handles user providing new name when saving the Probability Score
		/// </summary>
		/// <param name="modalDialog">Modal Dialog</param>
		/// <param name="ev">Event Parameters</param>
		private void HandleSave(object modalDialog, RoutedEventArgs ev)
		{
			var dialog = (modalDialog as ModalDialog).Control as NewSerializableObject;
			ISerializableObject serializableObject = dialog.SerializableObject;
			string fileName = dialog.FileName;

			serializableObject.SetFileNameWithoutExtension(fileName);

			// update the filename so save will update the correct file.
			if( System.IO.File.Exists(serializableObject.GetFullPath(SerializerKind.CPSpro2010)))
			{
				// File is already saved.  Confirm we want to overwrite it.
				MessageBoxResult replace = NavigationManager.ShowConfirmation(I18n.tr("cpsproi18n_probability_scoring_confirm_existing_ss"), I18n.tr("cpsproi18n_overwrite_existing_scoresheet_error_dialog_title"));
				if (replace == MessageBoxResult.No)
					return;
			}

			try
			{
				serializableObject.Save(SerializerKind.CPSpro2010);
			}
			catch (Exception e)
			{
				Log.LogError(string.Empty, e);
				NavigationManager.ShowError(I18n.tr("cpsproi18n_probabilitiesdia__error_saving_scores"), "");
			}
		}

		/// <summary>
		/// click event for the print button
		/// </summary>
		/// <param name="sender">Event Source</param>
		/// <param name="e">Event Parameters</param>
		private void btnPrint_Click(object sender, RoutedEventArgs e)
		{
			NavigationManager.ShowPrintDialog(new PrintProbabilitesPlugin(m_probScore)); 
		}

		/// <summary>
		/// simple class for holding data on an individual row data
		/// </summary>
		private class ProbabilityScoreRow
		{
			/// <summary>
			/// Initializes a new instance of the ProbabilityScoreRow class.
			/// </summary>
			/// <param name="label">question label to display</param>
			/// <param name="count">number of question presentations, n</param>
			/// <param name="truthful">probabilty of truthful</param>
			/// <param name="deceptive">probability of deceptive</param>
			public ProbabilityScoreRow(string label, int count, double truthful, double deceptive)
			{
				Label = label;
				Count = count;
				ProbabilityOfTruthfulness = truthful;
				ProbabilityOfDeceptiveness = deceptive;
			}

			/// <summary>
			/// Gets the question label
			/// </summary>
			public string Label
			{
				get;
				private set;
			}

			/// <summary>
			/// Gets the number of question presentations, n
			/// </summary>
			public int Count
			{
				get;
				private set;
			}

			/// <summary>
			/// Gets the probability of truthful
			/// </summary>
			public double ProbabilityOfTruthfulness
			{
				get;
				private set;
			}

			/// <summary>
			/// Gets the probability of being deceptive
			/// </summary>
			public double ProbabilityOfDeceptiveness
			{
				get;
				private set;
			}
		}

		/// <summary>
		/// method for destroying the page.
		/// </summary>
		public void Destroy()
		{
		}
	}
}
