// Stand-in for the native half of Prinonia.Media's playback classes (DirectShow host not in the
// repository). It opens the file with TagLib# instead of a filter graph: duration and the stored
// metadata are read from the file itself, MP4 metadata (the "Metadata" XML) is written back into an
// iTunes-style freeform atom. There is no renderer: Play/Pause/Stop/SeekTo drive a position clock.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using Prinonia.Media.Filters;
using Prinonia.Media.Presentation;
using Prinonia.Media.Util;
using Lock = Prinonia.Media.Util.Lock;

namespace Prinonia.Media.Playback {
    public abstract partial class PlayableMedia {
        private TimeSpan _position = TimeSpan.Zero;
        private DateTime _playStartedAt;
        private int _volume;
        private int _balance;

        protected PlayableMedia(String path, DSFilterManager filterManager) {
            SynchRoot = new object();
            _path = path;
            _filterManager = filterManager;
            using (TagLib.File file = OpenFile(path)) {
                _duration = file.Properties.Duration;
            }
        }

        internal static TagLib.File OpenFile(String path) {
            try {
                return TagLib.File.Create(path);
            } catch (Exception e) {
                throw new MediaException("Cannot open media file " + path, e);
            }
        }

        /// <summary>Stops the clock at the end of the clip.</summary>
        private void PollGraphTimerTick(object state) {
            if (_lastMediaState == MediaState.Playing && GetCurrentPosition() >= _duration) {
                Stop();
            }
        }

        private void SetState(MediaState state, TimeSpan position) {
            using (Lock l = new Lock(SynchRoot)) {
                _position = position;
                _playStartedAt = DateTime.UtcNow;
                if (_lastMediaState == state) {
                    return;
                }
                _lastMediaState = state;
            }
            OnStateChanged(EventArgs.Empty);
        }

        public virtual void Play() {
            SetState(MediaState.Playing, GetCurrentPosition());
            if (_tmrPollGraph == null) {
                _tmrPollGraph = new Timer(new TimerCallback(PollGraphTimerTick), null, 50, 50);
            }
        }

        public virtual void Pause() {
            SetState(MediaState.Paused, GetCurrentPosition());
        }

        public virtual void Stop() {
            SetState(MediaState.Stopped, TimeSpan.Zero);
        }

        public virtual void SeekTo(TimeSpan position) {
            SetState(_lastMediaState, position < _duration ? position : _duration);
        }

        public virtual TimeSpan GetCurrentPosition() {
            using (Lock l = new Lock(SynchRoot)) {
                if (_lastMediaState != MediaState.Playing) {
                    return _position;
                }
                TimeSpan now = _position + (DateTime.UtcNow - _playStartedAt);
                return now < _duration ? now : _duration;
            }
        }

        public virtual int Volume {
            get { return _volume; }
            set { _volume = value; }
        }

        public virtual int Balance {
            get { return _balance; }
            set { _balance = value; }
        }

        public virtual MediaState State {
            get { return _lastMediaState; }
        }
    }

    public partial class PlayableMP4 {
        private const string MetadataMean = "Prinonia.Media";
        private const string MetadataName = "Metadata";

        private unsafe void FetchValues() {
            using (TagLib.File file = OpenFile(_path)) {
                string xml = (file.GetTag(TagLib.TagTypes.Apple, false) as TagLib.Mpeg4.AppleTag)?.GetDashBox(MetadataMean, MetadataName);
                if (!string.IsNullOrEmpty(xml)) {
                    fixed (char* p = xml) {
                        ParseFileData((byte*)p, (UInt32)xml.Length);
                    }
                }
            }
        }

        /// <summary>Writes the values as the versioned Metadata XML that ParseFileData reads.</summary>
        public virtual void CommitMetadataChanges() {
            var sb = new StringBuilder();
            using (XmlWriter w = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true })) {
                w.WriteStartElement("Metadata");
                w.WriteAttributeString("Version", METADATA_VERSION.ToString());
                foreach (var pair in _values.Where(p => p.Value != null)) {
                    w.WriteStartElement("MetadataItem");
                    w.WriteAttributeString("Name", pair.Key);
                    if (pair.Value is byte[] bytes) {
                        w.WriteAttributeString("Type", "Binary");
                        w.WriteAttributeString("Encoding", "Base64");
                        w.WriteString(Convert.ToBase64String(bytes));
                    } else if (pair.Value is DateTimeOffset || pair.Value is DateTime) {
                        w.WriteAttributeString("Type", "Date");
                        w.WriteString(pair.Value is DateTime d ? XmlConvert.ToString(d, XmlDateTimeSerializationMode.RoundtripKind) : XmlConvert.ToString((DateTimeOffset)pair.Value));
                    } else {
                        w.WriteAttributeString("Type", pair.Value is TimeSpan ? "Time" : pair.Value.GetType().Name);
                        w.WriteString(Convert.ToString(pair.Value, CultureInfo.InvariantCulture));
                    }
                    w.WriteEndElement();
                }
                w.WriteEndElement();
            }
            using (TagLib.File file = OpenFile(_path)) {
                ((TagLib.Mpeg4.AppleTag)file.GetTag(TagLib.TagTypes.Apple, true)).SetDashBox(MetadataMean, MetadataName, sb.ToString());
                file.Save();
            }
        }

        /// <summary>No filter graph without the DirectShow host: no demultiplexor.</summary>
        protected override PUnknown GetDemuxOverride() {
            return null;
        }

        protected override void RenderVideoOverride(int trackIndex, PreviewWindow win) {
            throw new MediaException("Rendering video needs the DirectShow host, which is not part of this build.");
        }

        protected override void RenderAudioOverride(int trackIndex) {
            throw new MediaException("Rendering audio needs the DirectShow host, which is not part of this build.");
        }
    }

    public partial class PlayableASF {
        /// <summary>Attributes set or removed (null) since the file was opened; ASF commits nothing.</summary>
        private readonly System.Collections.Generic.Dictionary<string, object> _changed = new System.Collections.Generic.Dictionary<string, object>();

        public virtual object GetMetadataAttribute(string metadataAttributeName) {
            if (_changed.TryGetValue(metadataAttributeName, out object value)) {
                return value;
            }
            using (TagLib.File file = OpenFile(_path)) {
                var tag = file.GetTag(TagLib.TagTypes.Asf, false) as TagLib.Asf.Tag;
                TagLib.Asf.ContentDescriptor d = tag?.GetDescriptors(metadataAttributeName).FirstOrDefault();
                if (d == null) {
                    return null;
                }
                switch (d.Type) {
                    case TagLib.Asf.DataType.DWord: return d.ToDWord();
                    case TagLib.Asf.DataType.QWord: return d.ToQWord();
                    case TagLib.Asf.DataType.Word: return d.ToWord();
                    case TagLib.Asf.DataType.Bool: return d.ToBool();
                    case TagLib.Asf.DataType.Bytes: return d.ToByteVector().Data;
                    default: return d.ToString();
                }
            }
        }

        public virtual void SetMetadataAttribute(string metadataAttributeName, object value) {
            _changed[metadataAttributeName] = value;
        }

        public virtual void RemoveMetadataAttribute(string metadataAttributeName) {
            _changed[metadataAttributeName] = null;
        }

        protected override PUnknown GetDemuxOverride() {
            return null;
        }

        protected override void RenderVideoOverride(int trackIndex, PreviewWindow win) {
            throw new MediaException("Rendering video needs the DirectShow host, which is not part of this build.");
        }

        protected override void RenderAudioOverride(int trackIndex) {
            throw new MediaException("Rendering audio needs the DirectShow host, which is not part of this build.");
        }
    }
}
