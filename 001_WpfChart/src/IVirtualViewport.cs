/*
 * Viewport contract: a manager pushes virtual size, offset, divider location, horizontal scale and
 * point limit into it, and it switches into and out of printing mode with given options.
 */
using System.Windows;

namespace WpfChart
{
    public interface IVirtualViewport
    {
        IVirtualViewportManager ViewportManager { get; set; }

        void UpdateVirtualSize(Size newSize);
        void UpdateVirtualOffset(Point newOffset);
        void UpdateDividerLocation(Point newLocation);
        void UpdateScale(double newScaleX);
        void UpdatePointsLimit(int newPointsLimit);

        void EnterPrintingMode(ChartPrintOptions cpo);
        void ExitPrintingMode();
    }
}
