using System;
using TORTEZA.Writer.IMailboxWriter;

namespace TORTEZA.ExchangeWriter
{
    /// <summary>
    /// The start of the Exchange writer: makes the writer and logs it on to the mailbox.
    /// </summary>
    public class ExchangeWriterFactory
    {
        /// <summary>
        /// Returns the writer logged on to the account's mailbox on the server, or null when the
        /// logon fails.
        /// </summary>
        public IMailboxWriter CreateInstance(string p_tempPath, string p_SamAccountName, string p_ServerName)
        {
            ExchangeWriter objWriter = new ExchangeWriter(p_tempPath);
            // When the logon fails, the writer that was just made is dropped and the caller gets
            // null, so the result must be checked before use.
            if (!objWriter.LogonExchangeMailbox(p_SamAccountName, p_ServerName))
            {
                return null;
            }
            return objWriter;
        }
    }
}
