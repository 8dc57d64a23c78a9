/*
 * Identifies a device source by ID, display name and location.
 */
namespace Prinonia.Polygraph
{
    public interface IPolygraphDeviceSource
    {
        string ID { get; }

        string DisplayName { get; }

        string Location { get; }
    }
}
