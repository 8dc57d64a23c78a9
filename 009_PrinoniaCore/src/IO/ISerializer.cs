/*
 * Tests whether given bytes can be deserialized and supplies an ISerialization.
 */
using Prinonia.Core.Config;

namespace Prinonia.Core.IO
{
    public interface ISerializer
    {
        bool CanDeserialize(byte[] evidence);
        ISerialization GetSerialization();
    }
}
