using System;
using System.Windows.Forms;

namespace Blueprint41.Modeller.Compare
{
    /// <summary>
    /// Lets the user choose Right (the code model moves to the future XML model) or Left (the XML
    /// model is rolled back to the code model).
    /// </summary>
    public class DirectionControl : UserControl
    {
        public enum DirectionEnum
        {
            Left,
            Right
        }

        readonly RadioButton rbRight = new RadioButton { Text = "Future model: upgrade the code model to the XML model (Preview Script)", AutoSize = true, Location = new System.Drawing.Point(8, 8), Checked = true };
        readonly RadioButton rbLeft = new RadioButton { Text = "Rollback: write the code model into the XML model (Sync)", AutoSize = true, Location = new System.Drawing.Point(8, 36) };

        public DirectionControl()
        {
            Controls.Add(rbRight);
            Controls.Add(rbLeft);
            rbLeft.CheckedChanged += (sender, e) => OnDirectionChanged(EventArgs.Empty);
        }

        public DirectionEnum Direction
        {
            get { return rbLeft.Checked ? DirectionEnum.Left : DirectionEnum.Right; }
            set
            {
                rbLeft.Checked = value == DirectionEnum.Left;
                rbRight.Checked = value == DirectionEnum.Right;
            }
        }

        protected virtual void OnDirectionChanged(EventArgs e)
        {
            DirectionChanged?.Invoke(this, e);
        }

        public event EventHandler DirectionChanged;
    }
}
