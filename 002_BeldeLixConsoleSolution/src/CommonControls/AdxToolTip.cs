using System;
using System.Drawing;
using System.Windows.Forms;

namespace BeldeLix.Console.CommonControls
{
    /// <summary>
    /// Information strip: a panel showing the messages added to it, one a line.
    /// </summary>
    public class AdxToolTip : Panel
    {
        /// <summary>
        /// Level of a warning message.
        /// </summary>
        public const int CST_NWARN = 1;

        private readonly Label _lblMessages;

        /// <summary>
        /// Empty strip.
        /// </summary>
        public AdxToolTip()
        {
            _lblMessages = new Label();
            _lblMessages.Location = new Point(48, 4);
            _lblMessages.Size = new Size(Width - 68, Height - 8);
            _lblMessages.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _lblMessages.AutoEllipsis = true;
            Controls.Add(_lblMessages);
        }

        /// <summary>
        /// Adds a message of level pnLevel (CST_NWARN); may be called from any thread.
        /// </summary>
        public void AddMessage(int pnLevel, string pstrMessage)
        {
            // A hidden strip may have no handle yet: its window tells the thread.
            Control window = TopLevelControl ?? this;
            if (window.InvokeRequired)
            {
                window.Invoke(new Action<int, string>(AddMessage), pnLevel, pstrMessage);
                return;
            }
            _lblMessages.Text += (_lblMessages.Text.Length > 0 ? Environment.NewLine : string.Empty) + pstrMessage;
        }

        /// <summary>
        /// Removes the messages and hides the strip.
        /// </summary>
        public void NoMessages()
        {
            _lblMessages.Text = string.Empty;
            Visible = false;
        }
    }
}
