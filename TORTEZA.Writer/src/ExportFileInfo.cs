using System;

namespace TORTEZA.Writer
{
    /// <summary>
    /// Carried by ExportFileNameChanged; the mailbox writer never raises that event, so it holds
    /// no details.
    /// </summary>
    public class ExportFileInfo
    {
    }
}
