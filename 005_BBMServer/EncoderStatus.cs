/*
 * Holds three flags, set by ValidateEncoders, for the encoder files found.
 */
namespace Torrora.Media.Videos.Transcoder
{
    public class EncoderStatus
    {
        public bool Mpeg4Encoder;
        public bool AacEncoder;
        public bool Mp4Multiplexer;
    }
}
