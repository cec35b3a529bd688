/*
 * Extension data store used through paired calls: BeginAppend is followed by EndAppend, which
 * commits or discards, and BeginQuery is followed by EndQuery.
 */
using System.IO;

namespace ProtoBuf {
    internal interface IExtension
    {
        Stream BeginAppend();
        void EndAppend(Stream stream, bool commit);
        Stream BeginQuery();
        void EndQuery(Stream stream);
        int GetLength();
    }
}
