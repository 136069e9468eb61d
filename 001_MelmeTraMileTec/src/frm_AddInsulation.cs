namespace MelmeTra.MileTec
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Plumbing;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// 添加保温: the district and the pipe insulation type for the table in config.xml, and the
    /// thickness in mm of the elements that are not pipes.
    /// </summary>
    public class frm_AddInsulation : Form
    {
        private IContainer components = null;
        private Label label1;
        private ComboBox comDistrict;
        private Label label2;
        private ComboBox comInsulationType;
        private Label label3;
        private TextBox txtThickness;
        private Label label4;
        private Button button1;
        private Button button2;

        public string DistrictVal
        {
            get { return this.comDistrict.Text; }
        }

        public string InsulationTypeVal
        {
            get { return this.comInsulationType.Text; }
        }

        public string ThicknessVal
        {
            get { return this.txtThickness.Text; }
        }

        /// <summary>Lists the document's pipe insulation types, the first one chosen.</summary>
        public frm_AddInsulation(Document doc)
        {
            this.InitializeComponent();
            this.comDistrict.Items.AddRange(new object[] { "I类地区", "II类地区" });
            this.comDistrict.SelectedIndex = 0;
            foreach (Element elem in new FilteredElementCollector(doc).OfClass(typeof(PipeInsulationType)).ToElements())
            {
                this.comInsulationType.Items.Add(elem.Name);
            }
            if (this.comInsulationType.Items.Count > 0)
            {
                this.comInsulationType.SelectedIndex = 0;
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
            this.label1 = new Label();
            this.comDistrict = new ComboBox();
            this.label2 = new Label();
            this.comInsulationType = new ComboBox();
            this.label3 = new Label();
            this.txtThickness = new TextBox();
            this.label4 = new Label();
            this.button1 = new Button();
            this.button2 = new Button();
            base.SuspendLayout();
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 0x12);
            this.label1.Name = "label1";
            this.label1.Text = "地区：";
            this.comDistrict.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comDistrict.Location = new Point(0x69, 15);
            this.comDistrict.Name = "comDistrict";
            this.comDistrict.Size = new Size(0x9e, 20);
            this.comDistrict.TabIndex = 0;
            this.label2.AutoSize = true;
            this.label2.Location = new Point(12, 0x30);
            this.label2.Name = "label2";
            this.label2.Text = "保温类型：";
            this.comInsulationType.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comInsulationType.Location = new Point(0x69, 0x2d);
            this.comInsulationType.Name = "comInsulationType";
            this.comInsulationType.Size = new Size(0x9e, 20);
            this.comInsulationType.TabIndex = 1;
            this.label3.AutoSize = true;
            this.label3.Location = new Point(12, 0x4e);
            this.label3.Name = "label3";
            this.label3.Text = "管件保温厚度：";
            this.txtThickness.Location = new Point(0x69, 0x4b);
            this.txtThickness.Name = "txtThickness";
            this.txtThickness.Size = new Size(0x9e, 0x15);
            this.txtThickness.TabIndex = 2;
            this.txtThickness.Text = "25";
            this.label4.AutoSize = true;
            this.label4.Location = new Point(0x10d, 0x4e);
            this.label4.Name = "label4";
            this.label4.Text = "(单位：mm）";
            this.button1.DialogResult = DialogResult.OK;
            this.button1.Location = new Point(0x9d, 0x6c);
            this.button1.Name = "button1";
            this.button1.Size = new Size(0x4b, 0x17);
            this.button1.TabIndex = 3;
            this.button1.Text = "确定";
            this.button2.DialogResult = DialogResult.Cancel;
            this.button2.Location = new Point(0xf7, 0x6c);
            this.button2.Name = "button2";
            this.button2.Size = new Size(0x4b, 0x17);
            this.button2.TabIndex = 4;
            this.button2.Text = "取消";
            base.AcceptButton = this.button1;
            base.CancelButton = this.button2;
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(0x150, 0x91);
            base.Controls.Add(this.button2);
            base.Controls.Add(this.button1);
            base.Controls.Add(this.label4);
            base.Controls.Add(this.txtThickness);
            base.Controls.Add(this.label3);
            base.Controls.Add(this.comInsulationType);
            base.Controls.Add(this.label2);
            base.Controls.Add(this.comDistrict);
            base.Controls.Add(this.label1);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "frm_AddInsulation";
            this.Text = "添加保温";
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
