using System;
using System.Collections.Generic;
using System.Drawing;

namespace BeldeLix.Console.Modules
{
    /// <summary>
    /// An entry of a module's menu, which the console shows.
    /// </summary>
    public interface IMenuEntry
    {
        /// <summary>Text of the entry.</summary>
        string Text { get; set; }

        /// <summary>Icon of the entry (may be null).</summary>
        Icon Icon { get; set; }

        /// <summary>True when the entry is a separator line.</summary>
        bool Separator { get; set; }

        /// <summary>True when the entry is checked.</summary>
        bool Checked { get; set; }

        /// <summary>Sub-entries.</summary>
        List<IMenuEntry> Childs { get; }

        /// <summary>Raised when the user chooses the entry.</summary>
        event EventHandler Clicked;

        /// <summary>Raises Clicked.</summary>
        void PerformClick();
    }

    /// <summary>
    /// A menu entry.
    /// </summary>
    public class CMenuEntry : IMenuEntry
    {
        public string Text { get; set; }
        public Icon Icon { get; set; }
        public bool Separator { get; set; }
        public bool Checked { get; set; }
        public List<IMenuEntry> Childs { get; } = new List<IMenuEntry>();
        public event EventHandler Clicked;

        public CMenuEntry()
        {
        }

        public CMenuEntry(string pstrText, Icon pIcon)
        {
            Text = pstrText;
            Icon = pIcon;
        }

        public CMenuEntry(string pstrText, Icon pIcon, EventHandler pClicked) : this(pstrText, pIcon)
        {
            Clicked += pClicked;
        }

        public void PerformClick()
        {
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// A button of a module's toolbar, which the console shows.
    /// </summary>
    public interface IToolBarButton
    {
        /// <summary>Text of the button.</summary>
        string Text { get; set; }

        /// <summary>Tooltip of the button.</summary>
        string ToolTipText { get; set; }

        /// <summary>Icon of the button (may be null).</summary>
        Icon Icon { get; set; }

        /// <summary>True when the button is a separator.</summary>
        bool Separator { get; set; }

        /// <summary>True when the button is shown.</summary>
        bool Visible { get; set; }

        /// <summary>True when the button is pressed (the screen shown).</summary>
        bool Pushed { get; set; }

        /// <summary>Raised when the user clicks the button.</summary>
        event EventHandler Clicked;

        /// <summary>Raises Clicked.</summary>
        void PerformClick();
    }

    /// <summary>
    /// A toolbar button.
    /// </summary>
    public class CToolBarButton : IToolBarButton
    {
        public string Text { get; set; }
        public string ToolTipText { get; set; }
        public Icon Icon { get; set; }
        public bool Separator { get; set; }
        public bool Visible { get; set; } = true;
        public bool Pushed { get; set; }
        public event EventHandler Clicked;

        public CToolBarButton()
        {
        }

        public CToolBarButton(Icon pIcon)
        {
            Icon = pIcon;
        }

        public CToolBarButton(Icon pIcon, EventHandler pClicked) : this(pIcon)
        {
            Clicked += pClicked;
        }

        public void PerformClick()
        {
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }
}
