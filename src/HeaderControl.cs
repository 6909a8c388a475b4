/*
 * Shows a collapsible header with a caption, a +/- toggle button and an Actions menu, and turns
 * user clicks into events. The expanded state is kept only in the toggle button's text, so
 * Expanded reads and writes that text and raises Toggle only when it changes. Clicks on the
 * Actions context menu are matched by item Name to a SynchronizationAction and passed out through
 * ActionMenuItem.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Blueprint41.Modeller.Compare
{
    public partial class HeaderControl : UserControl
    {
        /// <summary>
        /// The button text doubles as the state store; Expanded compares against this symbol, so
        /// any other text reads as collapsed.
        /// </summary>
        const string TOGGLE_EXPANDED = "-";
        const string TOGGLE_COLLAPSED = "+";

        public HeaderControl()
        {
            InitializeComponent();

            // Starts expanded; setting the text directly rather than through Expanded raises no
            // Toggle during construction.
            this.btnCollapseExpand.Text = TOGGLE_EXPANDED;
        }

        [Browsable (true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [Description("The description")]
        [Category("Appearance")]
        public string Caption
        {
            get{
                return lblCaption.Text;
            }
            set
            {
                lblCaption.Text = value;
            }
        }

        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [Description("The toggle status")]
        [Category("Appearance")]
        public bool Expanded
        {
            get { return btnCollapseExpand.Text == TOGGLE_EXPANDED; }
            set
            {
                // Setting the current value does nothing, e.g. Expanded = true while the text is
                // "-" raises no Toggle.
                if (Expanded != value)
                {
                    if (value) btnCollapseExpand.Text = TOGGLE_EXPANDED;
                    else btnCollapseExpand.Text = TOGGLE_COLLAPSED;

                    OnToggle(new EventArgs());
                }
            }
        }

        private void btnCollapseExpand_Click(object sender, EventArgs e)
        {
            // Goes through the property so a click both flips the symbol and raises Toggle.
            Expanded = !Expanded;
        }

        protected virtual void OnToggle(EventArgs e)
        {
            Toggle?.Invoke(this, e);
        }

        public event EventHandler Toggle;

        protected virtual void OnActionMenuItem(ActionMenuEventArgs e)
        {
            ActionMenuItem?.Invoke(this, e);
        }
        public event EventHandler<ActionMenuEventArgs> ActionMenuItem;

        public enum SynchronizationAction
        {
            SynchronizeAll,
            SynchronizeNone,
            ToggleSynchronization,
            SynchronizeNewItemsOnly,
            SynchronizeUpdatedItemsOnly,
            SynchronizeRemovedItemsOnly
        }

        private void cmsActions_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Matches on each item's designer Name, so renaming an item in the designer requires
            // changing its case here.
            switch (e.ClickedItem.Name)
            {
                case "synchronizeAll":
                    OnActionMenuItem(new ActionMenuEventArgs(SynchronizationAction.SynchronizeAll));
                    break;
                case "synchronizeNone":
                    OnActionMenuItem(new ActionMenuEventArgs(SynchronizationAction.SynchronizeNone));
                    break;
                case "toggleSynchronization":
                    OnActionMenuItem(new ActionMenuEventArgs(SynchronizationAction.ToggleSynchronization));
                    break;
                case "synchronizeNewItemsOnly":
                    OnActionMenuItem(new ActionMenuEventArgs(SynchronizationAction.SynchronizeNewItemsOnly));
                    break;
                case "synchronizeUpdatedItemsOnly":
                    OnActionMenuItem(new ActionMenuEventArgs(SynchronizationAction.SynchronizeUpdatedItemsOnly));
                    break;
                case "synchronizeRemovedItemsOnly":
                    OnActionMenuItem(new ActionMenuEventArgs(SynchronizationAction.SynchronizeRemovedItemsOnly));
                    break;
                default:
                    // Any clicked item whose Name is not listed, such as a newly added menu entry,
                    // throws here.
                    throw new NotImplementedException();
            }

        }
    }
}
