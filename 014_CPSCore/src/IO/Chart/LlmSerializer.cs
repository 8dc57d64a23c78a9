/*
 * Writes a chart as a plain-text report made of a header block, one sample-rate line per channel
 * name, an event statement table, an event timing table and a sample-by-sample data table. Every
 * time in the output is a 60 Hz sample index, and the row count comes from the length of the
 * lowest-frequency channel. Questions and annotations are merged into one event list sorted by
 * start sample, and that order drives both tables and the per-row labels. Columns are gathered
 * through calls to the inherited AddHeaderNData, which receives the shared channels and data lists
 * that later supply the sample-rate lines and the data columns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using CPSCore.CPS;
using Prinonia.Core;
using Prinonia.Core.Config;


namespace CPSCore.IO.Chart
{
    using Chart = CPSCore.CPS.Chart;

    public class LlmSerializer : DACASerializer
    {
        public LlmSerializer(ISerialization serialization, IReadOnlyConfig config)
            : base(serialization, config) { }


        /// <summary>
        /// Returns the text after the first "created-with=" metadata entry, or "CPS" when there is
        /// none. It then adds the fixed prefix word and a space in front, unless the value already
        /// begins with that word.
        /// </summary>
        private string GetInstrument(Chart obj)
        {
            string str = "CPS";

            foreach (string meta in obj.Metadata)
            {
                if (meta.StartsWith("created-with="))
                {
                    str = meta.Substring("created-with=".Length);
                    break;
                }
            }

            return str.StartsWith("Prinonia") ? str : ("Prinonia " + str);
        }


        /// <summary>
        /// Public entry point that forwards to the protected Serialize, so a caller can write to a
        /// stream it supplies.
        /// </summary>
        public void SerializeToStream(Chart obj, Stream stream)
        {
            Serialize(obj, stream);
        }

        protected override void Serialize(Chart obj, Stream stream)
        {
            List<string> channels = new List<string>();
            List<double[]> data = new List<double[]>();

            string fileName = Path.GetFileName(FilePath);

            // The writer is flushed at the end but never disposed, so this method does not close
            // the caller's stream.
            StreamWriter writer = new StreamWriter(stream, System.Text.Encoding.UTF8);
            writer.WriteLine(string.Format("Instrument: {0}", GetInstrument(obj)))  ;
            writer.WriteLine(string.Format("Software Version: {0}", obj.Version.ToString("0.0")));
            writer.WriteLine(string.Format("Chart Date: {0}", obj.ExamStart.ToLongDateString()));
            writer.WriteLine(string.Format("Time: {0}", obj.ExamStart.ToLongTimeString()));
            writer.WriteLine(string.Format("Examination Number: X"));
            writer.WriteLine(string.Format("Chart Number: {0}", obj.Index+1));
            writer.WriteLine(string.Format("Number of questions: {0}", obj.Questions.Count));
            // Rates and sample indices in this output are fixed at 60 Hz, whatever frequencies the
            // channels use.
            writer.WriteLine(string.Format("Fastest sample rate (Hz): 60"));

            // Finds the channel with the lowest Frequency and keeps its sample count. With no
            // channels, freq stays int.MaxValue and the count stays 0.
            double freq = int.MaxValue;
            int maxIndex = 0;
            foreach (Channel c in obj.GetChannelsEnumerable())
            {
                if (c.Frequency < freq)
                {
                    freq = c.Frequency;
                    maxIndex = c.Data.Count;
                }
            }
            // Converts to whole seconds, dropping any remainder, and then to 60 Hz samples. For
            // example, 1234 samples at 30 Hz give 41 seconds and 2460 rows.
            maxIndex = (int)(maxIndex / freq) * 60;
            writer.WriteLine(string.Format("Number of samples: {0}", maxIndex));
            writer.WriteLine(string.Format("Number of channels: {0}", obj.ChannelsCount));

            // Each call passes a fixed column name, the shared lists and the row count. The order
            // of the calls sets the order of the names used by the sample-rate lines and the
            // header.
            AddHeaderNData(obj, "UPneumo", channels, data, maxIndex);
            AddHeaderNData(obj, "LPneumo", channels, data, maxIndex);
            AddHeaderNData(obj, "EDA1",    channels, data, maxIndex);
            AddHeaderNData(obj, "Cardio1", channels, data, maxIndex);
            AddHeaderNData(obj, "Move1",   channels, data, maxIndex);
            foreach (Channel c in obj.GetChannels(SignalDescriptor.DescriptorType.Cardiovascular))
            {
                SignalDescriptor d = c.SignalDescriptor;
                // The arm cuff is skipped here; a finger cuff becomes Cardio2 and a finger
                // plethysmograph becomes PPG1.
                if (d.Area == SignalDescriptor.DescriptorArea.Arm)
                    continue;
                // Only finger channels add a column; areas other than Arm and Finger are ignored
                // as well.
                if (d.Area == SignalDescriptor.DescriptorArea.Finger)
                {
                    if (d.Method != SignalDescriptor.DescriptorMethod.Photoplethysmography)
                        AddHeaderNData(obj, "Cardio2", channels, data, maxIndex);
                    else
                        AddHeaderNData(obj, "PPG1", channels, data, maxIndex);
                }
            }
            // EDA2 is added once for each resistance-method electrodermal channel, so two such
            // channels add it twice.
            foreach (Channel c in obj.GetChannels(SignalDescriptor.DescriptorType.Electrodermal))
            {
                if (c.SignalDescriptor.Method == SignalDescriptor.DescriptorMethod.Resistance)
                    AddHeaderNData(obj, "EDA2", channels, data, maxIndex);
            }
            // Left-foot channels map to Move2, seat channels are dropped, and every other area
            // maps to Move3, once for each matching channel.
            foreach (Channel c in obj.GetChannels(SignalDescriptor.DescriptorType.Movement))
            {
                if (c.SignalDescriptor.Area == SignalDescriptor.DescriptorArea.LeftFoot)
                    AddHeaderNData(obj, "Move2", channels, data, maxIndex);
                else if (c.SignalDescriptor.Area != SignalDescriptor.DescriptorArea.Seat)
                    AddHeaderNData(obj, "Move3", channels, data, maxIndex);
            }

            foreach (string ch in channels)
            {
                writer.WriteLine(string.Format("Sample Rate (Hz)- {0}: 60", ch));
            }

            writer.WriteLine();

            // -- structuring CQT and RQ annotations
            //
            List<Event> events = new List<Event>();

            foreach (Question q in obj.Questions)
            {
                string label = string.Format("{0}_{1}", q.Type.Value.ToString(), q.Label);

                int begin;
                int end;
                int answer;

                // Times become 60 Hz sample indices rounded to the nearest sample. For example,
                // 12.34 s gives 740.4 + 0.5, which truncates to 740.
                begin = (int)(q.TimeOnset.TotalSeconds * 60 + 0.5);
                end   = (int)(q.TimeOffset.TotalSeconds * 60 + 0.5);
                answer = (int)( q.TimeAnswer.TotalSeconds * 60 + 0.5);
                // The sign of answer carries the reply: negative for No, 0 for None or Silent, and
                // positive otherwise. A 0 answer never matches a data row.
                if (q.Answer == CPSCore.CPS.Answer.No)
                {
                    answer = -answer;
                }
                else if (q.Answer == CPSCore.CPS.Answer.None || q.Answer == CPSCore.CPS.Answer.Silent)
                {
                    answer = 0;
                }

                Event e = new Event(label, q.Text, begin, end, answer);
                events.Add(e);
            }

            foreach (Annotation ann in obj.Annotations)
            {
                // Annotation offsets are in milliseconds, so 2500 gives sample 150. Begin equals
                // End, which makes each annotation a zero-length event that never labels a data
                // row.
                int begin = (int)((ann.TimeOffset / 1000.0) * 60 + 0.5);
                int end = (int)((ann.TimeOffset / 1000.0) * 60 + 0.5);

                Event e = new Event(ann.Label, ann.Text, begin, end, 0);
                events.Add(e);
            }

            // Exchange sort by Begin, and it is not stable. For example, A(5), B(5), C(1) ends as
            // C, B, A, so events with equal Begin can lose their insertion order.
            for (int i = 0; i < events.Count - 1; i++)
            {
                for (int j = i + 1; j < events.Count; j++)
                {
                    if (events[j].Begin < events[i].Begin)
                    {
                        Event e = events[j];
                        events[j] = events[i];
                        events[i] = e;
                    }
                }
            }







            writer.WriteLine("Event    Label Statement");
            for (int i = 1; i <= events.Count; ++i)
            {
                Event evt = events[i-1];
                string statement = (evt.Statement != null) ? evt.Statement : string.Empty;
                // Line breaks become spaces, and each regexMultiSpaces match becomes a single
                // space before wrapping.
                statement = statement.Replace('\r', ' ').Replace('\n', ' ').Trim();
                statement = regexMultiSpaces.Replace(statement, " ");
                // Wraps at up to 66 characters, stepping back to the last space at or before that
                // index. With 100 characters and a space at index 60, 60 characters are written
                // and the space is skipped.
                int len = Math.Min(statement.Length, 66);
                for (; len > 0; --len)
                {
                    if (len >= statement.Length) break;
                    if (statement[len] == ' ') break;
                }
                // The index padded to 5, the label right-aligned in 9 and one space make a
                // 15-character prefix. Continuation lines repeat that width with blanks.
                writer.WriteLine(string.Format("{0,-5}{1,9} {2}", i.ToString("00"), evt.Label, statement.Substring(0, len)));
                if (len < statement.Length) ++len;
                statement = statement.Substring(len);
                while (statement.Length > 0)
                {
                    len = Math.Min(statement.Length, 66);
                    for (; len > 0; --len)
                    {
                        if (len >= statement.Length) break;
                        if (statement[len] == ' ') break;
                    }
                    writer.WriteLine(string.Format("{0,15}{1}", string.Empty, statement.Substring(0, len)));
                    if (len < statement.Length) { ++len; }
                    statement = statement.Substring(len);
                }
            }



            writer.WriteLine();
            writer.WriteLine(string.Format("Event    Label      Begin        End     Answer"));
            for (int i=1; i<=events.Count; ++i)
            {
                Event evt = events[i-1];
                // Math.Abs drops the yes/no sign, so a No answer prints as a positive sample
                // index.
                writer.WriteLine(string.Format("{0,-5}{1,9}{2,11}{3,11}{4,11}", i.ToString("00"), evt.Label, evt.Begin, evt.End, Math.Abs(evt.Answer)));
            }






            writer.WriteLine();
            string line = @"Sample     Time    Label";
            foreach (string ch in channels)
            {
                line += string.Format (@"{0,11}", ch);
            }
            writer.WriteLine(line);

            for (int i = 0; i < maxIndex; i++)
            {
                // Sample 125 is 2.0833 s, which gives 208 centiseconds and the time 00:02.08.
                int timeInHundreds = (int)(i / 60.0 * 100); // centiseconds
                int totalSeconds = timeInHundreds / 100;
                int minutes = totalSeconds / 60;
                string lbl = "";
                // Events are checked in sorted order and the first match wins. A row gets an event
                // label when its 1-based number lies in [Begin, End), or Yes/No when it equals the
                // absolute answer index.
                foreach (Event evt in events)
                {
                    if (i >= evt.Begin - 1 && i < evt.End - 1)
                    {
                        lbl = evt.Label;
                        break;
                    }
                    if (i == Math.Abs(evt.Answer) - 1)
                    {
                        lbl = (evt.Answer > 0) ? "Yes" : "No";
                        break;
                    }
                }
                // Left-pads with dashes to 8 characters, so Yes becomes -----Yes and an unlabeled
                // row shows eight dashes. Longer labels are kept whole.
                while (lbl.Length < 8) { lbl = "-" + lbl; }
                string dataLine = string.Format("{0,6}{1,9}{2,9}",  i + 1,
                                                                    string.Format ("{0:00}:{1:00}.{2:00}", minutes, totalSeconds % 60, timeInHundreds % 100),
                                                                    lbl);
                foreach (double[] ch in data)
                {
                    if (i < ch.Length)
                    {
                        // The value is truncated to an integer before formatting, so 12.7 prints
                        // as 12.0. Arrays shorter than the row count leave blank columns.
                        dataLine += string.Format(@"{0,11}", ((int)ch[i]).ToString("0.0"));
                    }
                    else
                    {
                        dataLine += string.Format(@"{0,11}", string.Empty);
                    }
                }
                writer.WriteLine(dataLine);
            }

            writer.Flush();
        }


    }
}
