namespace MelmeTra.MileTec
{
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// 房间布置喷头: distance of the heads from the room's edge, their mounting height and their
    /// spacing, all in millimetres.
    /// </summary>
    public class FrmDlg : Form
    {
        private IContainer components = null;
        private TextBox txtDis;
        private TextBox txtHi;
        private TextBox txtDisPo;
        private Button button1;
        private Button button2;

        public string DisVal
        {
            get { return this.txtDis.Text; }
        }

        public string HiVal
        {
            get { return this.txtHi.Text; }
        }

        public string DisPoVal
        {
            get { return this.txtDisPo.Text; }
        }

        public FrmDlg()
        {
            this.InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.txtDis = new TextBox();
            this.txtHi = new TextBox();
            this.txtDisPo = new TextBox();
            this.button1 = new Button();
            this.button2 = new Button();
            base.SuspendLayout();
            AddRow(0, "距墙距离：", this.txtDis, "txtDis", "500");
            AddRow(1, "安装高度：", this.txtHi, "txtHi", "2800");
            AddRow(2, "喷头间距：", this.txtDisPo, "txtDisPo", "3000");
            this.button1.DialogResult = DialogResult.OK;
            this.button1.Location = new Point(0x3c, 0x5a);
            this.button1.Name = "button1";
            this.button1.Size = new Size(0x4b, 0x17);
            this.button1.TabIndex = 3;
            this.button1.Text = "确定";
            this.button2.DialogResult = DialogResult.Cancel;
            this.button2.Location = new Point(0x96, 0x5a);
            this.button2.Name = "button2";
            this.button2.Size = new Size(0x4b, 0x17);
            this.button2.TabIndex = 4;
            this.button2.Text = "取消";
            base.AcceptButton = this.button1;
            base.CancelButton = this.button2;
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(0x110, 0x7e);
            base.Controls.Add(this.button2);
            base.Controls.Add(this.button1);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "FrmDlg";
            this.Text = "布置喷头";
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        /// <summary>One line of the dialog: the label, the box and the unit.</summary>
        private void AddRow(int row, string text, TextBox box, string name, string value)
        {
            int y = 15 + row * 0x1a;
            base.Controls.Add(new Label { AutoSize = true, Location = new Point(12, y + 3), Text = text });
            box.Location = new Point(0x57, y);
            box.Name = name;
            box.Size = new Size(100, 0x15);
            box.TabIndex = row;
            box.Text = value;
            base.Controls.Add(box);
            base.Controls.Add(new Label { AutoSize = true, Location = new Point(0xc1, y + 3), Text = "(单位：mm）" });
        }
    }
}
