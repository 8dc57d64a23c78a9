using System;

namespace Prinonia.Media.Filters {
    /// <summary>
    /// A flag-type enumeration that represents the available DirectShow
    /// filter types that FENBETO supports.
    /// </summary>
    [Flags]
    public enum DSFilterType {
        /// <summary>
        /// The low bits give the role and 4096/8192 give the media kind. They combine, so
        /// AudioEncoder = 4096 | 32 = 4128.
        /// </summary>
        Undefined = 0,
        Transform = 1,
        Splitter = 2,
        Mixer = 4,
        Muliplexor = 8,
        Demultiplexor = 16,
        Encoder = 32,
        Decoder = 64,
        Audio = 4096,
        Video = 8192,
        AudioEncoder = Audio | Encoder,
        VideoEncoder = Video | Encoder,
        AudioDecoder = Audio | Decoder,
        VideoDecoder = Video | Decoder,
        VideoTransform = Video | Transform,
        AudioTransform = Audio | Transform
    }

}
