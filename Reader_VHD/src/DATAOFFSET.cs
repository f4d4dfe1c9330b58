namespace Reader_VHD
{
    /// <summary>
    /// Place of a disk sector in a dynamic VHD: the block that holds it and the sector in that block.
    /// </summary>
    internal struct DATAOFFSET
    {
        internal uint m_uiBlockNumber;
        /// <summary>
        /// Zero-based; when filled by getDataOffset, always less than the block size in sectors.
        /// </summary>
        internal uint m_uiSectorInBlock;
    }
}
