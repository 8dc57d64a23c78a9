using System;
using System.Collections.Generic;
using System.Linq;

using CPSCore.CPS;

using Prinonia.Core;
using Prinonia.Core.IO;


namespace Prinonia.Polygraph.Analysis {
	/// <summary>
	/// Composite Scoresheet is a class that calculates score based on 'Composite Scoring'.
	/// </summary>
	public class CompositeScoresheet : Scoresheet {
		/// <summary>
		/// Weights for respiration, cardio and skin, in the same order as _descTypes. They are
		/// renormalised over the areas present for each question.
		/// </summary>
		private static double[] _wt = {0.2531d, 0.5d, 0.2468d};

		private static Enum[][] _descTypes = {
			// Respiration
			new Enum[] {SignalDescriptor.DescriptorType.Respiration},
			// Cardio
			new Enum[] {SignalDescriptor.DescriptorType.Cardiovascular},
			// EDA
			new Enum[] {SignalDescriptor.DescriptorType.Electrodermal, SignalDescriptor.DescriptorMethod.Conductance}
		};



		internal CompositeScoresheet(SerializerKind serializerKind, CPSCore.CPS.Subject subject, IEnumerable<CPSCore.CPS.Chart> selectedCharts, IUserProfileManager profileManager)
			: base(serializerKind, subject, profileManager) {
			// Ensure none of the scoresheet's charts are marked as composite elements.
			// Each one specifically marked below via the 'selectedCharts' argument. This allows
			// for only certain charts to be 'selected' as composite charts
			foreach (var chart in Charts) {
				chart._isCompositeElement = false;
			}

			foreach (CPSCore.CPS.Chart chart in selectedCharts) {
				Chart myChart = GetChart(chart);
				if (myChart != null) {
					myChart._isCompositeElement = true;
					// Set composite chart questions to follow the chart's selection
					foreach (Question question in myChart.Questions) {
						// A composite chart's questions copy the chart's Selected state at
						// construction time only.
						question.Selected = myChart.Selected;
					}
				}
			}
		}



		private void DoCompositeScores() {
			//Step 1: Create temporary array for holding information for each question/chart/area.
			List<Chart> compositeCharts = Charts.Where(c => c._isCompositeElement).ToList();

			// The last dimension is the question index, so a chart with more than 60 questions
			// would overflow these arrays.
			double[,,] compositeSumArray = new double[compositeCharts.Count, 3, 60];
			bool[,,] compositeInclusionArray = new bool[compositeCharts.Count, 3, 60];

			//Step 2: Loop each area (0->2)
			for (int i = 0; i < 3; i++) {
				Enum[] descriptors = _descTypes[i];

				// Min and max are taken per area across all selected composite charts and
				// questions. A question with no usable channel does not contribute to them.
				double channelMin = Double.MaxValue;
				double channelMax = Double.MinValue;

				//Loop through the selected charts
				for (int j = 0; j < compositeCharts.Count; j++) {
					Chart cChart = compositeCharts[j];

					if (!cChart.Selected)
						continue;

					//Step 3: Loop through each question, and perform sums on charts that have the correct area
					for (int k = 0; k < cChart.QuestionsCount; k++) {
						Question cQuestion = cChart.GetQuestion(k);
						if (!cQuestion.Selected)
							continue;

						double curSum = 0;
						//Need to loop channels to get the proper sums. Can have there be multiple respiration channels for instance
						Channel[] channels = cChart.GetChannels(descriptors);
						bool foundChannel = false;

						if (channels.Length > 0) {
							int totalMeasurements = 0;
							foreach (Channel channel in channels) {
								//Only use scores not being ignored
								Score currentScore = channel.GetScore(cQuestion);
								if (currentScore != null && !currentScore.IsIgnored) {
									curSum += channel.GetScore(cQuestion).ZScore;
									totalMeasurements++;
									foundChannel = true;
								}

							}
							
							// Averages the z-scores of the non-ignored channels in this area, e.g.
							// z-scores 1.2 and 0.4 give 0.8.
							if (totalMeasurements > 0)
								curSum = curSum / totalMeasurements;
						}



						if (foundChannel && curSum < channelMin) {
							channelMin = curSum;
						}

						if (foundChannel && curSum > channelMax) {
							channelMax = curSum;
						}

						compositeSumArray[j, i, k] = curSum;
						compositeInclusionArray[j, i, k] = foundChannel;
					} // End for
				} // End for

				// When no spread exists, or nothing was visited, the whole area is dropped instead
				// of dividing by zero.
				if (channelMax <= channelMin) {
					//Set all inclusions for this area to false;
					for (int j = 0; j < compositeCharts.Count; j++) {
						Chart cChart = compositeCharts[j];

						if (!cChart.Selected)
							continue;

						for (int k = 0; k < cChart.QuestionsCount; k++) {
							compositeInclusionArray[j, i, k] = false;
							compositeSumArray[j, i, k] = 0.0;
						}
					}
				}

				//Step 4: Standardize each value 
				for (int j = 0; j < compositeCharts.Count; j++) {
					Chart cChart = compositeCharts[j];

					if (!cChart.Selected)
						continue;

					for (int k = 0; k < cChart.QuestionsCount; k++) {
						Question cQuestion = cChart.GetQuestion(k);

						//Only do this if there is a channel that matches the question/chart/descriptor index
						if (compositeInclusionArray[j, i, k] && Math.Abs(channelMax - channelMin) > 0.0d) {
							// Min-max scaling to 0..1, e.g. with min -1 and max 3 a value of 1
							// becomes 0.5.
							compositeSumArray[j, i, k] = (compositeSumArray[j, i, k] - channelMin) / (channelMax - channelMin);
						}
					}
				}
			}

			//Step 5: Weight the scores based on the individual 'contribution'
			double[] currentChartWeights = new double[3];
			for (int j = 0; j < compositeCharts.Count; j++) {
				Chart cChart = compositeCharts[j];

				if (!cChart.Selected)
					continue;

				for (int k = 0; k < cChart.QuestionsCount; k++) {
					Question cQuestion = cChart.GetQuestion(k);

					double totalWeight = 0;

					//Calculate weight contribution for this chart/question 
					for (int i = 0; i < 3; ++i) {
						if (compositeInclusionArray[j, i, k]) {
							totalWeight += _wt[i];
						}
					}

					// Renormalises over the areas present, e.g. with only cardio and skin present,
					// cardio gets 0.5/0.7468, about 0.67.
					for (int i = 0; i < 3; ++i) {
						currentChartWeights[i] = 0.0;
						if (totalWeight > 0.0) {
							currentChartWeights[i] = _wt[i] / totalWeight;
						}
					} // End for

					totalWeight = 0.0;
					int weightCount = 0;

					for (int i = 0; i < 3; i++) {
						if (compositeInclusionArray[j, i, k]) {
							totalWeight += currentChartWeights[i] * compositeSumArray[j, i, k];
							weightCount++;
						}
					}

					cQuestion.WeightedSum = 0.0;
					if (weightCount > 0) {
						// Scaled to a percentage and capped at 99; a question with no included
						// area gets 0.
						cQuestion.WeightedSum = Math.Min(totalWeight * 100, 99);
					}

				} //End for
			}    //End for
		}



		/// <summary>
		/// Composite scoring reads z-scores, so the standard scoring pass must run first.
		/// </summary>
		protected override void MarshalAndScore() {
			// For composites we need to call the base implementation of the function
			// which runs standard scoring for the scoresheet.
			base.MarshalAndScore();

			// After basic rescoring operations are completed we can 'composite' score 
			// the individual questions
			DoCompositeScores();
		}
	}
}
