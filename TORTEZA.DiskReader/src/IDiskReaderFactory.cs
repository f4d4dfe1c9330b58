/*
 * Abstract factory for IDiskReader instances, built either from deserialization parameters or from
 * an untyped object whose expected type each subclass defines.
 */
using TORTEZA.VMwareCommon;
using System.Runtime.CompilerServices;

namespace TORTEZA.DiskReader {
        public abstract class IDiskReaderFactory
        {
            public abstract IDiskReader CreateInstance(DeserializeParams p_deserializeParams);
            public abstract IDiskReader CreateInstance(object p_instanceParams);
        }
}
