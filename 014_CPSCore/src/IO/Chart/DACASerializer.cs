/*
 * Reads and writes a fixed-column text chart format made of four blocks in order: "key: value"
 * header lines, a numbered event list with wrapped statements, event windows giving begin, end and
 * answer sample numbers, and a sample table with one 11-character column per channel. Deserialize
 * reads the lines once. The `section` field acts as a small state machine, and it switches when a
 * block's header row matches one of three regexes. Header values, events, yes/no/ans marks and raw
 * channel samples are collected into locals, and the Chart is built only after the stream ends.
 * Serialize does the reverse: AddHeaderNData fills the parallel name and data lists, which fix the
 * column order that every later block relies on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using CPSCore.CPS;
using Prinonia.Core;
using Prinonia.Core.Config;
using Prinonia.Core.IO;

namespace CPSCore.IO.Chart
{
	using Chart = CPSCore.CPS.Chart;

	/// <summary>
	/// Converts between a Chart and the text layout read by Deserialize and written by Serialize.
	/// The nested Event and Answer classes hold intermediate rows in both directions.
	/// </summary>
	public class DACASerializer : Serializer<Chart>
	{
		/// <summary>
		/// Block names, indexed by the values of `section`. "data" must stay last, because the
		/// parser compares `section` against `sections.Length - 1` to decide whether block header
		/// rows are still searched for.
		/// </summary>
		private static string[] sections = new string[] { "headers", "events", "event windows", "data" };
		/// <summary>
		/// Maps three-letter month abbreviations to 1..12 for the "Chart Date" header. The parser
		/// loops over the keys and compares them case-insensitively, so "mar" and "MAR" both give
		/// 3. Text that matches no key leaves the month unchanged.
		/// </summary>
		private static Dictionary<string, int> _months = new Dictionary<string, int>();
		/// <summary>
		/// Index into `sections` for the block being parsed. Deserialize resets it to 0 (headers)
		/// at its start, so a reused instance begins each read in the header block.
		/// </summary>
		private int section;

		public DACASerializer(ISerialization serialization, IReadOnlyConfig config) : base(serialization, config)
		{
		}

		/// <summary>
		/// Fills the shared month table once per type. Every instance reads the same dictionary.
		/// </summary>
		static DACASerializer()
		{
			_months.Add("Jan", 1);
			_months.Add("Feb", 2);
			_months.Add("Mar", 3);
			_months.Add("Apr", 4);
			_months.Add("May", 5);
			_months.Add("Jun", 6);
			_months.Add("Jul", 7);
			_months.Add("Aug", 8);
			_months.Add("Sep", 9);
			_months.Add("Oct", 10);
			_months.Add("Nov", 11);
			_months.Add("Dec", 12);
		}

		/// <summary>
		/// Collapses any run of whitespace, including tabs, to one space before statements are
		/// wrapped. The wrapping loop in Serialize then only has to look for single spaces.
		/// </summary>
		protected static Regex regexMultiSpaces = new Regex(@"\s+", RegexOptions.Compiled);

		/// <summary>
		/// Returns false for every byte sample, so this serializer never claims a file by its
		/// content.
		/// </summary>
		public override bool CanDeserialize(byte[] evidence)
		{
			return false;
		}

		// DACA files lie beside the subject's files, named <name>.<two-digit chart number>A.
		public override string GetSerializationDirectoryName()
		{
			return ".";
		}

		public override string GetFileExtension()
		{
			return "A";
		}

		/// <summary>
		/// Parses the text in one pass. It ends by turning each event either into an annotation
		/// (begin equals end) or into a question, and it resamples every channel. Header defaults
		/// are used when a header is missing. For example, with no "Number of samples" line the
		/// exam end equals the exam start.
		/// </summary>
		protected override Chart Deserialize(Stream inputStream, Encoding encoding)
		{
			// Both times here are replaced at the end of the method from the parsed date, time,
			// sample count and frequency.
			section = 0;
			ChartUpdateInfo updateInfo = new ChartUpdateInfo();
			updateInfo.ExamEnd = DateTime.Now;
			updateInfo.ExaminerName = string.Empty;
			updateInfo.ExamStart = DateTime.Now;
			updateInfo.Instrument = InstrumentType.Unknown;

			// These defaults are all within range for the DateTime constructor used after the
			// loop, so a file without date or time headers still builds.
			int month = 1;
			int day = 1;
			int year = 70;
			int hour = 1;
			int minute = 0;
			// File-wide sample rate taken from "Fastest Sample Rate". Channels are created with
			// the value it holds at the moment their label is seen, and it also converts sample
			// numbers to seconds for events.
			int frequency = 1;
			int samples = 0;
			decimal version = 0m;
			// Channel columns are kept in file order in `channelOrder`, including labels that have
			// no channel. This keeps data column k aligned with header label k. `events` is keyed
			// by event number, and `answers` holds the yes/no/ans marks from the data label
			// column.
			Dictionary<string, Channel> channels = new Dictionary<string, Channel>();
			List<string> channelOrder = new List<string>();
			Dictionary<int, Event> events = new Dictionary<int, Event>();
			List<Answer> answers = new List<Answer>();
			Chart chart = null;
			// Passing true lets a byte order mark choose the encoding. Serialize writes UTF-8 with
			// such a mark.
			using (StreamReader reader = new StreamReader(inputStream, true))
			{
				// The three header rows are matched by word sequence with any whitespace between
				// the words and in any case, so column spacing does not matter.
				Regex regexHeader = new Regex(@"Event\s+Label\s+Statement", RegexOptions.IgnoreCase | RegexOptions.Compiled);
				Regex regexEventWindowHeader = new Regex(@"Event\s+Label\s+Begin\s+End\s+Answer", RegexOptions.IgnoreCase | RegexOptions.Compiled);
				Regex regexDataHeader = new Regex(@"Sample\s+Time\s+Label", RegexOptions.IgnoreCase | RegexOptions.Compiled);

				string line = null;
				// Reads the first line here so the for loop can test it for null before each body
				// runs.
				if (!reader.EndOfStream)
				{
					line = reader.ReadLine();
				}

				section = 0;
				Event currentEvent = null;
				bool empty = false;
				// Column where the event statement text starts. 16 is used until the event header
				// row gives the real position.
				int offset = 16;
				for (; line != null; line = reader.ReadLine())
				{
					// A blank line sets `empty`, and nothing resets it. After the first blank
					// line, every later line, data rows included, is tested against the block
					// header regexes.
					if (string.IsNullOrWhiteSpace(line))
					{
						empty = true;
						continue;
					}

					bool skipSearch = false;
					if (empty || section < sections.Length - 1)
					{
						if(regexHeader.IsMatch(line))
						{
							section = 1;
							skipSearch = true;
							// "Event    Label Statement" gives 15, which matches Serialize's 5+9+1
							// layout. String.IndexOf is case-sensitive, so a lowercase header
							// gives -1, and any value under 12 falls back to 16.
							offset = line.IndexOf("Statement");
							if (offset < 12)
							{
								offset = 16;
							}
						}
						else if (regexEventWindowHeader.IsMatch(line))
						{
							section = 2;
							skipSearch = true;
						}
						else if (regexDataHeader.IsMatch(line))
						{
							section = 3;
							skipSearch = true;
							// The first 24 characters are the Sample (6), Time (9) and Label (9)
							// columns. Channel labels follow in 11-character columns. For example,
							// "Sample     Time    Label" is exactly 24 characters long.
							line = line.Substring(24);
							while (line.Length > 0)
							{
								// GetStringSegment trims the length for a short last column. Blank
								// labels are skipped and do not enter `channelOrder`.
								string channelLabel = GetStringSegment(line, 0, 11).Trim();
								if (channelLabel != string.Empty)
								{
									channelOrder.Add(channelLabel);
									if (!channels.ContainsKey(channelLabel))
									{
										// Uses the current `frequency`, so "Fastest Sample Rate"
										// must come before the data header to take effect.
										// Channels already created from "Sample Rate (Hz)" headers
										// are kept as they are. Unknown labels give null and get
										// no channel, but they remain in `channelOrder`.
										Channel channel = CreateChannelFromDACALabel(channelLabel, frequency);
										if (channel != null)
										{
											channel.ActiveTimeRegion = TimeRange.Whole;
											channels.Add(channelLabel, channel);
										}
									}
								}

								line = line.Substring(11);
							}
						}
					}

					// Lines that were block header rows are not parsed again as content of the
					// block they open.
					if (!skipSearch)
					{
						string tag = sections[section];

						switch (tag)
						{
							case "headers":
							{
								// The "Sample Rate (Hz)" check comes first among the prefix
								// checks. For "Sample Rate (Hz)- EDA1: 60", the label is "Sample
								// Rate (Hz)- EDA1", and removing the 17-character prefix and
								// trimming leaves "EDA1". The channel gets the file-wide
								// `frequency` current at this line.
								if (CompareHeader(line, "Sample Rate (Hz)"))
								{
									string label = GetHeaderLeabel(line);
									string val = GetHeaderValue(line);
									string channelLabel = label.Substring("Sample Rate (Hz)-".Length).Trim();
									if (val == null || string.IsNullOrWhiteSpace(label))
									{
										break;
									}

									int channelFrequency = frequency;
									int.TryParse(val.Trim(), out channelFrequency);
									Channel channel = CreateChannelFromDACALabel(channelLabel, frequency);
									if (channel != null && !channels.ContainsKey(channelLabel))
									{
										channel.ActiveTimeRegion = TimeRange.Whole;
										channels.Add(channelLabel, channel);
									}
								}
								else if (CompareHeader(line, "Chart Date"))
								{
									// Parses values such as "05Mar24": the day is 5, "Mar" gives
									// 3, and the year 24 becomes 2024. Two-digit years of 70 or
									// more go to the 1900s, so "98" gives 1998. This reverses the
									// day, month-abbreviation and two-digit-year form written by
									// Serialize.
									Regex regex = new Regex(@"(\d+)([a-z]+)(\d+)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
									string headerValue = GetHeaderValue(line);
									if (headerValue == null)
									{
										break;
									}

									Match date = regex.Match(headerValue.Trim());
									if (date.Success && date.Groups.Count > 3)
									{
										int.TryParse(date.Groups[1].Value, out day);
										foreach (string key in _months.Keys)
										{
											if (string.Compare(date.Groups[2].Value, key, true) == 0)
											{
												month = _months[key];
												break;
											}
										}
										int.TryParse(date.Groups[3].Value, out year);
										if (year < 70)
										{
											year += 2000;
										}
										else
										{
											year += 1900;
										}
									}
								}
								else if (CompareHeader(line, "Time"))
								{
									Regex regex = new Regex(@"(\d+):(\d+)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
									string headerValue = GetHeaderValue(line);
									if (headerValue == null)
									{
										break;
									}
									
									Match time = regex.Match(headerValue.Trim());
									if (time.Success)
									{
										int.TryParse(time.Groups[1].Value, out hour);
										int.TryParse(time.Groups[2].Value, out minute);
									}
								}
								else if (CompareHeader(line, "Software Version"))
								{
									string headerValue = GetHeaderValue(line);
									if (headerValue == null)
									{
										break;
									}
									
									// Stored on the chart as Chart.Version. Serialize also uses it
									// to choose the instrument word it writes.
									decimal.TryParse(headerValue.Trim(), out version);
								}
								else if (CompareHeader(line, "Fastest Sample Rate"))
								{
									string headerValue = GetHeaderValue(line);
									if (headerValue == null)
									{
										break;
									}
									
									// Matches "Fastest sample rate (Hz): 60" as written by
									// Serialize, because the prefix test ignores case.
									int.TryParse(headerValue.Trim(), out frequency);
								}
								else if (CompareHeader(line, "Number of samples"))
								{
									string headerValue = GetHeaderValue(line);
									if (headerValue == null)
									{
										break;
									}
									
									// Used only to compute the exam end time after the loop.
									int.TryParse(headerValue.Trim(), out samples);
								}
								else if (CompareHeader(line, "Instrument"))
								{
									// Only the DOS or Windows word after the fixed prefix matters.
									// DOS maps to InstrumentType.CPS and Windows to
									// InstrumentType.CPSPro. Any other value leaves the instrument
									// Unknown.
									Regex regex = new Regex(@"Prinonia (DOS|Windows)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
									string headerValue = GetHeaderValue(line);
									if (headerValue == null)
									{
										break;
									}
									
									Match match = regex.Match(headerValue.Trim());
									if (match.Success)
									{
										if (string.Compare(match.Groups[1].Value, "DOS", true) == 0)
										{
											updateInfo.Instrument = InstrumentType.CPS;
										}
										else if (string.Compare(match.Groups[1].Value, "Windows", true) == 0)
										{
											updateInfo.Instrument = InstrumentType.CPSPro;
										}
									}
								}
								break;
							}
							case "events":
							{
								Regex regexEvent = new Regex(@"(\d+)\s+(.+)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
								// The part of the line before `offset` holds the number and the
								// label. For example, "01      R1     " gives event 1 with label
								// "R1". Lines whose left part has no number and text, such as the
								// 15-space continuation lines that Serialize writes, are appended
								// to the previous statement instead.
								Match matchEvent = regexEvent.Match(line.Substring(0, offset));
								if (matchEvent.Success)
								{
									int number = 0;
									int.TryParse(matchEvent.Groups[1].Value, out number);
									string label = matchEvent.Groups[2].Value.Trim();
									string statement = line.Length > offset ? line.Substring(offset).Trim() : string.Empty;
									currentEvent = new Event(label, statement, 0, 0, 0);
									// Dictionary.Add throws on a repeated event number, which ends
									// the read.
									events.Add(number, currentEvent);
								}
								else
								{
									string statementLine = line.Trim();
									if (statementLine.Length > 0 && currentEvent != null)
									{
										currentEvent.Statement += " " + statementLine;
									}
								}
								break;
							}
							case "event windows":
							{
								Regex regexEvent = new Regex(@"(\d+)\s+(.+)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
								// Takes the trailing numbers of the row: begin, end and an
								// optional answer. In "01      R1        120        480
								// 300" they are 120, 480 and 300. Removing the matched tail leaves
								// "01      R1" for the number and label regex. Group 3 keeps its
								// leading whitespace, which is why it is trimmed before parsing.
								Regex regexEventWindow = new Regex(@"\s+(\d+)\s+(\d+)(\s+(\d+))?\s*$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
								Match matchEventWindow = regexEventWindow.Match(line);
								if (!matchEventWindow.Success)
								{
									break;
								}

								line = line.Substring(0, line.Length - matchEventWindow.Value.Length);
								Match matchEvent = regexEvent.Match(line);
								if (!matchEvent.Success)
								{
									break;
								}

								int number = 0;
								int.TryParse(matchEvent.Groups[1].Value, out number);
								string label = matchEvent.Groups[2].Value.Trim();

								int begin = 0;
								int end = 0;
								int answer = 0;
								if (!int.TryParse(matchEventWindow.Groups[1].Value.Trim(), out begin) || !int.TryParse(matchEventWindow.Groups[2].Value.Trim(), out end))
								{
									break;
								}

								// The window must name an event from the event list. An unknown
								// number skips the row, and a known number with a different label
								// throws.
								Event eventFound = FindEvent(events, number, label);
								if (eventFound == null)
								{
									break;
								}

								eventFound.Begin = begin;
								eventFound.End = end;
								// Without an answer column, Begin and End are still stored and
								// Answer stays 0.
								if (!int.TryParse(matchEventWindow.Groups[3].Value.Trim(), out answer))
								{
									break;
								}

								eventFound.Answer = answer;
								break;
							}
							case "data":
							{
								// The label field is characters 16 to 23, left-padded with '-'.
								// "-----Yes" trims to "Yes" and is recorded with the sample number
								// from the first 6 characters. Event labels such as "------R1"
								// also appear here, but they are not recorded.
								string valueString = GetStringSegment(line, 16, 8).Trim('-');
								if (string.Compare(valueString, "yes", true) == 0 || string.Compare(valueString, "no", true) == 0 || string.Compare(valueString, "ans", true) == 0)
								{
									int index = 0;
									int.TryParse(GetStringSegment(line, 0, 6).Trim(), out index);
									answers.Add(new Answer(valueString, index));
								}

								// Each 11-character value goes to the channel at the same index in
								// `channelOrder`. Text that fails to parse becomes 0. Columns
								// beyond the header's label count are read and then dropped.
								line = line.Substring(24);
								int i = 0;
								while (line.Length > 0)
								{
									double val = 0;
									double.TryParse(GetStringSegment(line, 0, 11).Trim(), out val);
									if (i < channelOrder.Count)
									{
										string channelName = channelOrder[i];
										if (channels.ContainsKey(channelName))
										{
											channels[channelName].RawData.AddData(val);
										}
										i++;
									}
									// Math.Min lets a last column shorter than 11 characters end
									// the loop instead of overrunning the line.
									line = line.Substring(Math.Min(11, line.Length));
								}
								break;
							}
							default:
								break;
						}
					}
				}
			}

			// The end time is the sample count divided by the frequency, in whole seconds. For
			// example, 9000 samples at 60 Hz gives 150 s after the start.
			updateInfo.ExamStart = new DateTime(year, month, day, hour, minute, 0);
			updateInfo.ExamEnd = updateInfo.ExamStart + new TimeSpan(0, 0, (int)((double)samples / frequency));
			chart = new Chart(updateInfo);
			chart.Version = version;
			chart.SetCreated(updateInfo.ExamStart);
			foreach (Channel channel in channels.Values)
			{
				// Raw samples are resampled over their full length from the rate the channel was
				// created with to the target rate in the comment below.
				double[] dataFloat = new double[channel.RawData.Count];
				channel.RawData.CopyTo(dataFloat);
				double[] interpolated = null;
				// Imported cardiovascular channels are resampled to 60 Hz, and all other channels
				// to 10 Hz.
				if (channel.SignalDescriptor.Type == SignalDescriptor.DescriptorType.Cardiovascular)
				{
					CPSUtil.InterpolateData(dataFloat, channel.Frequency, 0, dataFloat.Length, out interpolated, 60.0);
					channel.SetData(interpolated, 60.0);
				}
				else
				{
					CPSUtil.InterpolateData(dataFloat, channel.Frequency, 0, dataFloat.Length, out interpolated, 10.0);
					channel.SetData(interpolated, 10.0);
				}
				
				chart.AddChannel(channel);
			}

			// Equal begin and end become an annotation at begin / frequency seconds, in
			// milliseconds. For example, sample 300 at 60 Hz gives 5000 ms. Events that never
			// received a window keep 0/0 and also become annotations at 0.
			foreach (Event e in events.Values)
			{
				if (e.Begin == e.End)
				{
					chart.Annotations.Add(new Annotation((int)((double)e.Begin / (double)frequency * 1000), 0, e.Label, version, e.Statement));
				}
				else
				{
					// The answer word is taken from the mark closest to the event's answer sample.
					// If there is no answer sample, no marks, or the mark is "no", the answer is No.
					Answer answerLabel = e.Answer > 0 ? FindAnswerBySample(answers, e.Answer) : null;
					CPSCore.CPS.Answer answer = CPSCore.CPS.Answer.No;
					if (answerLabel != null)
					{
						if (string.Compare(answerLabel.Label, "yes", true) == 0)
						{
							answer = CPSCore.CPS.Answer.Yes;
						}
						else if (string.Compare(answerLabel.Label, "ans", true) == 0)
						{
							answer = CPSCore.CPS.Answer.None;
						}
					}

					// The type comes from the label's first letter: R gives Relevant, C gives
					// Control, anything else gives Unknown. Serialize writes labels as
					// "{type}_{label}", so there the first letter comes from the type value.
					QuestionType type = QuestionType.Unknown;
					if (e.Label.StartsWith("R", StringComparison.InvariantCultureIgnoreCase))
					{
						type = QuestionType.Relevant;
					}
					else if (e.Label.StartsWith("C", StringComparison.InvariantCultureIgnoreCase))
					{
						type = QuestionType.Control;
					}

					// Sample numbers become times by dividing by the file frequency. For example,
					// begin 120 at 60 Hz gives 2 s. An answer of 0 gives a zero answer time.
					TimeSpan interval = Question.GetDefaultInterval(Config);
					Question q = new Question(TimeSpan.FromSeconds((double)e.Begin / frequency), TimeSpan.FromSeconds((double)e.End / frequency), TimeSpan.FromSeconds((double)e.Answer / frequency), interval, answer, e.Label, type, e.Statement, null);
					chart.Questions.Add(q);
				}
			}

			return chart;
		}

		/// <summary>
		/// Returns up to `length` characters from `index`, shortened at the end of the line. For
		/// example, ("abc", 1, 11) gives "bc". `index` must not be past the end of the line.
		/// </summary>
		private string GetStringSegment(string line, int index, int length)
		{
			return line.Substring(index, Math.Min(length, line.Length - index));
		}

		/// <summary>
		/// Case-insensitive prefix test using the invariant culture. The length check returns false
		/// early for lines shorter than the header name.
		/// </summary>
		private bool CompareHeader(string line, string header)
		{
			if (line.Length < header.Length)
			{
				return false;
			}

			return line.StartsWith(header, true, System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Returns the text before the first colon. It returns null when there is no colon or the
		/// line starts with one.
		/// </summary>
		private string GetHeaderLeabel(string line)
		{
			int colon = line.IndexOf(':');
			if (colon > 0)
			{
				return line.Substring(0, colon);
			}

			return null;
		}

		/// <summary>
		/// Returns everything after the first colon, so "Time: 14:07" gives " 14:07" with its inner
		/// colon kept. It returns null when there is no colon, the colon is first, or the colon is
		/// the last character. Callers trim the result.
		/// </summary>
		private string GetHeaderValue(string line)
		{
			int colon = line.IndexOf(':');
			if (colon > 0 && colon < line.Length - 1)
			{
				return line.Substring(colon+1);
			}

			return null;
		}

		/// <summary>
		/// Writes the header block, then gathers channel columns, then writes the event list,
		/// windows and one row per 60 Hz sample, in the layout Deserialize expects. The writer is
		/// flushed but never disposed, so the caller's stream is left open.
		/// </summary>
		protected override void Serialize(Chart obj, Stream stream)
		{
			// Month names
			string[] months = new string[]
			{
				string.Empty,
				"Jan",
				"Feb",
				"Mar",
				"Apr",
				"May",
				"Jun",
				"Jul",
				"Aug",
				"Sep",
				"Oct",
				"Nov",
				"Dec",
			};
			// List of channel names
			List<string> channelNames = new List<string>();
			// List of list of data
			List<double[]> channelData = new List<double[]>();
			// Filename
			string filename = Path.GetFileName(this.FilePath);
			// Open the file stream
			StreamWriter s = new StreamWriter(stream, Encoding.UTF8);
			// Write the filename
			s.WriteLine(string.Format("Name of this file: {0}", filename));
			// Write the source file
			s.WriteLine(string.Format("Source file: {0}", obj.GetFileName(SerializerKind.CPSpro2010)));
			// Versions below 4 are written as the DOS instrument. Deserialize maps that word back
			// to InstrumentType.CPS.
			string instrument = "Prinonia Windows";
			if (obj.Version < 4)
			{
				instrument = "Prinonia DOS";
			}

			s.WriteLine(string.Format("Instrument: {0}", instrument));
			s.WriteLine(string.Format("Software Version: {0}", obj.Version.ToString("0.0")));
			// For example, 5 Mar 2024 is written as "05Mar24", taking the year digits from index 2
			// onward. Deserialize reads two-digit years back using 70 as the century pivot.
			s.WriteLine(string.Format("Chart Date: {0}", string.Format("{0}{1}{2}", obj.ExamStart.Day.ToString("00"), months[obj.ExamStart.Month], obj.ExamStart.Year.ToString().Substring(2))));
			s.WriteLine(string.Format("Time: {0}", string.Format("{0}:{1}", obj.ExamStart.Hour.ToString("00"), obj.ExamStart.Minute.ToString("00"))));
			s.WriteLine(string.Format("Examination Number: X"));
			// Writes the chart index as a number starting at 1.
			s.WriteLine(string.Format("Chart Number: {0}", obj.Index+1));
			s.WriteLine(string.Format("Number of questions: {0}", obj.Questions.Count));
			// Every written column is resampled to 60 Hz in AddHeaderNData, so this value and each
			// "Sample Rate (Hz)" line always say 60.
			s.WriteLine(string.Format("Fastest sample rate (Hz): 60")); // all channels in this file are interpolated to be 60hz
			
			// Number of samples
			double chartSlowestSampleRate = int.MaxValue;
			// Uses the slowest channel's length in whole seconds, times 60. For example, 1505
			// samples at 10 Hz give 150 s and 9000 rows. The seconds are truncated before the
			// multiplication. With no channels, the result is 0 rows.
			int chartSamples = 0;
			foreach (Channel channel in obj.GetChannelsEnumerable())
			{
				if (channel.Frequency < chartSlowestSampleRate)
				{
					chartSlowestSampleRate = channel.Frequency;
					chartSamples = channel.Data.Count;
				}
			}

			// Save this for calculation at data writing time
			chartSamples = (int)((double)chartSamples / chartSlowestSampleRate) * 60;
			s.WriteLine(string.Format("Number of samples: {0}", chartSamples));
			s.WriteLine(string.Format("Number of channels: {0}", obj.ChannelsCount));
			// These five columns are always written, filled with -9.9 when the chart lacks the
			// signal. The optional columns below are added once per matching channel, and each
			// call takes the first channel that matches its header.
			AddHeaderNData(obj, "UPneumo", channelNames, channelData, chartSamples);
			AddHeaderNData(obj, "LPneumo", channelNames, channelData, chartSamples);
			AddHeaderNData(obj, "EDA1", channelNames, channelData, chartSamples);
			AddHeaderNData(obj, "Cardio1", channelNames, channelData, chartSamples);
			AddHeaderNData(obj, "Move1", channelNames, channelData, chartSamples);
			
			// Arm cuffs are already in Cardio1. Finger signals go to PPG1 when they use
			// photoplethysmography and to Cardio2 otherwise. Channels on other areas get no
			// column.
			foreach (Channel c in obj.GetChannels(SignalDescriptor.DescriptorType.Cardiovascular))
			{
				SignalDescriptor descriptor = c.SignalDescriptor;
				if (descriptor.Area != SignalDescriptor.DescriptorArea.Arm)
				{
					if (descriptor.Area == SignalDescriptor.DescriptorArea.Finger && descriptor.Method != SignalDescriptor.DescriptorMethod.Photoplethysmography)
					{
						AddHeaderNData(obj, "Cardio2", channelNames, channelData, chartSamples);
					}
					else if (descriptor.Area == SignalDescriptor.DescriptorArea.Finger && descriptor.Method == SignalDescriptor.DescriptorMethod.Photoplethysmography)
					{
						AddHeaderNData(obj, "PPG1", channelNames, channelData, chartSamples);
					}
				}
			}

			foreach (Channel c in obj.GetChannels(SignalDescriptor.DescriptorType.Electrodermal))
			{
				if (c.SignalDescriptor.Method == SignalDescriptor.DescriptorMethod.Resistance)
				{
					AddHeaderNData(obj, "EDA2", channelNames, channelData, chartSamples);
				}
			}

			// Left-foot sensors become Move2. Any other area except Seat, which is already Move1,
			// becomes Move3.
			foreach (Channel c in obj.GetChannels(SignalDescriptor.DescriptorType.Movement))
			{
				if (c.SignalDescriptor.Area == SignalDescriptor.DescriptorArea.LeftFoot)
				{
					AddHeaderNData(obj, "Move2", channelNames, channelData, chartSamples);
				}
				else if (c.SignalDescriptor.Area != SignalDescriptor.DescriptorArea.Seat)
				{
					AddHeaderNData(obj, "Move3", channelNames, channelData, chartSamples);
				}
			}

			// Writes one sample-rate line per column name. The "- name: 60" form is what the
			// reader strips to recover the channel label.
			foreach (string header in channelNames)
			{
				s.WriteLine(string.Format("Sample Rate (Hz)- {0}: 60", header));
			}

			// Blank lines separate the blocks. The reader sets its `empty` flag on them.
			s.WriteLine();
			// Prepare the event list
			List<Event> events = new List<Event>();

			// Enumerate the questions
			foreach (Question q in obj.Questions)
			{
				// Question times are converted to 60 Hz sample numbers by adding 0.5 and
				// truncating. For example, 2.01 s gives 120.6 + 0.5, which is 121.
				string label = string.Format("{0}_{1}", q.Type.Value, q.Label);
				int start = (int)(q.TimeOnset.TotalSeconds * 60 + 0.5); // round up to the nearest
				int end = (int)(q.TimeOffset.TotalSeconds * 60 + 0.5);
				int answer = (int)(q.TimeAnswer.TotalSeconds * 60 + 0.5);
				// The answer's sign carries the verdict inside this method: negative means No and
				// 0 means None or Silent. The window block writes only the absolute value, and the
				// data rows use the sign to write the Yes or No mark.
				if (q.Answer == CPSCore.CPS.Answer.No)
				{
					answer *= -1;
				}
				else if(q.Answer == CPSCore.CPS.Answer.None || q.Answer == CPSCore.CPS.Answer.Silent)
				{
					answer = 0;
				}

				Event e = new Event(label, q.Text, start, end, answer);
				events.Add(e);
			}

			foreach (Annotation a in obj.Annotations)
			{
				// Annotations get equal begin and end, which Deserialize reads back as
				// annotations.
				int start = (int)(a.TimeOffset / 1000.0 * 60 + 0.5); // round up to the nearest;
				int end = (int)(a.TimeOffset / 1000.0 * 60 + 0.5);
				Event e = new Event(a.Label, a.Text, start, end, 0);
				events.Add(e);
			}

			// Exchange sort by Begin, ascending. Events that share a Begin may not keep their
			// original order. The position after sorting becomes the event number used in both the
			// event and window blocks.
			for (int i = 0; i < events.Count - 1; i++)
			{
				for (int j = i + 1; j < events.Count; j++)
				{
					if(events[j].Begin < events[i].Begin)
					{
						Event eTemp = events[j];
						events[j] = events[i];
						events[i] = eTemp;
					}
				}
			}

			// Save the events
			s.WriteLine(string.Format("Event    Label Statement"));
			for (int i = 1; i <= events.Count; i++)
			{
				Event e = events[i - 1];
				string text = e.Statement != null ? e.Statement : string.Empty;
				// Newlines and whitespace runs become single spaces, so a statement is one logical
				// line before wrapping.
				text = regexMultiSpaces.Replace(text.Replace('\r', ' ').Replace('\n', ' ').Trim(), " ");

				// Wraps at 66 characters by backing up to the last space. For example, if
				// character 66 is inside a word and the last space is at 60, the first 60
				// characters are written and the space is skipped.
				int length = Math.Min(text.Length, 66);
				while (length > 0 && length < text.Length && text[length] != ' ')
				{
					length--;
				}

				// Layout: the number left-aligned in 5, the label right-aligned in 9, one space,
				// then the text. This puts the statement at column 15.
				s.WriteLine(string.Format("{0,-5}{1,9} {2}", i.ToString("00"), e.Label, text.Substring(0, length)));
				if (length < text.Length)
				{
					length++;
				}

				text = text.Substring(length);
				while (text.Length > 0)
				{
					length = Math.Min(text.Length, 66);
					while (length > 0 && length < text.Length && text[length] != ' ')
					{
						length--;
					}

					// Continuation lines start with 15 spaces. The reader's event regex finds no
					// number there and appends the text to the previous statement.
					s.WriteLine(string.Format("{0,15}{1}", string.Empty, text.Substring(0, length)));
					if (length < text.Length)
					{
						length++;
					}

					text = text.Substring(length);
				}
			}

			s.WriteLine();

			// Save the data
			s.WriteLine("Event    Label      Begin        End     Answer");

			for (int i = 1; i <= events.Count; i++)
			{
				Event e = events[i - 1];
				// The same sorted index numbers the window rows, so FindEvent in the reader
				// matches both number and label. The answer is written without its sign.
				s.WriteLine(string.Format("{0,-5}{1,9}{2,11}{3,11}{4,11}", i.ToString("00"), e.Label, e.Begin, e.End, Math.Abs(e.Answer)));
			}

			s.WriteLine();
			// Save the header of the data
			string dataLine = "Sample     Time    Label";
			foreach (string n in channelNames)
			{
				dataLine += string.Format("{0,11}", n);
			}
			s.WriteLine(dataLine);

			// Save the data
			for (int i = 0; i < chartSamples; i++)
			{
				// For example, sample 3725 gives 3725/60*100 = 6208 hundredths, which is 62 s or 1
				// min, printed as "01:02.08".
				int timeInHundreds = (int)(i / 60.0 * 100.0); // convert to hundredths of a second
				int totalSeconds = timeInHundreds / 100;
				int minutes = totalSeconds / 60;
				string label = string.Empty;
				// Sample numbers in the file start at 1, hence the -1 offsets. The first event in
				// Begin order whose window contains the row gives its label. Otherwise an event
				// whose answer sample equals the row gives Yes or No. Answers of 0 give -1 and
				// never match, so None and Silent produce no mark.
				foreach (Event e in events)
				{
					if (i >= e.Begin - 1 && i < e.End - 1)
					{
						label = e.Label;
						break;
					}
					else if (i == Math.Abs(e.Answer) - 1)
					{
						label = (e.Answer > 0) ? "Yes" : "No";
						break;
					}
				}

				// Pads the label to 8 characters with '-'. The reader strips them with Trim('-').
				while (label.Length < 8)
				{
					label = "-" + label; // ghetto spacing 
				}

				// DACA appears to index samples at 1 rather than 0 so we have to do the same
				// for all external references.
				string dataLine2 = string.Format("{0,6}{1,9}{2,9}",
					(i + 1),
					string.Format("{0:00}:{1:00}.{2:00}", minutes, totalSeconds % 60, timeInHundreds % 100),
					label);
				// Each value is truncated to an integer and printed with one decimal, so 523.7 is
				// written as "523.0". Rows past a column's length are left blank, which the reader
				// parses as 0.
				foreach (double[] data in channelData)
				{
					if (i < data.Length)
					{
						dataLine2 += string.Format("{0,11}", ((int)data[i]).ToString("0.0"));
					}
					else
					{
						dataLine2 += string.Format("{0,11}", string.Empty);
					}
				}

				s.WriteLine(dataLine2);
			}

			s.Flush();
		}

		/// <summary>
		/// Maps a file column label to a new channel at `frequency`. PL, PL1, PLE and PLE1 are
		/// treated as PPG1. Matching is case-sensitive, and unknown labels return null so the
		/// reader drops that column.
		/// </summary>
		private CPSCore.CPS.Channel CreateChannelFromDACALabel(string label, int frequency)
		{
			if (label == "PL")
			{
				label = "PPG1";
			}

			if (label == "PL1")
			{
				label = "PPG1";
			}

			if (label == "PLE")
			{
				label = "PPG1";
			}

			if (label == "PLE1")
			{
				label = "PPG1";
			}

			switch (label)
			{
				case "UPneumo":
					return new Channel(new SignalDescriptor(SignalDescriptor.DescriptorType.Respiration, SignalDescriptor.DescriptorMethod.Pneumatic, SignalDescriptor.DescriptorArea.Thoracic), frequency);
				case "LPneumo":
					return new Channel(new SignalDescriptor(SignalDescriptor.DescriptorType.Respiration, SignalDescriptor.DescriptorMethod.Pneumatic, SignalDescriptor.DescriptorArea.Abdominal), frequency);
				case "EDA1":
					return new Channel(new SignalDescriptor(SignalDescriptor.DescriptorType.Electrodermal, SignalDescriptor.DescriptorMethod.Conductance, SignalDescriptor.DescriptorArea.Skin), frequency);
				case "Cardio1":
					return new Channel(new SignalDescriptor(SignalDescriptor.DescriptorType.Cardiovascular, SignalDescriptor.DescriptorMethod.Pneumatic, SignalDescriptor.DescriptorArea.Arm), frequency);
				case "Move1":
					return new Channel(new SignalDescriptor(SignalDescriptor.DescriptorType.Movement, SignalDescriptor.DescriptorMethod.Piezoelectric, SignalDescriptor.DescriptorArea.Seat), frequency);
				case "Move2":
					return new Channel(new SignalDescriptor(SignalDescriptor.DescriptorType.Movement, SignalDescriptor.DescriptorMethod.Piezoelectric, SignalDescriptor.DescriptorArea.LeftFoot), frequency);
				case "Move3":
					return new Channel(new SignalDescriptor(SignalDescriptor.DescriptorType.Movement, SignalDescriptor.DescriptorMethod.Piezoelectric, SignalDescriptor.DescriptorArea.Foot), frequency);
				case "PPG1":
					return new Channel(new SignalDescriptor(SignalDescriptor.DescriptorType.Cardiovascular, SignalDescriptor.DescriptorMethod.Photoplethysmography, SignalDescriptor.DescriptorArea.Finger), frequency);
				case "EDA2":
					return new Channel(new SignalDescriptor(SignalDescriptor.DescriptorType.Electrodermal, SignalDescriptor.DescriptorMethod.Resistance, SignalDescriptor.DescriptorArea.Skin), frequency);
				case "Cardio2":
					return new Channel(new SignalDescriptor(SignalDescriptor.DescriptorType.Cardiovascular, SignalDescriptor.DescriptorMethod.Pneumatic, SignalDescriptor.DescriptorArea.Finger), frequency);
				default:
					return null;
			}
		}

		/// <summary>
		/// Builds the same descriptor as CreateChannelFromDACALabel for the label. It then returns
		/// the first channel in the list whose descriptor compares equal with ==, or null for an
		/// unknown label or no match.
		/// </summary>
		private Channel FindChannelFromDACALabel(List<Channel> channels, string label)
		{
			if (label == "PL")
			{
				label = "PPG1";
			}

			if (label == "PL1")
			{
				label = "PPG1";
			}

			if (label == "PLE")
			{
				label = "PPG1";
			}

			if (label == "PLE1")
			{
				label = "PPG1";
			}

			SignalDescriptor descriptor = null;
			switch (label)
			{
				case "UPneumo":
					descriptor = new SignalDescriptor(SignalDescriptor.DescriptorType.Respiration, SignalDescriptor.DescriptorMethod.Pneumatic, SignalDescriptor.DescriptorArea.Thoracic);
					break;
				case "LPneumo":
					descriptor = new SignalDescriptor(SignalDescriptor.DescriptorType.Respiration, SignalDescriptor.DescriptorMethod.Pneumatic, SignalDescriptor.DescriptorArea.Abdominal);
					break;
				case "EDA1":
					descriptor = new SignalDescriptor(SignalDescriptor.DescriptorType.Electrodermal, SignalDescriptor.DescriptorMethod.Conductance, SignalDescriptor.DescriptorArea.Skin);
					break;
				case "Cardio1":
					descriptor = new SignalDescriptor(SignalDescriptor.DescriptorType.Cardiovascular, SignalDescriptor.DescriptorMethod.Pneumatic, SignalDescriptor.DescriptorArea.Arm);
					break;
				case "Move1":
					descriptor = new SignalDescriptor(SignalDescriptor.DescriptorType.Movement, SignalDescriptor.DescriptorMethod.Piezoelectric, SignalDescriptor.DescriptorArea.Seat);
					break;
				case "Move2":
					descriptor = new SignalDescriptor(SignalDescriptor.DescriptorType.Movement, SignalDescriptor.DescriptorMethod.Piezoelectric, SignalDescriptor.DescriptorArea.LeftFoot);
					break;
				case "Move3":
					descriptor = new SignalDescriptor(SignalDescriptor.DescriptorType.Movement, SignalDescriptor.DescriptorMethod.Piezoelectric, SignalDescriptor.DescriptorArea.Foot);
					break;
				case "PPG1":
					descriptor = new SignalDescriptor(SignalDescriptor.DescriptorType.Cardiovascular, SignalDescriptor.DescriptorMethod.Photoplethysmography, SignalDescriptor.DescriptorArea.Finger);
					break;
				case "EDA2":
					descriptor = new SignalDescriptor(SignalDescriptor.DescriptorType.Electrodermal, SignalDescriptor.DescriptorMethod.Resistance, SignalDescriptor.DescriptorArea.Skin);
					break;
				case "Cardio2":
					descriptor = new SignalDescriptor(SignalDescriptor.DescriptorType.Cardiovascular, SignalDescriptor.DescriptorMethod.Pneumatic, SignalDescriptor.DescriptorArea.Finger);
					break;
			}

			if(descriptor != null)
			{
				foreach (Channel channel in channels)
				{
					if (channel.SignalDescriptor == descriptor)
					{
						return channel;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Scans for the event number. If found, the labels must match ignoring case, or an
		/// exception is thrown. An absent number returns null.
		/// </summary>
		private Event FindEvent(Dictionary<int, Event> events, int eventNumber, string label)
		{
			foreach (KeyValuePair<int, Event> kvp in events)
			{
				if (kvp.Key == eventNumber)
				{
					if (string.Compare(kvp.Value.Label, label, true) == 0)
					{
						return kvp.Value;
					}

					throw new Exception("Invalid file format detected - event number doesn't match previous event label");
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the mark whose sample is nearest to `sample`. For example, marks at 100 and 140
		/// with sample 118 give deltas 18 and 22, so 100 wins. On a tie the earlier mark wins
		/// because the test is strict. An empty list returns null.
		/// </summary>
		private Answer FindAnswerBySample(List<Answer> answers, int sample)
		{
			int index = -1;
			int closest = int.MaxValue;
			for (int idx = 0; idx < answers.Count; idx++)
			{
				int delta = Math.Abs(answers[idx].Sample - sample);
				if (delta < closest)
				{
					closest = delta;
					index = idx;
				}
			}

			if (index >= 0 && index < answers.Count)
			{
				return answers[index];
			}

			return null;
		}

		/// <summary>
		/// Adds `header` and one data array to the parallel lists, so channelNames[k] always
		/// matches channelData[k]. The first channel fitting the header's descriptor is chosen. If
		/// none fits, `length` values of -9.9 are written.
		/// </summary>
		protected virtual void AddHeaderNData(Chart chart, string header, List<string> headers, List<double[]> data, int length)
		{
			Channel first = null;
			switch (header)
			{
				case "UPneumo":
					foreach (Channel c in chart.GetChannels(SignalDescriptor.DescriptorType.Respiration))
					{
						if (c.SignalDescriptor.Area == SignalDescriptor.DescriptorArea.Thoracic)
						{
							first = c;
							break;
						}
					}

					break;
				case "LPneumo":
					foreach (Channel c in chart.GetChannels(SignalDescriptor.DescriptorType.Respiration))
					{
						if (c.SignalDescriptor.Area == SignalDescriptor.DescriptorArea.Abdominal)
						{
							first = c;
							break;
						}
					}

					break;
				case "EDA1":
					foreach (Channel c in chart.GetChannels(SignalDescriptor.DescriptorType.Electrodermal))
					{
						if (c.SignalDescriptor.Method == SignalDescriptor.DescriptorMethod.Conductance)
						{
							first = c;
							break;
						}
					}

					break;
				case "Cardio1":
					foreach (Channel c in chart.GetChannels(SignalDescriptor.DescriptorType.Cardiovascular))
					{
						if (c.SignalDescriptor.Area == SignalDescriptor.DescriptorArea.Arm)
						{
							first = c;
							break;
						}
					}

					break;
				case "Move1":
					first = chart.GetFirstChannel(SignalDescriptor.DescriptorType.Movement, SignalDescriptor.DescriptorMethod.None, SignalDescriptor.DescriptorArea.Seat);
					break;
				case "Move2":
					first = chart.GetFirstChannel(SignalDescriptor.DescriptorType.Movement, SignalDescriptor.DescriptorMethod.None, SignalDescriptor.DescriptorArea.LeftFoot);
					if (first == null)
					{
						first = chart.GetFirstChannel(SignalDescriptor.DescriptorType.Movement, SignalDescriptor.DescriptorMethod.None, SignalDescriptor.DescriptorArea.RightFoot);
					}

					break;
				case "Move3":
					first = chart.GetFirstChannel(SignalDescriptor.DescriptorType.Movement, SignalDescriptor.DescriptorMethod.None, SignalDescriptor.DescriptorArea.Foot);
					break;
				case "Cardio2":
					foreach (Channel c in chart.GetChannels(SignalDescriptor.DescriptorType.Cardiovascular))
					{
						if (c.SignalDescriptor.Area == SignalDescriptor.DescriptorArea.Finger && c.SignalDescriptor.Method != SignalDescriptor.DescriptorMethod.Photoplethysmography)
						{
							first = c;
							break;
						}
					}

					break;
				case "PPG1":
					foreach (Channel c in chart.GetChannels(SignalDescriptor.DescriptorType.Cardiovascular))
					{
						if (c.SignalDescriptor.Area == SignalDescriptor.DescriptorArea.Finger && c.SignalDescriptor.Method == SignalDescriptor.DescriptorMethod.Photoplethysmography)
						{
							first = c;
							break;
						}
					}

					break;
				case "EDA2":
					foreach (Channel c in chart.GetChannels(SignalDescriptor.DescriptorType.Electrodermal))
					{
						if (c.SignalDescriptor.Method == SignalDescriptor.DescriptorMethod.Resistance)
						{
							first = c;
							break;
						}
					}

					break;
			}

			headers.Add(header);
			if (first == null)
			{
				double[] nullData = new double[length];
				for (int i = 0; i < nullData.Length; i++)
				{
					nullData[i] = -9.9;
				}

				data.Add(nullData);
				return;
			}

			double[] floatData = new double[first.Data.Count];
			first.Data.CopyTo(floatData);
			double min = double.MaxValue;
			double max = double.MinValue;
			for (int i = 0; i < floatData.Length; i++)
			{
				if (floatData[i] < min)
				{
					min = floatData[i];
				}

				if (floatData[i] > max)
				{
					max = floatData[i];
				}
			}

			// Min-max scaling to 1..10000. For example, with min 2 and max 6, a value of 4 becomes
			// 9999*2/4+1 = 5000.5.
			double range = max - min;
			// Scale to a DACA scale
			for (int i = 0; i < floatData.Length; i++)
			{
				floatData[i] = 9999 * (floatData[i] - min) / range + 1;
			}

			// Channels already at 60 Hz are added at their own length, and the writer leaves rows
			// past that length blank.
			if (first.Frequency != 60.0)
			{
				double[] interpolatedData = new double[length];
				for (int i = 0; i < length; i++)
				{
					// Linear interpolation at i/60 seconds in the source rate. For example, at 10
					// Hz, i=7 reads position 1.1667, giving f[1] + 0.1667*(f[2]-f[1]). At or after
					// the last source sample the delta is 0, so the value is the last sample (or
					// f[readingIndex] while the index is in range).
					double readingLocation = i / 60.0 * first.Frequency;
					int readingIndex = (int)readingLocation;
					double fractionLocation = readingLocation % 1.0;
					double deltaValue = 0;
					if (readingIndex < floatData.Length - 1)
					{
						deltaValue = floatData[readingIndex + 1] - floatData[readingIndex];
					}
					
					interpolatedData[i] = floatData[floatData.Length - 1] + fractionLocation * deltaValue;

					if (readingIndex < floatData.Length)
					{
						interpolatedData[i] = floatData[readingIndex] + fractionLocation * deltaValue;
					}
				}

				data.Add(interpolatedData);
				return;
			}

			data.Add(floatData);
		}

		/// <summary>
		/// An event row in file sample numbers, used by both directions. In Serialize, a negative
		/// Answer marks a No answer.
		/// </summary>
		protected class Event
		{
			public string Label;
			public string Statement;
			public int Begin;
			public int End;
			public int Answer;

			public Event(string label, string statement, int begin, int end, int answer)
			{
				this.Label = label;
				this.Statement = statement;
				this.Begin = begin;
				this.End = end;
				this.Answer = answer;
			}
		}

		/// <summary>
		/// A yes, no or ans mark from the data label column, with its 1-based sample number. It
		/// hides CPSCore.CPS.Answer inside this class, which is why that type is written out in
		/// full in Deserialize.
		/// </summary>
		protected class Answer
		{
			public string Label;
			public int Sample;

			public Answer(string answer, int sample)
			{
				this.Label = answer;
				this.Sample = sample;
			}
		}
	}
}
