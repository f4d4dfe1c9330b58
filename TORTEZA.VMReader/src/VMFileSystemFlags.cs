namespace TORTEZA.VMReader
{
    /// <summary>
    /// Flags of the $FILE_NAME attribute, as NTFS writes them (mkntfs and ntfs-3g flag a
    /// directory 0x10000000).
    /// </summary>
    internal enum VMFileSystemFlags : uint
    {
        /// <summary>
        /// Callers test the directory bit first, so a flag word with both bits set counts as a
        /// folder.
        /// </summary>
        FILE_ATTRIBUTE_ARCHIVE = 0x20,
        FILE_ATTRIBUTE_DIRECTORY = 0x10000000
    }
}
