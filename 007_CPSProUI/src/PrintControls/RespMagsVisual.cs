/*
 * Builds a print page of response magnitude scores. It has a header row with the subject, the
 * examiner and the exam and print timestamps, then a three-column grid of bar charts. When more
 * than one chart is selected, a totals chart follows.
 */
namespace CPSProUI.PrintControls
{
	using System;
	using CPSProUI.Providers;
	using Prinonia.Polygraph.Analysis;
	using System.Windows.Controls;
	using System.Windows;

	public class RespMagsVisual : BasePrintVisual
	{
		private ResponseMagnitudeScore m_responseScores;
		private SubjectProvider m_subjectProvider;
		private const int NUM_OF_COLUMNS = 3;

		public RespMagsVisual(ResponseMagnitudeScore respScore)
		{
			InitializeComponent();

			m_responseScores = respScore;

			theContentsGrid.Children.Clear();

			// Reuses the active subject's provider when the context has a subject and it is the
			// very subject of these scores. Otherwise a new provider is created for that subject.
			m_subjectProvider = UIContext.CurrentContext.HasSubject && Providers.SubjectProvider.ActiveSubject.Subject == m_responseScores.Subject ? 
				Providers.SubjectProvider.ActiveSubject : Providers.SubjectProvider.Create(m_responseScores.Subject);

			if (m_responseScores != null)
			{
				var examDate = m_responseScores.GetDateTimeOfExam().ToString("yyyy/MM/dd");
				// "HH" is a 24-hour clock, so morning and evening times print differently.
				var examTime = m_responseScores.GetDateTimeOfExam().ToString("HH:mm.ss");
				var examinerName = m_responseScores.GetExaminerName();
				var subjectId = m_subjectProvider.ID;
				var subjectName = m_subjectProvider.FullName;
				// The print date and time come from the local clock at construction, not at the
				// moment of printing.
				var printDate = DateTime.Now.ToString("yyyy/MM/dd");
				var printTime = DateTime.Now.ToString("HH:mm.ss");

				LoadHeaderRow("Response Magnitudes", subjectId, subjectName, examDate, examTime, printDate, printTime, examinerName);

				LoadContent();
			}
			UpdateLayout();
		}

		private void LoadContent()
		{
			if (m_responseScores != null && m_responseScores.SelectedCharts != null && m_responseScores.SelectedChartsCount > 0)
			{
				var numOfCharts = m_responseScores.SelectedChartsCount;
				var numOfColumns = NUM_OF_COLUMNS;

				// set/create the columns
				AddContentColumns(numOfColumns);

				// set/create the rows
				var numOfRows = (numOfCharts / numOfColumns);
				// Integer division floors the row count, with a minimum of one: 2 charts give 1
				// row and 7 give 2.
				if (numOfRows < 1) numOfRows = 1;
				AddContentRows(numOfRows);

				int row = 0;
				int col = 0;
				foreach (var theChart in m_responseScores.SelectedCharts)
				{
					// Chart k lands in column k % 3 and grid row 2*(k/3)+1, so charts fill only
					// odd grid rows. With 4 charts the positions are (1,0), (1,1), (1,2) and
					// (3,0).
					AddBarChart(theChart, (row * 2) + 1, col, m_responseScores.GetChartName(theChart, i18n.I18n.tr("cpsproi18n_resp_magnitudes__chart_label")));
					col++;
					if (col >= numOfColumns)
					{
						col = 0;
						row++;
					}
				}
				if (numOfCharts > 1)
				{
					RowDefinition theRow = new RowDefinition();
					theContentsGrid.RowDefinitions.Add(theRow);
					RDRows.Add(theRow);
					// The totals chart takes the next free slot: with 4 charts that is row 3,
					// column 1, and with 3 charts it is row 3, column 0.
					AddBarChart(m_responseScores.TotalsChart, (row * 2) + 1, col, i18n.I18n.tr("cpsproi18n_resp_magnitudes_sorted_totals"));
				}
			}

			UpdateLayout();
		}

		private void AddBarChart(Chart theChart, int row, int col, string header)
		{
			if (theChart == null)
				return;

			NewBarChart theNewBarChart = new NewBarChart();
			theNewBarChart.Margin = new Thickness(15, 15, 15, 15);
			theNewBarChart.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
			theNewBarChart.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
			theNewBarChart.SetValue(Grid.RowProperty, row);
			theNewBarChart.SetValue(Grid.ColumnProperty, col);
			theNewBarChart.Header = header;
			theContentsGrid.Children.Add(theNewBarChart);
			theNewBarChart.SetChart(theChart);
		}
	}
}
