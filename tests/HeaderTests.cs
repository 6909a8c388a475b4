/*
 * Checks the section header on its own: the toggle button flips Expanded and raises Toggle, and
 * each Actions menu item raises ActionMenuItem with its own action. The form is shown so that the
 * buttons can be clicked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Blueprint41.Modeller.Compare;
using Xunit;

namespace Tests
{
    public class HeaderTests
    {
        [Fact]
        public void ToggleButtonAndActionsMenuRaiseTheirEvents()
        {
            using (Form form = new Form())
            {
                HeaderControl header = new HeaderControl();
                form.Controls.Add(header);
                form.Show();
                int toggles = 0;
                List<HeaderControl.SynchronizationAction> actions = new List<HeaderControl.SynchronizationAction>();
                header.Toggle += (sender, e) => toggles++;
                header.ActionMenuItem += (sender, e) => actions.Add(e.Action);

                Fixture.Get<Button>(header, "btnCollapseExpand").PerformClick();
                // The header starts expanded, so the first click collapses it.
                Assert.Equal((false, 1), (header.Expanded, toggles));
                // Setting Expanded in code must not raise Toggle; the count stays at 1.
                header.Expanded = false;
                Assert.Equal(1, toggles);
                Fixture.Get<Button>(header, "btnCollapseExpand").PerformClick();
                Assert.Equal((true, 2), (header.Expanded, toggles));

                foreach (string item in new[] { "synchronizeAll", "synchronizeNone", "toggleSynchronization", "synchronizeNewItemsOnly", "synchronizeUpdatedItemsOnly", "synchronizeRemovedItemsOnly" })
                    Fixture.Action(header, item);
                // The menu items are clicked in the order the enum declares its values, so each
                // item must raise the action of the same name.
                Assert.Equal(Enum.GetNames(typeof(HeaderControl.SynchronizationAction)), actions.Select(x => x.ToString()));
            }
        }
    }
}
