/*
 * Carries serializable per-disk settings as public fields, filled by either constructor.
 */
using System;

namespace TORTEZA.VMwareCommonStructures
{
    [Serializable]
    class InstanceParams
    {
        public string m_TempFolderPath;
        public string m_DiskLocationOrInfo;
        public DiskType m_diskType;
        public string m_Key;

        /// <summary>
        /// The strings start empty and the type is HardDisk, but the key stays null.
        /// </summary>
        public InstanceParams()
        {
            m_TempFolderPath = string.Empty;
            m_DiskLocationOrInfo = string.Empty;
            m_diskType = DiskType.HardDisk;
        }

        /// <summary>
        /// Stores each argument as given, without checks.
        /// </summary>
        public InstanceParams(string p_TempFolderPath, string p_DiskLocationOrInfo, DiskType p_diskType, string p_Key)
        {
            m_TempFolderPath = p_TempFolderPath;
            m_DiskLocationOrInfo = p_DiskLocationOrInfo;
            m_diskType = p_diskType;
            m_Key = p_Key;
        }
    }
}
