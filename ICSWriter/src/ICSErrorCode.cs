using System;



namespace ICSWriter
{
    /// <summary>
    /// Known ICS writer failures; 0 is left out, as it marks a free-text error.
    /// </summary>
    internal enum ICSErrorCode
    {
        /// <summary>
        /// Values are stored as int in ErrorCode, so changing one changes the code callers see.
        /// </summary>
        PathNull        = 1,
        ObjectNull      = 2,
        FileNotSaved    = 3,
    }
}
