/*
 * Reports whether a string matches one fixed GUID-formatted text, returning false for null or
 * empty input.
 */
using System;
using System.Runtime.CompilerServices;

using TORTEZA.SysDiskItems;
using TORTEZA.VMwareCommon;


namespace TORTEZA.DiskReader
{
    public sealed class Message
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CheckMessage(string p_Text)
        {
            if (string.IsNullOrEmpty(p_Text))
            {
                return false;
            }
            // CompareTo is culture-sensitive, so only a result of 0 counts as a match.
            return (p_Text.CompareTo("60867a7a-e0ff-464c-8778-519e228fc311") == 0);
        }
    }
}
