/*
 * Whether question bars are drawn in front of or behind the grid.
 */
namespace WpfChart
{
    public enum QuestionBarMode { InFrontOfGrid, BehindGid }
}
