using TORTEZA.FileSystemItems;

namespace TORTEZA.FileSystemReader
{
    public delegate void DelFileFound(SysFile p_objFile);

    public delegate void DelFolderFound(SysFolder p_objFolder);

    /// <summary>
    /// Reads p_lngSize bytes of the image at p_lngOffset into p_btBuffer; returns the count read.
    /// </summary>
    public delegate int DelGetBuffer(out byte[] p_btBuffer, long p_lngOffset, long p_lngSize);

    /// <summary>
    /// Maps an offset of the disk to the offset of the image file that holds it.
    /// </summary>
    public delegate long DelGetActualOffset(long p_lngOffset);

    /// <summary>
    /// Same signature as TORTEZA.UpdateProgress but a distinct type; converting needs a new
    /// delegate or a lambda.
    /// </summary>
    public delegate void UpdatePercent(int p_intPercent);
}
