/*
 * Holds five public string fields as one serializable record, with no logic.
 */
using System;


namespace TORTEZA.SysMessagingItems
{
    [Serializable]
    public class DistListEntry
    {
        public string Name;
        public string flags;
        public string Type;
        public string EmailID;
        public string EntryID;
    }
}
