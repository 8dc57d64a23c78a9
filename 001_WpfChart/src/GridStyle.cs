/*
 * Grid line styles, including None to draw no grid.
 */
namespace WpfChart
{
    public enum GridStyle { None, Dotted, Dashed, Solid }
}
