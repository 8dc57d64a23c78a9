namespace CPSCore.CPS
{
    /// <summary>
    /// Gender which appears on the subject page.
    /// </summary>
    /// <remarks>This type is not public because we do c# programing - we don't start converting to strings.</remarks>
    enum GenderType
    {
        /// <summary>
        /// A male subject.
        /// </summary>
        Male = 1,
        /// <summary>
        /// A female subject.
        /// </summary>
        Female = 2
    }
}
