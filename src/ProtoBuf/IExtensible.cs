/*
 * Gives access to an object's extension data, creating it on request if it is missing.
 */
namespace ProtoBuf
{
    internal interface IExtensible
    {
        IExtension GetExtensionObject(bool createIfMissing);
    }
}
