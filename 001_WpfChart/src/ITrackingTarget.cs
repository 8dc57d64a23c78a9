/*
 * Internal contract for a selectable, movable, sizable item that the user can activate or delete.
 */
using System.Windows;

namespace WpfChart
{
    interface ITrackingTarget
    {
        void OnUserActivate(Point screen);
        void OnUserRequestDelete();
        bool IsSelected { get; set; }
        Point Location {get; set;}
        Size Size { get; set; }
    }
}
