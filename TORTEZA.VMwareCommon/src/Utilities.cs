/*
 * Defines plain data holders and enums that carry parameters for disk scanning, deserialization,
 * instance setup, retrieval and search. The classes expose only public fields and do no
 * validation; constructors fill defaults such as empty strings, a HardDisk disk type or a fresh
 * Filter. Filter records which criteria apply as a bit mask of FilterType values set through
 * AddFilter, next to its date range, size limits and extension lists, and GetParams and
 * SearchParams each carry one.
 */
#region

using System;
using System.Collections;

#endregion

namespace TORTEZA.VMwareCommon
{
    /// <summary>
    /// Without a constructor, both counts start at zero and the identifier starts null.
    /// </summary>
    public class FolderCompletionInfo
    {
        public object m_objFolderID;
        public uint uiFileCount;
        public uint uiFoldeCount;
    }

    public class ScanParams
    {
        public string m_DiskIndexOrPath;
        public RecoveryMode m_RecoveryMode;
        public DiskScanType m_scanType;
    }

    public class DeserializeParams
    {
        public string m_DiskType;
        public string m_SerailizedFilePath;
        public string m_TempFolderPath;

        public DeserializeParams()
        {
            m_DiskType = string.Empty;
            m_TempFolderPath = string.Empty;
            m_SerailizedFilePath = string.Empty;
        }

        /// <summary>
        /// Parameters come in the order disk type, temp folder, serialized file path, which differs
        /// from the field order; values are stored as given, null included.
        /// </summary>
        public DeserializeParams(string p_DiskType, string p_TempFolderPath, string p_SerailizedFilePath)
        {
            m_DiskType = p_DiskType;
            m_TempFolderPath = p_TempFolderPath;
            m_SerailizedFilePath = p_SerailizedFilePath;
        }
    }

    public class InstanceParams
    {
        public string m_DiskLocationOrInfo;
        public DiskType m_diskType;
        public string m_Key;
        public string m_TempFolderPath;

        /// <summary>
        /// m_Key is left null here, while the other strings start empty.
        /// </summary>
        public InstanceParams()
        {
            m_TempFolderPath = string.Empty;
            m_DiskLocationOrInfo = string.Empty;
            m_diskType = DiskType.HardDisk;
        }

        public InstanceParams(string p_TempFolderPath, string p_DiskLocationOrInfo, DiskType p_diskType, string p_Key)
        {
            m_TempFolderPath = p_TempFolderPath;
            m_DiskLocationOrInfo = p_DiskLocationOrInfo;
            m_diskType = p_diskType;
            m_Key = p_Key;
        }
    }


    public enum DateFilterType
    {
        None,
        Created,
        Modified,
        LastAccess
    }

    public enum DiskScanType
    {
        Quick,
        Adcanced
    }

    public enum DiskType
    {
        HardDisk,
        VMDK,
        VHD
    }

    public enum FilterType
    {
        Date,
        MaxSize,
        MinSize,
        ExcludeExt,
        IncludeExt
    }

    public enum RecoveryMode
    {
        Deleted,
        Normal
    }

    public class Filter
    {
        public DateTime From;
        public ArrayList m_arrExtToExclude;
        public ArrayList m_arrExtToInclude;
        /// <summary>
        /// Bit n stands for FilterType value n; for example, AddFilter(MaxSize) then
        /// AddFilter(IncludeExt) gives 2 | 16 = 18.
        /// </summary>
        public uint m_filterTypes;
        public long m_lMaxSize;
        public long m_lMinSize;
        public DateTime To;

        public Filter()
        {
            // Both ends of the date range start at DateTime.MinValue, and both size limits start
            // at zero.
            From = DateTime.MinValue;
            m_arrExtToExclude = new ArrayList();
            m_arrExtToInclude = new ArrayList();
            To = DateTime.MinValue;
            m_lMaxSize = m_lMinSize = 0;
        }

        public void AddFilter(FilterType p_FilterType)
        {
            // Each filter type has its own bit in the mask, so m_filterTypes accumulates the
            // bits of every value passed and never clears any.
            m_filterTypes |= 1u << (int) p_FilterType;
        }
    }

    public class DriveCompletionInfo
    {
        public object m_objDriveID;
    }

    public class GetParams
    {
        public bool m_MetaInfoOnly;
        public Filter m_objFilter;

        public GetParams()
        {
            m_MetaInfoOnly = false;
            m_objFilter = new Filter();
        }

        /// <summary>
        /// The Filter reference is stored as passed, so a null argument leaves m_objFilter null,
        /// unlike the parameterless constructor.
        /// </summary>
        public GetParams(bool p_MetaInfoOnly, Filter p_objFilter)
        {
            m_MetaInfoOnly = p_MetaInfoOnly;
            m_objFilter = p_objFilter;
        }
    }

    /// <summary>
    /// Without a constructor, the list, filter and text start null and both DateTime fields start
    /// at DateTime.MinValue.
    /// </summary>
    public class SearchParams
    {
        public ArrayList m_arrSelFolderIds;
        public DateFilterType m_dateFilterType;
        public DateTime m_dateTimeFrom;
        public DateTime m_dateTimeTo;
        public Filter m_objSearchFilter;
        public string m_SearchText;
    }
}
