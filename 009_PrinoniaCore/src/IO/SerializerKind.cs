/*
 * Selects a serializer format; Legacy is 0, the default value.
 */
namespace Prinonia.Core.IO
{
    public enum SerializerKind
    {
        Legacy,
        CPSpro2010,
        DACA,
        Llm
    }
}
