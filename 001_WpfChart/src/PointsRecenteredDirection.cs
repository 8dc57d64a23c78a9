/*
 * Direction in which points were recentered: up or down.
 */
namespace WpfChart
{
    public enum PointsRecenteredDirection { Up, Down}
}
