/*
 * Something an annotation attaches to, exposing a relative vertical offset and visibility.
 */
namespace WpfChart
{
    public interface IAnnotationTarget
    {
        double GetRelativeVerticalOffset();

        bool IsVisible { get; }
    }
}
