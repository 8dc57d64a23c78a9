/*
 * Plays an MP4 file through the shared base class and keeps its metadata as a name-to-value
 * dictionary that callers read, set and remove by name. The constructor creates the dictionary and
 * then calls FetchValues. ParseFileData turns a block of UTF-16 XML text into typed entries in
 * that dictionary. Releasing the demux stops playback before the demux filter is disposed, and
 * Dispose(true) releases the demux before the base class tears down the graph. The three
 * IMetaDataEditor methods shown only change the in-memory dictionary.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Prinonia.Media.Util;
using Prinonia.Media.Presentation;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Xml;
using Prinonia.Media.Filters;

namespace Prinonia.Media.Playback {
    /// <summary>
    /// A DirectShow interface for meta-data editing and file playback of media files.
    /// </summary>
    public partial class PlayableMP4 : PlayableMedia, IMetaDataEditor {

        /// <summary>
        /// Lowest version parsed item by item: a Version attribute of 1.0 or higher takes the
        /// MetadataItem path, and anything lower or missing takes the flat-element path.
        /// </summary>
        private static Version METADATA_VERSION = new Version(1, 0);

        // metadata
        private Dictionary<String, Object> _values;
        

        // Will point to the filter that splits the file into component files
        private PUnknown _demux = null;

        /// <summary>
        /// Reads len UTF-16 characters, not bytes, starting at p. Any exception is rethrown as a
        /// MediaException with the original as its inner exception, so callers see one exception
        /// type. That covers malformed XML, a bad Base64 or date string, and a name that is already
        /// in the dictionary, which makes Add throw.
        /// </summary>
        private unsafe void ParseFileData(byte* p, UInt32 len) {

            String name, type;
            Version version = null;

            try {

                IntPtr ip = new IntPtr(p);

                System.IO.StringReader sr = new System.IO.StringReader(Marshal.PtrToStringUni(ip, (int)len));

                XmlReader r = XmlReader.Create(sr);

                r.ReadToFollowing("Metadata");
                String versionStr = r.GetAttribute("Version");
                // The Version constructor needs at least a major and a minor part, so a value such
                // as "1" throws, while "1.0" passes the check below.
                if (versionStr != null) {
                    version = new Version(versionStr);
                }

                // Only parse things we know how to parse
                if (version >= METADATA_VERSION) {

                    // Go to the first MetadataItem
                    bool more = r.ReadToDescendant("MetadataItem");

                    // Each pass handles one MetadataItem, and ReadString consumes that element's
                    // text content.
                    while (more) {

                        name = r.GetAttribute("Name");
                        type = r.GetAttribute("Type");

                        // Binary items are kept only when Encoding is exactly "Base64". Any other
                        // encoding skips the item without an error.
                        if (type == "Binary") {


                            String encoding = r.GetAttribute("Encoding");

                            if (encoding == "Base64") {
                                _values.Add(name, Convert.FromBase64String(r.ReadString()));
                            }

                        } else if (type == "Date") {

                            // Unlike the numeric branches, a date that does not parse throws here,
                            // and the whole parse fails rather than dropping the one item.
                            DateTimeOffset off = XmlConvert.ToDateTimeOffset(r.ReadString());
                            _values.Add(name, off);

                        } else if (type == typeof(Int32).Name) {

                            // Type must match the CLR short name exactly, such as "Int32". An item
                            // that fails TryParse is dropped: "3000000000" is out of range for
                            // Int32 and is skipped, but it would be stored if declared as "Int64".
                            int int32;
                            if (Int32.TryParse(r.ReadString(), out int32)) {
                                _values.Add(name, int32);
                            }

                        } else if (type == typeof(Int16).Name) {

                            Int16 int16;
                            if (Int16.TryParse(r.ReadString(), out int16)) {
                                _values.Add(name, int16);
                            }

                        } else if (type == typeof(Int64).Name) {

                            Int64 int64;
                            if (Int64.TryParse(r.ReadString(), out int64)) {
                                _values.Add(name, int64);
                            }

                        } else if (type == typeof(UInt16).Name) {

                            UInt16 uint16;
                            if (UInt16.TryParse(r.ReadString(), out uint16)) {
                                _values.Add(name, uint16);
                            }

                        } else if (type == typeof(UInt32).Name) {

                            UInt32 uint32;
                            if (UInt32.TryParse(r.ReadString(), out uint32)) {
                                _values.Add(name, uint32);
                            }

                        } else if (type == typeof(UInt64).Name) {

                            UInt64 uint64;
                            if (UInt64.TryParse(r.ReadString(), out uint64)) {
                                _values.Add(name, uint64);
                            }

                        } else if (type == typeof(Guid).Name) {

                            Guid guid = new Guid();
                            if (Guid.TryParse(r.ReadString(), out guid)) {
                                _values.Add(name, guid);
                            }

                        } else if (type == "Time") {

                            // TimeSpan.TryParse reads text such as "01:30:00" as 90 minutes.
                            TimeSpan ts = new TimeSpan();
                            if (TimeSpan.TryParse(r.ReadString(), out ts)) {
                                _values.Add(name, ts);
                            }
                            
                        } else {
                            // An unknown or missing Type keeps the raw text as a string.
                            _values.Add(name, r.ReadString());
                        }

                        // Returns false when no further MetadataItem sibling exists, which ends
                        // the loop.
                        more = r.ReadToNextSibling("MetadataItem");
                    }
                } else {

                    // Flat path: each child element's name maps to its text, and the loop stops at
                    // the first end tag it meets. For <Metadata><Title>Clip</Title></Metadata>,
                    // the two Read calls step over the text and the closing tag, giving Title =
                    // "Clip".
                    while (r.Read() && r.NodeType != XmlNodeType.EndElement) {
                        if (r.NodeType == XmlNodeType.Element) {
                            String tagName = r.Name;
                            r.Read();
                            String value = r.Value;
                            r.Read();
                            _values.Add(tagName, value);
                        }
                    }
                }

            } catch (Exception ex) {
                throw new MediaException("Error parsing meta-data for this file", ex);
            }
        }


        /// <summary>
        /// Releases any resources, frees ComObject for garbage collection.
        /// </summary>
        protected override void ReleaseDemuxOverride() {
            // Playback is stopped before the demux is disposed. Nulling the field makes a second
            // release do nothing.
            Stop();
            if (_demux != null) {
                _demux.Dispose();
                _demux = null;
            }
        }


        #region construction

        internal PlayableMP4(String path, DSFilterManager filterManager)
            : base(path, filterManager) {

            // If FetchValues throws, the flag stays false and the finally block disposes the base
            // resources before the exception leaves the constructor.
            bool okay = false;
            try {
                // Created before FetchValues so that parsing has a dictionary to add to.
                _values = new Dictionary<string, object>();
                this.FetchValues();
                okay = true;

            } finally {
                if (!okay) {
                    base.Dispose(true);
                }
            }
        }

        #endregion

        #region implementation

        /// <summary>
        /// Releases any resources, frees ComObject for garbage collection.
        /// </summary>
        private void DisposeInternal() {
            // The base class sets _disposed only after this runs, so a repeated Dispose skips the
            // demux.
            if (!_disposed) {
                
                if (_demux != null) {
                    _demux.Dispose();
                    _demux = null;
                }
                
            }
        }
        #endregion


        #region IMetaDataEditor Members

        public virtual object GetMetadataAttribute(string metadataAttributeName) {
            // A missing name returns null, which looks the same as a name stored with a null
            // value.
            if (_values.ContainsKey(metadataAttributeName)) {
                return _values[metadataAttributeName];
            } else {
                return null;
            }
        }

        public virtual void SetMetadataAttribute(string metadataAttributeName, object value) {

            // Adds a new entry or overwrites an existing one; unlike parsing, it never throws for
            // a name that is already present.
            if(_values.ContainsKey(metadataAttributeName)) {
                _values[metadataAttributeName] = value;
            } else {
                _values.Add(metadataAttributeName, value);
            }
        }

        public virtual void RemoveMetadataAttribute(string metadataAttributeName) {
            // Removing a name that is not present does nothing.
            if (_values.ContainsKey(metadataAttributeName)) {
                _values.Remove(metadataAttributeName);
            }
        }
        
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases any resources, frees ComObject for garbage collection.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing) {
            // base.Dispose(true) runs in the finally block, so the graph is still torn down if
            // releasing the demux throws. With disposing false, only the base is called.
            if (disposing) {

                try {
                    DisposeInternal();
                } finally {
                    base.Dispose(true);
                }

            } else {
                base.Dispose(false);
            }
        }

        #endregion        
    }
}
