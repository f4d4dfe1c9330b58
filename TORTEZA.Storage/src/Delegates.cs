using TORTEZA.FileSystemItems;

namespace TORTEZA
{
    public delegate void FileFound(SysFile p_objFile);

    public delegate void FolderFound(SysFolder p_objFolder);

    /// <summary>
    /// Mirrors FileSystemReader.UpdatePercent but is a separate delegate type.
    /// </summary>
    public delegate void UpdateProgress(int p_intPercent);
}
