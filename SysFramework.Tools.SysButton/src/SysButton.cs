/*
 * Declares a Windows Forms Button subclass that adds no behavior of its own.
 */
using System.Windows.Forms;

namespace SysFramework.Tools.SysButton
{
    public class SysButton : Button
    {
        #region CTORE

        public SysButton()
        {
        }

        #endregion CTORE
    }
}
