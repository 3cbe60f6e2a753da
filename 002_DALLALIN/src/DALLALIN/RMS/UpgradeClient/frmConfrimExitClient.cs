/*
 * A modal prompt built in code. Each button carries a DialogResult, so clicking it ends ShowDialog
 * with OK or Cancel, and Enter and Esc do the same.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DALLALIN.RMS.UpgradeClient
{
    /// <summary>
    /// 升级前提示用户关闭收银端等客户端；确定：OK，取消：Cancel
    /// </summary>
    public class frmConfrimExitClient : Form
    {
        private Label lblTip;
        private Button btnOK;
        private Button btnCancel;

        public frmConfrimExitClient()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.lblTip = new Label();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            this.lblTip.Location = new Point(20, 20);
            this.lblTip.Name = "lblTip";
            this.lblTip.Size = new Size(340, 60);
            this.lblTip.Text = "升级过程中将关闭收银端(POS)、顾客端(DCB)、厨打(KitPrt)及打印服务等程序，请先保存数据并退出这些客户端。\r\n确定开始升级吗？";
            this.btnOK.Location = new Point(190, 95);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(75, 25);
            this.btnOK.Text = "确定";
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnCancel.Location = new Point(280, 95);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 25);
            this.btnCancel.Text = "取消";
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(380, 135);
            this.Controls.Add(this.lblTip);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmConfrimExitClient";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "升级提示";
            this.ResumeLayout(false);
        }
    }
}
