using System;

namespace TORTEZA.Writer
{
    #region Delegates

    /// <summary>
    /// Carries no details, unlike the failure and success events, which carry the item's ItemInfo.
    /// </summary>
    public delegate void ExportDriveFull();
    public delegate void ExportFailure(ItemInfo p_objInfo);
    public delegate void ExportSuccess(ItemInfo p_objInfo);
    public delegate void ExportFileNameChanged(ExportFileInfo p_objEptFileInfo);

    #endregion Delegates
}
