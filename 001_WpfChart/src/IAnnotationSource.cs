/*
 * Indexed store of annotation visuals, with add, remove and a notification that annotations
 * changed.
 */
namespace WpfChart
{
    public interface IAnnotationSource
    {
        int AnnotationsCount { get; }
        AnnotationVisual GetAnnotation(int index);
        void AddAnnotation(AnnotationVisual annotation);
        void RemoveAnnotation(AnnotationVisual annotation);

        void AnnotationsUpdated();
    }
}
