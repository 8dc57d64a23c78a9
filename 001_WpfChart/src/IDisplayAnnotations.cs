/*
 * Display side that is given an annotation source and told to redraw.
 */
namespace WpfChart
{
    public interface IDisplayAnnotations
    {
        IAnnotationSource AnnotationSource { get; }

        void SetAnnotationSource(IAnnotationSource source);

        void UpdateAnnotationsDisplay();

    }
}
