namespace TORTEZA.Storage
{
    public abstract class IStorageFactory
    {
        public abstract IStorageReader CreateInstance(StorageParams p_objStorageParams);
    }
}
