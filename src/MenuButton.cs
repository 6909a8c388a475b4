using System;
using System.Windows.Forms;

namespace Blueprint41.Modeller.Compare
{
    /// <summary>
    /// A button that drops its Menu down below itself when clicked.
    /// </summary>
    public class MenuButton : Button
    {
        public ContextMenuStrip Menu { get; set; }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            Menu?.Show(this, 0, Height);
        }
    }

    public class ActionMenuEventArgs : EventArgs
    {
        public ActionMenuEventArgs(HeaderControl.SynchronizationAction action)
        {
            Action = action;
        }

        public HeaderControl.SynchronizationAction Action { get; private set; }
    }
}
