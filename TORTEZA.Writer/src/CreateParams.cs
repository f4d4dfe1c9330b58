using System;

namespace TORTEZA.Writer
{
    /// <summary>
    /// What a writer is given to create one item: the message item itself.
    /// </summary>
    public class CreateParams
    {
        #region Fields

        /// <summary>
        /// Held as object, so a writer must cast it to the type it expects.
        /// </summary>
        public object objGenericMsgItem;

        #endregion Fields
    }
}
