namespace MelmeTra.MileTec
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Xml;

    /// <summary>
    /// 管径配置表: the pipe diameter (mm) for the number of heads a main serves, one row per count,
    /// read from PipeDiameter.xml in the add-in's settings folder.
    /// </summary>
    public class frm_PipeDiameter : Form
    {
        private IContainer components = null;
        public DataGridView dataGridView2;

        public frm_PipeDiameter()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Fills the grid from PipeDiameter.xml: root PIPEDIAMETER, one Row per head count with its
        /// heads and diameter attributes, in the order of the file.
        /// </summary>
        public void readxml()
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            string Cpath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string path = Cpath + "\\FENVIRIX\\Revit MEP AddIn MelmeTra_2014\\PipeDiameter.xml";
            doc.Load(path);
            this.dataGridView2.Rows.Clear();
            foreach (XmlElement row in doc.SelectNodes("PIPEDIAMETER/Row"))
            {
                this.dataGridView2.Rows.Add(row.GetAttribute("heads"), row.GetAttribute("diameter"));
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
            this.dataGridView2 = new DataGridView();
            ((ISupportInitialize)this.dataGridView2).BeginInit();
            base.SuspendLayout();
            this.dataGridView2.AllowUserToAddRows = false;
            this.dataGridView2.Columns.Add("heads", "喷头个数");
            this.dataGridView2.Columns.Add("diameter", "管径(mm)");
            this.dataGridView2.Dock = DockStyle.Fill;
            this.dataGridView2.Name = "dataGridView2";
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(0xf0, 0xd2);
            base.Controls.Add(this.dataGridView2);
            base.Name = "frm_PipeDiameter";
            this.Text = "管径配置表";
            ((ISupportInitialize)this.dataGridView2).EndInit();
            base.ResumeLayout(false);
        }
    }
}
