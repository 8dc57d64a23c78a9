// Stand-in for the native half of Prinonia.Media's preview window and recording classes (DirectShow
// host not in the repository). The preview window is a plain Win32 child window; capture devices,
// capture graphs and device properties need the host, so a recording session cannot start and says so.
using System;
using System.Runtime.InteropServices;
using Prinonia.Media.Util;

namespace Prinonia.Media.Presentation {
    public partial class PreviewWindow {
        protected override unsafe HandleRef BuildWindowCore(HandleRef hwndParent) {
            const int WS_CHILD = 0x40000000, WS_VISIBLE = 0x10000000;
            _hwnd = Module1.CreateWindowEx(0, "static", _previewWindowName, WS_CHILD | WS_VISIBLE, 0, 0, _width, _height, hwndParent.Handle, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            return new HandleRef(this, (IntPtr)_hwnd);
        }

        /// <summary>Releases the renderer and tells the source the preview is gone.</summary>
        public void DetachFromRenderer() {
            IPreviewSource source = _previewSource;
            _previewSource = null;
            if (_videoRendererWindow != null) {
                _videoRendererWindow.Dispose();
                _videoRendererWindow = null;
            }
            if (source != null) {
                source.OnPreviewDetached(this);
            }
        }
    }
}

namespace Prinonia.Media.Recording {
    public partial class AVInputDevice {
        public String FriendlyName {
            get { return m_cachedFriendlyName; }
        }

        /// <summary>Creates the capture filter of this device.</summary>
        public PUnknown Create() {
            throw new MediaException("Capture device " + FriendlyName + " needs the DirectShow host, which is not part of this build.");
        }
    }

    public partial class VideoInputDevice {
        /// <summary>No pins can be queried without the host: no hardware encoder is found.</summary>
        private void QueryPins() {
            _encoderSupport = H264EncoderSupport.SoftwareOnly;
        }
    }

    public partial class VideoSource {
        /// <summary>Without the host no compressed pin can be found on a new input, so none is kept.</summary>
        private void checkForEncoder() {
            if (_pinCompressed != null) {
                _pinCompressed.Dispose();
                _pinCompressed = null;
            }
        }
    }

    public partial class AudioSource {
        internal void RemoveFromGraph() {
            if (m_pcmPreview != null) {
                m_pcmPreview.Dispose();
                m_pcmPreview = null;
            }
            if (m_teePin != null) {
                m_teePin.Dispose();
                m_teePin = null;
            }
        }
    }

    public partial class DynamicVideoProperty {
        /// <summary>The device cannot be read without the host: the last known value stays.</summary>
        private void Update() {
        }
    }

    public partial class RecordingSession {
        private void CheckMediaFramework() {
            throw new MediaException("Recording needs the DirectShow host, which is not part of this build.");
        }

        private void RenderPreviews() {
            if (_graph == null) {
                throw new MediaException("Previews need the DirectShow host, which is not part of this build.");
            }
        }

        private void Close() {
            _isRecording = false;
        }

        /// <summary>Hands PCM samples from an audio sink to the delegate of the source it belongs to.</summary>
        private unsafe void OnReceiveAudio(IUnknown* pSink, void* pData, int cBytes, long ts) {
            byte[] buffer = new byte[cBytes];
            Marshal.Copy((IntPtr)pData, buffer, 0, cBytes);
            foreach (AudioSource src in _audioSources) {
                if (src.PcmPreview != null && src.PcmPreview.GetObject() == pSink && src.Delegate != null) {
                    src.Delegate.OnAudio(src, buffer, ts);
                }
            }
        }
    }
}
