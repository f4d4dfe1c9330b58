namespace TORTEZA.FileSystemReader
{
    public abstract class IFileSystemReaderFactory
    {
        public abstract IFileSystemReader CreateInstance(FileSystemReaderParams p_objFileSystemReaderParams);
    }
}
