namespace TORTEZA.VMReader
{
    /// <summary>
    /// Signature at the start of an MFT record: "FILE" read as a little-endian uint.
    /// </summary>
    internal enum VMFileSystemFile0Sig : uint
    {
        /// <summary>
        /// This is compared against the first uint of every record buffer. Any other value skips
        /// parsing.
        /// </summary>
        FILE = 0x454C4946
    }
}
