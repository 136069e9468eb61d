namespace MelmeTra.MileTec
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// 局部剖视图: asks for the height of the section box above the level, in metres.
    /// </summary>
    public class frm_ViewSection : Form
    {
        private IContainer components = null;
        private Label label1;
        private TextBox txtHeight;
        private Label label2;
        private Button button1;
        private Button button2;

        public string HeightVal
        {
            get { return this.txtHeight.Text; }
        }

        public frm_ViewSection()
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
            this.label1 = new Label();
            this.txtHeight = new TextBox();
            this.label2 = new Label();
            this.button1 = new Button();
            this.button2 = new Button();
            base.SuspendLayout();
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 0x12);
            this.label1.Name = "label1";
            this.label1.Text = "剖切高度：";
            this.txtHeight.Location = new Point(0x57, 15);
            this.txtHeight.Name = "txtHeight";
            this.txtHeight.Size = new Size(100, 0x15);
            this.txtHeight.TabIndex = 0;
            this.txtHeight.Text = "3";
            this.label2.AutoSize = true;
            this.label2.Location = new Point(0xc1, 0x12);
            this.label2.Name = "label2";
            this.label2.Text = "(单位：m）";
            this.button1.DialogResult = DialogResult.OK;
            this.button1.Location = new Point(0x57, 0x30);
            this.button1.Name = "button1";
            this.button1.Size = new Size(0x4b, 0x17);
            this.button1.TabIndex = 1;
            this.button1.Text = "确定";
            this.button2.DialogResult = DialogResult.Cancel;
            this.button2.Location = new Point(0xb1, 0x30);
            this.button2.Name = "button2";
            this.button2.Size = new Size(0x4b, 0x17);
            this.button2.TabIndex = 2;
            this.button2.Text = "取消";
            base.AcceptButton = this.button1;
            base.CancelButton = this.button2;
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(0x110, 0x57);
            base.Controls.Add(this.button2);
            base.Controls.Add(this.button1);
            base.Controls.Add(this.label2);
            base.Controls.Add(this.txtHeight);
            base.Controls.Add(this.label1);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "frm_ViewSection";
            this.Text = "局部剖视图";
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
