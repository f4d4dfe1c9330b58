using System;



namespace ICSWriter
{
    /// <summary>
    /// Records, through System.Diagnostics tracing, that a method of the writer was used.
    /// </summary>
    internal static class Trace
    {
        #region Methods

        /// <summary>
        /// Names the method used as "assembly: type.method".
        /// </summary>
        internal static string BindCause(string p_strAssembly, string p_strType, string p_strMethod)
        {
            // Example: ("A", "N.T", "M") gives "A: N.T.M"; for a constructor the method name is
            // ".ctor", giving "A: N.T..ctor".
            return p_strAssembly + ": " + p_strType + "." + p_strMethod;
        }

        /// <summary>
        /// Writes the cause to the trace listeners when the method was used.
        /// </summary>
        internal static void TraceUse(bool p_bUsed, string p_strCause)
        {
            if (p_bUsed)
            {
                // Written under the category "ICSWriter"; nothing is written when p_bUsed is
                // false.
                System.Diagnostics.Trace.WriteLine(p_strCause, "ICSWriter");
            }
        }

        #endregion Methods
    }
}
