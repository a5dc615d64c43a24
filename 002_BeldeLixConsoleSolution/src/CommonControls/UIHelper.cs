using System;
using System.Windows.Forms;

namespace BeldeLix.Console.CommonControls
{
    /// <summary>
    /// Control changes that may be asked from any thread.
    /// </summary>
    public static class UIHelper
    {
        /// <summary>
        /// Shows or hides pControl, on the thread of its window.
        /// </summary>
        public static void UpdateVisible(Control pControl, bool pbVisible)
        {
            // A hidden control may have no handle yet: its window tells the thread.
            Control window = pControl.TopLevelControl ?? pControl;
            if (window.InvokeRequired)
            {
                window.Invoke(new Action<Control, bool>(UpdateVisible), pControl, pbVisible);
                return;
            }
            pControl.Visible = pbVisible;
        }
    }
}
