namespace CPSCore.CPS
{
    /// <summary>
    /// CPS computer/polygraph instrument type.
    /// </summary>
    public enum InstrumentType
    {
        /// <summary>
        /// Unknown instrument type
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// CPS computer/polygraph
        /// </summary>
        CPS = 1,
        /// <summary>
        /// CPS Pro computer/polygraph
        /// </summary>
        CPSPro = 2,
        /// <summary>
        /// CPS Pro Simulator
        /// </summary>
        CPSproSimulator = 3,
        /// <summary>
        /// CPS Elite computer/polygraph
        /// </summary>
        CPSElite = 4
    }
}
