namespace CPSCore.CPS
{
    /// <summary>
    /// Health of the subject - selectable on the examination page.
    /// </summary>
    public enum HealthType
    {
        /// <summary>
        /// Excellent health
        /// </summary>
        Excellent = 1,
        /// <summary>
        /// Good health
        /// </summary>
        Good = 2,
        /// <summary>
        /// Fair health
        /// </summary>
        Fair = 3,
        /// <summary>
        /// Poor health
        /// </summary>
        Poor = 4
    }
}
