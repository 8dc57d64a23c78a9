/*
 * Print either all runtime questions or only the relevant ones.
 */
namespace WpfChart
{
    public enum RuntimeQuestionsPrintMode { All, OnlyRelevant }
}
