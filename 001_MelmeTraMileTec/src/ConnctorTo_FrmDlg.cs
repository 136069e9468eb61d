namespace MelmeTra.MileTec
{
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Plumbing;
    using Autodesk.Revit.UI;

    /// <summary>
    /// 喷头连管: how the heads are picked (box or one by one), the pipe type, the riser length and
    /// the offset of the branch, in millimetres.
    /// </summary>
    public class ConnctorTo_FrmDlg : System.Windows.Forms.Form
    {
        private IContainer components = null;
        private GroupBox groupBox1;
        public RadioButton radioButton1;
        public RadioButton radioButton2;
        public ComboBox comboBox1;
        private TextBox txtLength;
        private TextBox txtOffSet;
        private Button button1;
        private Button button2;

        public string LengthVal
        {
            get { return this.txtLength.Text; }
        }

        public string OffSetVal
        {
            get { return this.txtOffSet.Text; }
        }

        public ConnctorTo_FrmDlg(ExternalCommandData commandData)
        {
            this.InitializeComponent();
            // 文档中的管道类型
            foreach (Element e in new FilteredElementCollector(commandData.Application.ActiveUIDocument.Document).OfClass(typeof(PipeType)))
            {
                this.comboBox1.Items.Add(e.Name);
            }
            if (this.comboBox1.Items.Count > 0)
            {
                this.comboBox1.SelectedIndex = 0;
            }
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
            this.groupBox1 = new GroupBox();
            this.radioButton1 = new RadioButton();
            this.radioButton2 = new RadioButton();
            this.comboBox1 = new ComboBox();
            this.txtLength = new TextBox();
            this.txtOffSet = new TextBox();
            this.button1 = new Button();
            this.button2 = new Button();
            this.groupBox1.SuspendLayout();
            base.SuspendLayout();
            this.radioButton1.AutoSize = true;
            this.radioButton1.Checked = true;
            this.radioButton1.Location = new Point(0x12, 20);
            this.radioButton1.Name = "radioButton1";
            this.radioButton1.TabStop = true;
            this.radioButton1.Text = "框选";
            this.radioButton2.AutoSize = true;
            this.radioButton2.Location = new Point(0x6e, 20);
            this.radioButton2.Name = "radioButton2";
            this.radioButton2.Text = "点选";
            this.groupBox1.Controls.Add(this.radioButton1);
            this.groupBox1.Controls.Add(this.radioButton2);
            this.groupBox1.Location = new Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(0xf8, 0x2e);
            this.groupBox1.Text = "选择喷头方式";
            this.comboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBox1.Name = "comboBox1";
            this.AddRow(0, "管道类型：", this.comboBox1, "");
            this.txtLength.Name = "txtLength";
            this.txtLength.Text = "300";
            this.AddRow(1, "立管长度：", this.txtLength, "(单位：mm）");
            this.txtOffSet.Name = "txtOffSet";
            this.txtOffSet.Text = "500";
            this.AddRow(2, "偏移量：", this.txtOffSet, "(单位：mm）");
            this.button1.DialogResult = DialogResult.OK;
            this.button1.Location = new Point(0x4b, 0xaa);
            this.button1.Name = "button1";
            this.button1.Size = new Size(0x4b, 0x17);
            this.button1.Text = "确定";
            this.button2.DialogResult = DialogResult.Cancel;
            this.button2.Location = new Point(0xa5, 0xaa);
            this.button2.Name = "button2";
            this.button2.Size = new Size(0x4b, 0x17);
            this.button2.Text = "取消";
            base.AcceptButton = this.button1;
            base.CancelButton = this.button2;
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(0x110, 0xcc);
            base.Controls.Add(this.button2);
            base.Controls.Add(this.button1);
            base.Controls.Add(this.groupBox1);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "ConnctorTo_FrmDlg";
            this.Text = "喷头连管";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        /// <summary>One line under the group box: the label, the control and its unit.</summary>
        private void AddRow(int row, string text, Control box, string unit)
        {
            int y = 0x4b + row * 0x1a;
            base.Controls.Add(new Label { AutoSize = true, Location = new Point(12, y + 3), Text = text });
            box.Location = new Point(0x57, y);
            box.Size = new Size(100, 0x15);
            base.Controls.Add(box);
            base.Controls.Add(new Label { AutoSize = true, Location = new Point(0xc1, y + 3), Text = unit });
        }
    }
}
