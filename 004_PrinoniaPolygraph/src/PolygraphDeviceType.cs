/*
 * Device kinds, with explicit values from 0 to 3.
 */
namespace Prinonia.Polygraph
{
    public enum PolygraphDeviceType
    {
        Default = 0,
        CPSproDevice = 1,
        CPSproSimulator = 2,
        CPSElite = 3
    }
}
