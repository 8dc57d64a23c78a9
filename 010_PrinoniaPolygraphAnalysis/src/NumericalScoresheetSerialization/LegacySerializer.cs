/*
 * Reads a legacy fixed-width numerical scoresheet into a NumericalScore. F90 helpers consume the
 * stream field by field, so each read must match the record layout in order. The header holds the
 * name, the creation date and time, and a 15-entry saved-chart mask. Then come 15 chart blocks,
 * each with question numbers, question slots, timings, six channels of values and four flag rows,
 * and last a block of 15 × 5 channel comments. CanDeserialize always declines and Serialize
 * throws, so this type only reads.
 */
using Prinonia.Core;
using Prinonia.Core.Config;
using Prinonia.Core.IO;
using Prinonia.FortranInterop;
using Prinonia.Polygraph.Analysis;
using System;
using System.IO;
using System.Text;

namespace Prinonia.Polygraph.Analysis.NumericalScoresheetSerialization
{
    /// <summary>
    /// Deserializes *.SS files using legacy Fortran IO
    /// </summary>
    public class LegacySerializer : Serializer<NumericalScore>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="serialization">Inherited from abstract base class</param>
        /// <param name="config">Inherited from abstract base class</param>
        public LegacySerializer(ISerialization serialization, IReadOnlyConfig config) : base(serialization, config)
        {
        }

        /// <summary>
        /// Determines whether or not this deserializer can properly deserialize the provided evidence
        /// </summary>
        /// <param name="evidence">First few bytes of the file in question</param>
        /// <returns>True if deserializer can understand the evidence</returns>
        public override bool CanDeserialize(byte[] evidence)
        {
            // no legacy serializer should be deserializing, so fail fast always
            return false;
        }

        /// <inheritdoc/>
        protected override NumericalScore Deserialize(Stream inputStream, Encoding encoding)
        {
            // The score is created before anything is read so that header fields can be set on it
            // as they are parsed.
            NumericalScore score = ScoringManager.Manager.CreateNumericalScore(SerializerKind.CPSpro2010, FilePath);

            // Only ever used as a scratch target for skipping separator bytes. No read below asks
            // for more than 3 bytes, so 5 is enough.
            byte[] newLine = new byte[5];
            score.Name = F90.readString(inputStream, 37, encoding).Trim();
            // The 12-character date field goes through DateTime.Parse with the current culture. A
            // blank or malformed field throws FormatException and ends the load.
            DateTime datePart1 = DateTime.Parse(F90.readString(inputStream, 12, encoding));
            string timePart1 = F90.readString(inputStream, 8, encoding);
            // The 8-character time is split by fixed offsets as HH:MM:SS. "14:05:09" gives hours
            // 14, minutes 5 and seconds 9. Only year, month and day are taken from datePart1.
            score.SetCreated(new DateTime(datePart1.Year, datePart1.Month, datePart1.Day, int.Parse(timePart1.Substring(0, 2)), int.Parse(timePart1.Substring(3, 2)), int.Parse(timePart1.Substring(6, 2))));
            F90.read(inputStream, newLine, 0, 2);

            // One flag per chart. Every chart block is parsed, but a chart is kept only when its
            // flag is set.
            bool[] savedCharts = F90.readBools2W(inputStream, 15);

            F90.read(inputStream, newLine, 0, 2);
            // All 15 blocks are read in full, even for charts that are not saved, because skipping
            // one would shift every later field.
            for (int i = 0; i < 15; i++)
            {
                var chart = new Chart((i + 1).ToString());
                int[] questionNumbers = new int[6];

                for (int j = 0; j < 6; j++)
                {
                    // Six 3-character, 1-based question numbers. They are used after the flag rows
                    // to map selection flags to questions. A blank field makes int.Parse throw.
                    questionNumbers[j] = int.Parse(F90.readString(inputStream, 3, encoding));
                }

                F90.read(inputStream, newLine, 0, 2);

                for (int j = 0; j < 60; j++)
                {
                    string inputQuestion = F90.readString(inputStream, 3, encoding);
                    // Each non-blank slot of the 60 adds one Question in order. QuestionsCount is
                    // therefore the number of non-blank slots, wherever they sit.
                    if (inputQuestion.Trim().Length > 0)
                    {
                        var question = new Question();
                        chart.AddQuestion(question);
                    }
                }

                F90.read(inputStream, newLine, 0, 3);

                int[] timings = new int[3];
                for (int j = 0; j < 3; j++)
                {
                    timings[j] = int.Parse(F90.readString(inputStream, 2, encoding));
                }

                F90.read(inputStream, newLine, 0, 2);

                for (int j = 0; j < 6; j++)
                {
                    Channel channel = new Channel();

                    for (int k = 0; k < 60; k++)
                    {
                        int value = int.Parse(F90.readString(inputStream, 3, encoding));

                        // Every channel row holds 60 values, but only the first QuestionsCount
                        // become scores, paired by position. With 4 questions, values 0 to 3
                        // attach to questions 0 to 3, and the other 56 are read and dropped.
                        if (k < chart.QuestionsCount)
                        {
                            channel.AddScore(new Score(channel, chart.GetQuestion(k), value));
                        }
                    }

                    if (j == 0 && score.ScoreRespirationChannelsSeparately)
                    {
                        chart.AddChannel(channel);
                    }
                    else if (j == 4 && score.ScorePlethysmograph)
                    {
                        chart.AddChannel(channel);
                    }
                    else
                    {
                        chart.AddChannel(channel);
                    }
                }

                F90.read(inputStream, newLine, 0, 2);
                F90.read(inputStream, newLine, 0, 2);

                //4 lines
                bool[][] booleanArray = new bool[4][];
                // Four flag rows, each a 1-byte lead, 15 single-width booleans and a 2-byte
                // terminator. Only row 0 is used below.
                for (int j = 0; j < 4; j++)
                {
                    F90.read(inputStream, newLine, 0, 1);
                    booleanArray[j] = F90.readBools1W(inputStream, 15);
                    F90.read(inputStream, newLine, 0, 2);
                }

                // In the first flag row, entry 0 is the chart's own selection. Entries 1 to 6
                // select questions through questionNumbers; later entries have no question number.
                chart.Selected = booleanArray[0][0];

                for (int j = 1; j <= questionNumbers.Length; j++)
                {
                    if (booleanArray[0][j] == true)
                    {
                        // The stored number is 1-based. If questionNumbers[0] is 3 and flag 1 is
                        // set, question index 2 is selected. The number must name one of the
                        // questions added above.
                        int qIndex = (questionNumbers[j - 1] - 1);
                        chart.GetQuestion(qIndex).Selected = true;
                    }
                }

                F90.read(inputStream, newLine, 0, 1);
                F90.read(inputStream, newLine, 0, 1);
                F90.read(inputStream, newLine, 0, 2);

                if (savedCharts[i])
                {
                    score.AddChart(chart);
                }
            }

            // Comments follow all chart blocks: 15 groups of five 24-character fields, one per
            // channel index 0 to 4.
            for (int i = 0; i < 15; i++)
            {
                //5 lines
                for (int j = 0; j < 5; j++)
                {
                    F90.read(inputStream, newLine, 0, 1);
                    string comment = F90.readString(inputStream, 24, encoding).Trim();

                    // i counts the charts actually added. When a chart was not saved, later
                    // comment groups land on kept charts by position. Groups at or beyond
                    // ChartsCount are read and discarded.
                    if (i < score.ChartsCount)
                    {
                        score.GetChart(i).GetChannel(j).Comments = comment;
                    }

                    F90.read(inputStream, newLine, 0, 2);
                }
            }
            return score;
        }

        /// <inheritdoc/>
        protected override void Serialize(NumericalScore scoresheet, Stream stream)
        {
            // Writing this layout is not offered, so callers always get NotSupportedException.
            throw new NotSupportedException("Legacy scoresheets cannot be written.");
        }

        /// <inheritdoc/>
        public override string GetSerializationDirectoryName()
        {
            return ".";
        }

        /// <inheritdoc/>
        public override string GetFileExtension()
        {
            return "SS*";
        }
    }
}
