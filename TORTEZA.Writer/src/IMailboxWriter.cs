using System;
using TORTEZA.SysMessagingItems;

namespace TORTEZA.Writer.IMailboxWriter
{
    /// <summary>
    /// A writer that exports folders and items into a mailbox and reports each item's outcome
    /// through the export events.
    /// </summary>
    public interface IMailboxWriter
    {
        #region Events

        event ExportDriveFull OnExportDriveFull;
        event ExportFailure OnExportFailure;
        event ExportSuccess OnExportSuccess;
        event ExportFileNameChanged onExportFileNameChanged;

        #endregion Events

        #region Methods

        bool AddFolder(Folder p_objFolder);
        bool AddItem(Folder p_objFolder, CreateParams p_objParams);
        Guid GetWriterID();
        /// <summary>
        /// The Raise methods are part of the interface, so code holding only an IMailboxWriter can
        /// fire its events. onExportFileNameChanged pairs with RaiseOnFileNameChanged.
        /// </summary>
        void RaiseOnExportDriveFull();
        void RaiseOnExportFailure(ItemInfo p_Info);
        void RaiseOnExportSuccess(ItemInfo p_Info);
        void RaiseOnFileNameChanged(ExportFileInfo p_objEptFileInfo);
        void Release();

        #endregion Methods
    }
}
