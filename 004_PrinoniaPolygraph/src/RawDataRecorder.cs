using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;

namespace Prinonia.Polygraph
{
    public class RawDataRecorder
    {
        #region Instance Fields
        private readonly Guid _recorderInstanceID = Guid.NewGuid();
        private string _temporaryPath = Path.GetTempPath();
        private string _tempHeaderFile;
        private string _tempDataFile;
        private Stream _outputDataStream;
        private int _sequenceNumber;
        private double _deviceFrequency;
        private Stopwatch _stopwatch;
        private bool _hasPreamble;
        private DateTime _recordingStartTime;
        private StringBuilder _headerBuilder;
        private string _targetFolder;
        private string _recordingName;
        #endregion

        #region Constructor
        public RawDataRecorder(double deviceFreq, string targetFolder)
        {
            _targetFolder = targetFolder;
            _tempHeaderFile = Path.Combine(_temporaryPath, String.Format("{0}.cpsrawheader", _recorderInstanceID));
            _tempDataFile = Path.Combine(_temporaryPath, String.Format("{0}.cpsrawdata", _recorderInstanceID));
            _headerBuilder = new StringBuilder();

            _outputDataStream = new FileStream(_tempDataFile, FileMode.Create, FileAccess.Write, FileShare.Read);
            _hasPreamble = false;

            _deviceFrequency = deviceFreq;
        }
        #endregion

        #region Public Functions
        /// <summary>
        /// Records the data point packet to the output stream.
        /// </summary>
        /// <param name="dataPointPacket">The data point packet to write to the output stream.</param>
        public void RecordDataPoint(DataPointPacket dataPointPacket)
        {
            dataPointPacket.Serialize(_outputDataStream);
        }

        /// <summary>
        /// Cleans up any resources used and returns the data file path to finish writing to.
        /// If the file cannot be moved to the target folder, null is returned and the temporary files are kept.
        /// </summary>
        public string Close()
        {
            string output = null;

            if (_hasPreamble)
            {
                try
                {
                    if (_outputDataStream != null)
                    {
                        _outputDataStream.Close();
                        _outputDataStream = null;
                    }
                }
                catch
                {

                }

                try
                {
                    using (FileStream headerStream = new FileStream(_tempHeaderFile, FileMode.Create, FileAccess.Write, FileShare.Read))
                    {
                        _headerBuilder.Append(String.Format("\r\nNAME: {0}", _recordingName ?? "Unnamed"));
                        _headerBuilder.Append(String.Format("\r\nDURATION: {0}", XmlConvert.ToString(DateTime.Now - _recordingStartTime)));
                        _headerBuilder.Append(String.Format("\r\n\r\n"));

                        byte[] headerBytes = Encoding.UTF8.GetBytes(_headerBuilder.ToString());
                        _headerBuilder.Replace("HEADER SIZE: 000000", String.Format("HEADER SIZE: {0:000000}", headerBytes.Length));

                        headerBytes = Encoding.UTF8.GetBytes(_headerBuilder.ToString());

                        headerStream.Write(headerBytes, 0, headerBytes.Length);
                        headerStream.Flush();
                        headerStream.Close();
                    }
                }
                catch
                {
                    _hasPreamble = false;
                }
                finally
                {
                    _headerBuilder = null;
                }
            }

            if (_hasPreamble)
            {
                try
                {
                    using (BinaryReader reader = new BinaryReader(new FileStream(_tempDataFile, FileMode.Open, FileAccess.Read, FileShare.Read)))
                    using (BinaryWriter writer = new BinaryWriter(new FileStream(_tempHeaderFile, FileMode.Append, FileAccess.Write, FileShare.Read)))
                    {
                        int bufferSize = 8192;
                        byte[] dataBuffer = new byte[bufferSize];
                        int numRead = 0;

                        do
                        {
                            numRead = reader.Read(dataBuffer, 0, dataBuffer.Length);
                            if (numRead > 0)
                            {
                                writer.Write(dataBuffer, 0, numRead);
                            }
                        } while (numRead > 0);

                    }

                    string fileName = String.Format("{0}.cpsraw", Path.GetFileNameWithoutExtension(_tempHeaderFile));
                    output = Path.Combine(_targetFolder, fileName);
                    File.Move(_tempHeaderFile, output);
                }
                catch
                {
                    // A failed copy or move keeps the temporary files, so the recording is not lost.
                    _hasPreamble = false;
                    return null;
                }
                _hasPreamble = false;
            }

            try
            {
                if (File.Exists(_tempHeaderFile))
                {
                    File.Delete(_tempHeaderFile);
                }
            }
            catch
            {

            }

            try
            {
                if (File.Exists(_tempDataFile))
                {
                    File.Delete(_tempDataFile);
                }
            }
            catch
            {

            }

            if (output != null && File.Exists(output))
            {
                return output;
            }

            return null;
        }
        #endregion

        #region Static Functions
        /// <summary>
        /// Gets the CPS Raw File descriptor for a physical channel type.
        /// </summary>
        /// <param name="physicalType">The physical type of the channel.</param>
        /// <returns>The CPS Raw File descriptor for the physical channel type.</returns>
        public static string ChannelDescriptorFromPhysicalType(PhysicalChannelType physicalType)
        {
            switch (physicalType)
            {
                case PhysicalChannelType.AM: return "Movement.Piezoelectric.Seat";
                case PhysicalChannelType.AR: return "Respiration.Pneumatic.Abdominal";
                case PhysicalChannelType.TR: return "Respiration.Pneumatic.Thoracic";
                case PhysicalChannelType.AUX1: return "Electrodermal.Potential.Skin";
                case PhysicalChannelType.SC: return "Electrodermal.Conductance.Skin";
                case PhysicalChannelType.SR: return "Electrodermal.Resistance.Skin";
                case PhysicalChannelType.BP: return "Cardiovascular.Pneumatic.Arm";
                case PhysicalChannelType.FC: return "Cardiovascular.Pneumatic.Finger";
                case PhysicalChannelType.PL: return "Cardiovascular.Photoplethysmography.Finger";
                case PhysicalChannelType.SubjectVoice: return "Audio.Microphone.Subject";
                case PhysicalChannelType.ExaminerVoice: return "Audio.Microphone.Examiner";
                case PhysicalChannelType.AUX2: return "Movement.Piezoelectric.Foot";
            }
            return null;
        }

        /// <summary>
        /// Gets the Physical Channel Type from a CPS Raw file channel descriptor.
        /// </summary>
        /// <param name="descriptor">The CPS Raw file chanel descriptor to parse.</param>
        /// <returns>The physical channel represented by the specified descriptor.</returns>
        public static PhysicalChannelType PhysicalTypeFromChannelDescriptor(string descriptor)
        {
            string[] parts = descriptor.Split('.');
            string p0 = "";
            string p1 = "";
            string p2 = "";
            if (parts.Length > 0)
            {
                p0 = parts[0].Trim();
            }
            if (parts.Length > 1)
            {
                p1 = parts[1].Trim();
            }
            if (parts.Length > 2)
            {
                p2 = parts[2].Trim();
            }

            if (String.Compare(p0, "movement", true) == 0)
            {
                if (String.Compare(p2, "foot", true) == 0)
                {
                    return PhysicalChannelType.AUX2;
                }
                else
                {
                    return PhysicalChannelType.AM;
                }
            }
            else if (String.Compare(p0, "respiration", true) == 0)
            {
                if (String.Compare(p2, "thoracic", true) == 0)
                {
                    return PhysicalChannelType.TR;
                }
                else
                {
                    return PhysicalChannelType.AR;
                }
            }
            else if (String.Compare(p0, "electrodermal", true) == 0)
            {
                if (String.Compare(p1, "conductance", true) == 0)
                {
                    return PhysicalChannelType.SC;
                }
                else if (String.Compare(p1, "resistance", true) == 0)
                {
                    return PhysicalChannelType.SR;
                }
                else
                {
                    return PhysicalChannelType.AUX1;
                }
            }
            else if (String.Compare(p0, "cardiovascular", true) == 0)
            {
                if (String.Compare(p1, "photoplethysmography", true) == 0)
                {
                    return PhysicalChannelType.PL;
                }
                else if (String.Compare(p2, "finger", true) == 0)
                {
                    return PhysicalChannelType.FC;
                }
                else
                {
                    return PhysicalChannelType.BP;
                }
            }
            else if (String.Compare(p0, "audio", true) == 0)
            {
                if (String.Compare(p2, "subject", true) == 0)
                {
                    return PhysicalChannelType.SubjectVoice;
                }
                else
                {
                    return PhysicalChannelType.ExaminerVoice;
                }
            }

            throw new ArgumentOutOfRangeException("The descriptor is invalid, or the channel described is not supported!");
        }
        #endregion

        #region Structures
        public class DataPointPacket
        {
            private double[] values;

            public DataPointPacket(int sequenceNumber, TimeSpan offset, int numChan)
            {
                SequenceNumber = sequenceNumber;
                Offset = offset;

                values = new double[numChan];
            }

            public int SequenceNumber { get; private set; }

            public TimeSpan Offset { get; private set; }

            public int NumberOfChannels
            {
                get
                {
                    return values.Length;
                }
            }

            public void SetValue(int idx, double value)
            {
                values[idx] = value;
            }

            public double GetValue(int idx)
            {
                return values[idx];
            }

            public void Serialize(Stream stream)
            {
                if (stream != null)
                {
                    try
                    {
                        byte[] data = BitConverter.GetBytes(SequenceNumber);
                        stream.Write(data, 0, data.Length);

                        data = BitConverter.GetBytes((int)(Offset.TotalMilliseconds * 1000));
                        stream.Write(data, 0, data.Length);

                        for (int i = 0; i < values.Length; i++)
                        {
                            data = BitConverter.GetBytes(values[i]);
                            stream.Write(data, 0, data.Length);
                        }

                    }
                    catch
                    {

                    }
                }
            }

            public static DataPointPacket Deserialize(Stream stream, int numberOfChannels)
            {
                DataPointPacket output = null;

                try
                {
                    byte[] tmp = new byte[4];
                    if (stream.ReadAtLeast(tmp, tmp.Length, false) != tmp.Length)
                    {
                        return null;
                    }
                    int sequenceNumber = BitConverter.ToInt32(tmp, 0);

                    if (stream.ReadAtLeast(tmp, tmp.Length, false) != tmp.Length)
                    {
                        return null;
                    }
                    int offsetUS = BitConverter.ToInt32(tmp, 0);

                    output = new DataPointPacket(sequenceNumber, TimeSpan.FromMilliseconds(offsetUS / 1000.0D), numberOfChannels);

                    for (int i = 0; i < output.NumberOfChannels; i++)
                    {
                        tmp = new byte[8];
                        if (stream.ReadAtLeast(tmp, tmp.Length, false) != tmp.Length)
                        {
                            return null;
                        }
                        double chanValue = BitConverter.ToDouble(tmp, 0);

                        output.SetValue(i, chanValue);
                    }

                }
                catch
                {
                    output = null;
                }

                return output;
            }
        }
        #endregion

        #region Instance Properties
        public string Name
        {
            get
            {
                return _recordingName;
            }
            set
            {
                _recordingName = value;
            }
        }
        #endregion

        #region Instance Methods
        public DataPointPacket CreateDataPointPacket(PolygraphDevice device, IList<PhysicalChannelSource> channels)
        {
            TimeSpan offset = TimeSpan.Zero;

            if (_stopwatch == null)
            {
                if (!_hasPreamble)
                {
                    _recordingStartTime = DateTime.Now;

                    _headerBuilder = new StringBuilder();

                    _headerBuilder.Append("### CPSpro Polygraph Instrument Raw Data - DO NOT EDIT THIS FILE MANUALLY ###\r\n");
                    _headerBuilder.Append("FILE VERSION: 1.3\r\n");
                    _headerBuilder.Append("HEADER SIZE: 000000\r\n");
                    _headerBuilder.Append("MIME: application/x-gzip\r\n");

                    string productStr = "CPS";
                    string versionStr = "-";

                    Assembly execAssembly = Assembly.GetEntryAssembly();
                    if (execAssembly != null)
                    {
                        var prodattr = execAssembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                        productStr = (prodattr.FirstOrDefault() as AssemblyProductAttribute)?.Product ?? "CPS";
                        versionStr = execAssembly.GetName().Version.ToString();
                    }

                    _headerBuilder.Append(String.Format("SOFTWARE VERSION: {0}/{1}\r\n", productStr, versionStr));
                    _headerBuilder.Append(String.Format("INSTRUMENT: {0}/{1:0.00}\r\n", device.DeviceType, device.FirmwareInfo));
                    _headerBuilder.Append(String.Format("DATA FREQUENCY: {0:0.00}Hz\r\n", _deviceFrequency));

                    //Xml Timestamps should specify a Zulu (UTC) flag so that the "Z" char shows up; its not useful to clients
                    //otherwise unless consumers add that on manually
                    var tstamp = XmlConvert.ToString(_recordingStartTime, XmlDateTimeSerializationMode.Utc);
                    _headerBuilder.Append(String.Format("RECORDING TIME: {0}\r\n", tstamp));
                    _headerBuilder.Append("CHANNELS: ");

                    for (int i = 0; i < channels.Count; i++)
                    {
                        string name = ChannelDescriptorFromPhysicalType(channels[i].PhysicalType);
                        if (i < channels.Count - 1)
                        {
                            _headerBuilder.Append(String.Format("{0},", name));
                        }
                        else
                        {
                            _headerBuilder.Append(name);
                        }
                    }

                    _outputDataStream = new GZipStream(_outputDataStream, CompressionMode.Compress);

                    _hasPreamble = true;
                }

                _stopwatch = new Stopwatch();
                _stopwatch.Start();
            }
            else
            {
                offset = _stopwatch.Elapsed;
                _stopwatch.Restart();
            }

            return new DataPointPacket(_sequenceNumber++, offset, channels.Count);
        }
        #endregion
    }
}
