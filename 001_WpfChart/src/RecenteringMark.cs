/*
 * Immutable record of one recentering: the X where it happened, the direction the signal moved and
 * the offset in force from then on.
 */
namespace WpfChart
{
    public class RecenteringMark
    {
        public RecenteringMark(double markPointOffset, PointsRecenteredDirection direction, double newRecenteringOffset)
        {
            this.MarkPointOffset = markPointOffset;
            this.Direction = direction;
            this.NewRecenteringOffset = newRecenteringOffset;
        }

        /// <summary>
        /// The total offset, not the change; regeneration assigns it as it stands.
        /// </summary>
        public double NewRecenteringOffset { get; private set; }

        public PointsRecenteredDirection Direction { get; private set; }

        public double MarkPointOffset { get; private set; }
    }
}
