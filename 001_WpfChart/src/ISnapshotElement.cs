using System.Windows;
using System.Windows.Media;

namespace WpfChart
{
    /// <summary>
    /// Setup belongs to the caller: the image must be at least GetRequiredSize(), and the offset
    /// and clip must be pushed before TakeSnapshot. Implementations draw without setting up either.
    /// </summary>
    public interface ISnapshotElement
    {
        /// <summary>
        /// Indicates required image size to capture snapshot at full resolution
        /// <returns>Size in pixels</returns>
        /// </summary>
        Size GetRequiredSize();

        /// <summary>
        /// Takes snapshot of element within indictaed bounds.  This method assumes
        /// image size is greater than or equal to size returned by GetRequiredSize()
        /// Caller should push offset and clipping onto image context prior to calling
        /// </summary>
        /// <param name="context">Context to draw into.</param>
        /// <param name="bounds">Clipping bounds with respect to element</param>
        void TakeSnapshot(DrawingContext context, Rect bounds);
    }
}
