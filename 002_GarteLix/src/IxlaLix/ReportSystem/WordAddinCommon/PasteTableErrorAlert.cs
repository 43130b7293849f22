using System.Drawing;
using System.Windows.Forms;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// Asked when a pasted value cannot be converted for its cell: go on (this cell stays empty),
    /// skip (go on and do not ask again during this paste) or stop the paste.
    /// </summary>
    public class PasteTableErrorAlert : Form
    {
        public PasteTableErrorAlert()
        {
            Text = "粘贴";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(360, 120);

            var label = new Label
            {
                Text = "单元格的内容无法转换为数值，该单元格将被清空。是否继续粘贴？",
                Location = new Point(12, 12),
                Size = new Size(336, 48)
            };
            var btnContinue = new Button { Text = "继续", Location = new Point(12, 76), Size = new Size(100, 28), DialogResult = DialogResult.OK };
            var btnSkip = new Button { Text = "全部跳过", Location = new Point(130, 76), Size = new Size(100, 28), DialogResult = DialogResult.Ignore };
            var btnStop = new Button { Text = "停止粘贴", Location = new Point(248, 76), Size = new Size(100, 28), DialogResult = DialogResult.Abort };
            Controls.Add(label);
            Controls.Add(btnContinue);
            Controls.Add(btnSkip);
            Controls.Add(btnStop);
            AcceptButton = btnContinue;
        }

        /// <summary>
        /// Go on and ask no more during this paste.
        /// </summary>
        public bool Skip
        {
            get { return DialogResult == DialogResult.Ignore; }
        }

        /// <summary>
        /// Stop the paste; closing the window stops it too.
        /// </summary>
        public bool Stop
        {
            get { return DialogResult == DialogResult.Abort || DialogResult == DialogResult.Cancel; }
        }
    }
}
