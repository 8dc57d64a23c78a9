namespace Prinonia.Core.IO
{
    /// <summary>
    /// Interface that allows setting the Index for a Serializable object. Not intended for use in syste code.
    /// </summary>
    public interface ISerializableObjectIndexSetter
    {
        /// <summary>
        /// Allows setting of the Index
        /// </summary>
        /// <param name="index"></param>
        void SetIndex(int index);
    }
}
