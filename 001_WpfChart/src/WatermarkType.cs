/*
 * Watermark kinds: none, an image, or text.
 */
namespace WpfChart
{
    public enum WatermarkType { None, Image, Text };
}
