/*
 * A modal Revit dialog that collects settings for tagging runs: the run type (duct, pipe, cable
 * tray, conduit or wire), the tag spacing, the minimum segment length and a tag family type. On
 * load it restores spacing and length from an INI file and fills the tag-type combo with tag
 * symbols from the active document for the checked run type. Each run-type click refills that
 * list. On OK the values are parsed and written into the shared TagManager and saved back to the
 * INI file; the caller reads DialogResult to learn whether they were accepted.
 */
namespace MelmeTra.MileTec
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using MelmeTra.RvtCommon;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class frm_myTag : Form
    {
        private IContainer components = null;
        private RadioButton rbtn_duct;
        private GroupBox groupBox1;
        private RadioButton rbtn_pipe;
        private Label label1;
        private TextBox txt_space;
        private Label label2;
        private Button button1;
        private Button button2;
        private Label label3;
        private TextBox txtSmall;
        private Label label4;
        private Label label5;
        private Label label6;
        private ComboBox comTagType;
        private RadioButton rbtn_wire;
        private RadioButton rbtn_conduit;
        private RadioButton rbtn_Cabletray;
        /// <summary>
        /// Supplied by the caller and shared with it; this form only writes to it, and only from
        /// the OK handler.
        /// </summary>
        private TagManager m_tagManager;
        /// <summary>
        /// Null until the Load event runs; getType() and button1_Click both read or write through
        /// it.
        /// </summary>
        private INIClass m_iniFile;
        /// <summary>
        /// Used only to reach the active document, where the tag symbols are collected.
        /// </summary>
        private ExternalCommandData _revit;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// All five run-type buttons share one Click handler that rebuilds the tag list. Duct is
        /// checked by default, so the first list holds duct tags. The boxes start at 3000 and 1000
        /// mm, the warning label starts hidden, and the combo keeps its default editable style, so
        /// typed text can reach OK.
        /// </summary>
        private void InitializeComponent()
        {
            this.rbtn_duct = new RadioButton();
            this.groupBox1 = new GroupBox();
            this.rbtn_pipe = new RadioButton();
            this.label1 = new Label();
            this.txt_space = new TextBox();
            this.label2 = new Label();
            this.button1 = new Button();
            this.button2 = new Button();
            this.label3 = new Label();
            this.txtSmall = new TextBox();
            this.label4 = new Label();
            this.label5 = new Label();
            this.label6 = new Label();
            this.comTagType = new ComboBox();
            this.rbtn_Cabletray = new RadioButton();
            this.rbtn_conduit = new RadioButton();
            this.rbtn_wire = new RadioButton();
            this.groupBox1.SuspendLayout();
            base.SuspendLayout();
            this.rbtn_duct.AutoSize = true;
            this.rbtn_duct.Checked = true;
            this.rbtn_duct.Location = new Point(0x12, 20);
            this.rbtn_duct.Name = "rbtn_duct";
            this.rbtn_duct.Size = new Size(0x2f, 0x10);
            this.rbtn_duct.TabIndex = 0;
            this.rbtn_duct.TabStop = true;
            this.rbtn_duct.Text = "风管";
            this.rbtn_duct.UseVisualStyleBackColor = true;
            this.rbtn_duct.Click += new EventHandler(this.rbtn_duct_CheckedChanged);
            this.groupBox1.Controls.Add(this.rbtn_wire);
            this.groupBox1.Controls.Add(this.rbtn_conduit);
            this.groupBox1.Controls.Add(this.rbtn_Cabletray);
            this.groupBox1.Controls.Add(this.rbtn_pipe);
            this.groupBox1.Controls.Add(this.rbtn_duct);
            this.groupBox1.Location = new Point(14, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(0x164, 0x2d);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "管路类型";
            this.rbtn_pipe.AutoSize = true;
            this.rbtn_pipe.Location = new Point(0x55, 20);
            this.rbtn_pipe.Name = "rbtn_pipe";
            this.rbtn_pipe.Size = new Size(0x2f, 0x10);
            this.rbtn_pipe.TabIndex = 1;
            this.rbtn_pipe.Text = "管道";
            this.rbtn_pipe.UseVisualStyleBackColor = true;
            this.rbtn_pipe.Click += new EventHandler(this.rbtn_duct_CheckedChanged);
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 0x68);
            this.label1.Name = "label1";
            this.label1.Size = new Size(0x41, 12);
            this.label1.TabIndex = 2;
            this.label1.Text = "标记间距：";
            this.txt_space.Location = new Point(0x87, 0x65);
            this.txt_space.Name = "txt_space";
            this.txt_space.Size = new Size(0x9e, 0x15);
            this.txt_space.TabIndex = 3;
            this.txt_space.Text = "3000";
            this.txt_space.Leave += new EventHandler(this.txt_space_Leave);
            this.label2.AutoSize = true;
            this.label2.Location = new Point(0x12b, 0x68);
            this.label2.Name = "label2";
            this.label2.Size = new Size(0x47, 12);
            this.label2.TabIndex = 4;
            this.label2.Text = "(单位：mm）";
            this.button1.Location = new Point(240, 190);
            this.button1.Name = "button1";
            this.button1.Size = new Size(0x3e, 0x17);
            this.button1.TabIndex = 5;
            this.button1.Text = "确定";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.button1_Click);
            this.button2.Location = new Point(0x134, 190);
            this.button2.Name = "button2";
            this.button2.Size = new Size(0x3e, 0x17);
            this.button2.TabIndex = 6;
            this.button2.Text = "取消";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new EventHandler(this.button2_Click);
            this.label3.AutoSize = true;
            this.label3.Location = new Point(12, 0x47);
            this.label3.Name = "label3";
            this.label3.Size = new Size(0x71, 12);
            this.label3.TabIndex = 7;
            this.label3.Text = "最小管段长度(\x2265)：";
            this.txtSmall.Location = new Point(0x87, 0x44);
            this.txtSmall.Name = "txtSmall";
            this.txtSmall.Size = new Size(0x9e, 0x15);
            this.txtSmall.TabIndex = 8;
            this.txtSmall.Text = "1000";
            this.txtSmall.Leave += new EventHandler(this.txtSmall_Leave);
            this.label4.AutoSize = true;
            this.label4.Location = new Point(0x12b, 0x47);
            this.label4.Name = "label4";
            this.label4.Size = new Size(0x47, 12);
            this.label4.TabIndex = 9;
            this.label4.Text = "(单位：mm）";
            this.label5.AutoSize = true;
            this.label5.Location = new Point(12, 170);
            this.label5.Name = "label5";
            this.label5.Size = new Size(0xdd, 12);
            this.label5.TabIndex = 10;
            this.label5.Text = "提醒：标记间距必须大于最小管段长度！";
            this.label5.Visible = false;
            this.label6.AutoSize = true;
            this.label6.Location = new Point(12, 0x8b);
            this.label6.Name = "label6";
            this.label6.Size = new Size(0x41, 12);
            this.label6.TabIndex = 11;
            this.label6.Text = "族与类型：";
            this.comTagType.FormattingEnabled = true;
            this.comTagType.Location = new Point(0x87, 0x88);
            this.comTagType.Name = "comTagType";
            this.comTagType.Size = new Size(0xeb, 20);
            this.comTagType.TabIndex = 12;
            this.rbtn_Cabletray.AutoSize = true;
            this.rbtn_Cabletray.Location = new Point(0x9a, 20);
            this.rbtn_Cabletray.Name = "rbtn_Cabletray";
            this.rbtn_Cabletray.Size = new Size(0x2f, 0x10);
            this.rbtn_Cabletray.TabIndex = 2;
            this.rbtn_Cabletray.Text = "桥架";
            this.rbtn_Cabletray.UseVisualStyleBackColor = true;
            this.rbtn_Cabletray.Click += new EventHandler(this.rbtn_duct_CheckedChanged);
            this.rbtn_conduit.AutoSize = true;
            this.rbtn_conduit.Location = new Point(0xe2, 20);
            this.rbtn_conduit.Name = "rbtn_conduit";
            this.rbtn_conduit.Size = new Size(0x2f, 0x10);
            this.rbtn_conduit.TabIndex = 3;
            this.rbtn_conduit.Text = "线管";
            this.rbtn_conduit.UseVisualStyleBackColor = true;
            this.rbtn_conduit.Click += new EventHandler(this.rbtn_duct_CheckedChanged);
            this.rbtn_wire.AutoSize = true;
            this.rbtn_wire.Location = new Point(0x126, 20);
            this.rbtn_wire.Name = "rbtn_wire";
            this.rbtn_wire.Size = new Size(0x2f, 0x10);
            this.rbtn_wire.TabIndex = 4;
            this.rbtn_wire.Text = "导线";
            this.rbtn_wire.UseVisualStyleBackColor = true;
            this.rbtn_wire.Click += new EventHandler(this.rbtn_duct_CheckedChanged);
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(380, 220);
            base.Controls.Add(this.comTagType);
            base.Controls.Add(this.label6);
            base.Controls.Add(this.label5);
            base.Controls.Add(this.label4);
            base.Controls.Add(this.txtSmall);
            base.Controls.Add(this.label3);
            base.Controls.Add(this.button2);
            base.Controls.Add(this.button1);
            base.Controls.Add(this.label2);
            base.Controls.Add(this.txt_space);
            base.Controls.Add(this.label1);
            base.Controls.Add(this.groupBox1);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "frm_myTag";
            this.Text = "管路标记";
            base.Load += new EventHandler(this.frm_myTag_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        /// <summary>
        /// The designer setup must run before the fields are stored, because the handlers it wires
        /// read the radio buttons and text boxes.
        /// </summary>
        public frm_myTag(TagManager tagManager, ExternalCommandData revit)
        {
            this.InitializeComponent();
            this.m_tagManager = tagManager;
            this._revit = revit;
        }

        private void button1_Click(object sender, EventArgs e)
        {
            try
            {
                // Setting DialogResult on a modal form closes it, so an empty field ends the
                // dialog as Cancel after the message rather than letting the user correct it.
                if (((this.comTagType.Text == "") || (this.txtSmall.Text == "")) || (this.txt_space.Text == ""))
                {
                    MessageBox.Show("标记类型、标记间距、最小管道上路的值不能为空！");
                    base.DialogResult = DialogResult.Cancel;
                }
                else
                {
                    // Each run type has its own INI key, so the chosen tag type is remembered
                    // separately per type and read back by getType() when that type is checked
                    // again.
                    if (this.rbtn_duct.Checked)
                    {
                        this.m_tagManager.TagType = TagType.Duct;
                        this.m_iniFile.IniWriteValue("TagConfig", "ducttagtype", this.comTagType.Text);
                    }
                    else if (this.rbtn_pipe.Checked)
                    {
                        this.m_tagManager.TagType = TagType.Pipe;
                        this.m_iniFile.IniWriteValue("TagConfig", "pipetagtype", this.comTagType.Text);
                    }
                    else if (this.rbtn_Cabletray.Checked)
                    {
                        this.m_tagManager.TagType = TagType.CableTray;
                        this.m_iniFile.IniWriteValue("TagConfig", "cabletraytagtype", this.comTagType.Text);
                    }
                    else if (this.rbtn_conduit.Checked)
                    {
                        this.m_tagManager.TagType = TagType.Conduit;
                        this.m_iniFile.IniWriteValue("TagConfig", "conduittagtype", this.comTagType.Text);
                    }
                    else if (this.rbtn_wire.Checked)
                    {
                        this.m_tagManager.TagType = TagType.Wire;
                        this.m_iniFile.IniWriteValue("TagConfig", "wiretagtype", this.comTagType.Text);
                    }
                    this.m_tagManager.TagSpace = Convert.ToDouble(this.txt_space.Text);
                    this.m_tagManager.SmallLength = Convert.ToDouble(this.txtSmall.Text);
                    // Resolved against the run type checked now, so the symbol matches the
                    // category that TagType was just set to.
                    this.m_tagManager.TagFamilySymbol = this.getType(this.comTagType.Text);
                    this.m_iniFile.IniWriteValue("TagConfig", "Small", this.txtSmall.Text);
                    this.m_iniFile.IniWriteValue("TagConfig", "Space", this.txt_space.Text);
                    base.DialogResult = DialogResult.OK;
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
        }

        private void button2_Click(object sender, EventArgs e)
        {
            // Close after Cancel ends the dialog the same way as the window's close button.
            base.DialogResult = DialogResult.Cancel;
            base.Close();
        }

        private void txt_space_Leave(object sender, EventArgs e)
        {
            // An equal value counts as a conflict. With Small 1000, Space 1000 warns and Space
            // 3000 passes. This only warns and does not block OK. Leave runs before OK's click, so
            // text that is not a number (an emptied box) is left to OK, which reports it.
            double small, space;
            if (double.TryParse(this.txtSmall.Text, out small) && double.TryParse(this.txt_space.Text, out space) && small >= space)
            {
                this.label5.Visible = true;
                this.label5.Text = "提醒：标记间距必须大于最小管段长度！";
                this.txt_space.ForeColor = Color.Red;
                this.label5.ForeColor = Color.Red;
            }
            else
            {
                this.txt_space.ForeColor = Color.Black;
                this.label5.Visible = false;
            }
        }

        /// <summary>
        /// Runs the same conflict check as the spacing box but names the length box in the warning.
        /// It resets only this box's colour and the shared label.
        /// </summary>
        private void txtSmall_Leave(object sender, EventArgs e)
        {
            double small, space;
            if (double.TryParse(this.txtSmall.Text, out small) && double.TryParse(this.txt_space.Text, out space) && small >= space)
            {
                this.label5.Visible = true;
                this.label5.Text = "提醒：最小管段长度必须小于标记间距！";
                this.label5.ForeColor = Color.Red;
                this.txtSmall.ForeColor = Color.Red;
            }
            else
            {
                this.txtSmall.ForeColor = Color.Black;
                this.label5.Visible = false;
            }
        }

        private void frm_myTag_Load(object sender, EventArgs e)
        {
            // m_iniFile is created here rather than in the constructor, and button1_Click writes through
            // it, so the form must be shown before OK can be clicked.
            this.m_iniFile = new INIClass("tagconfig.ini");
            // An empty read keeps the designer default, so a missing file or key leaves 3000 and
            // 1000.
            string space = this.m_iniFile.IniReadValue("TagConfig", "Space");
            if (space != "")
            {
                this.txt_space.Text = space;
            }
            string small = this.m_iniFile.IniReadValue("TagConfig", "Small");
            if (small != "")
            {
                this.txtSmall.Text = small;
            }
            // Fills the list for the default duct selection and preselects any saved duct tag
            // type.
            this.getType();
        }

        private void getType()
        {
            // Detaching the old list first lets DataSource be assigned a fresh list below.
            this.comTagType.DataSource = null;
            List<string> dataSource = new List<string>();
            FilteredElementCollector runnerCollector = new FilteredElementCollector(this._revit.Application.ActiveUIDocument.Document);
            string tagtype = null;
            if (this.rbtn_duct.Checked)
            {
                // OfClass and OfCategory add their filters to runnerCollector itself, so the
                // returned elements can be ignored here; the later ToElements call reads the same
                // filtered collector.
                runnerCollector.OfClass(typeof(FamilySymbol)).OfCategory(BuiltInCategory.OST_DuctTags).ToElements();
                tagtype = this.m_iniFile.IniReadValue("TagConfig", "ducttagtype");
            }
            else if (this.rbtn_pipe.Checked)
            {
                runnerCollector.OfClass(typeof(FamilySymbol)).OfCategory(BuiltInCategory.OST_PipeTags).ToElements();
                tagtype = this.m_iniFile.IniReadValue("TagConfig", "pipetagtype");
            }
            else if (this.rbtn_wire.Checked)
            {
                runnerCollector.OfClass(typeof(FamilySymbol)).OfCategory(BuiltInCategory.OST_ElectricalCircuitTags).ToElements();
                tagtype = this.m_iniFile.IniReadValue("TagConfig", "wiretagtype");
            }
            else if (this.rbtn_conduit.Checked)
            {
                runnerCollector.OfClass(typeof(FamilySymbol)).OfCategory(BuiltInCategory.OST_ConduitTags).ToElements();
                tagtype = this.m_iniFile.IniReadValue("TagConfig", "conduittagtype");
            }
            else if (this.rbtn_Cabletray.Checked)
            {
                runnerCollector.OfClass(typeof(FamilySymbol)).OfCategory(BuiltInCategory.OST_CableTrayTags).ToElements();
                tagtype = this.m_iniFile.IniReadValue("TagConfig", "cabletraytagtype");
            }
            IList<Element> elems = runnerCollector.ToElements();
            if (elems.Count != 0)
            {
                foreach (Element element in elems)
                {
                    FamilySymbol symbol = element as FamilySymbol;
                    // Entries look like "Family:Type"; the overload getType(string) splits on the
                    // colon to find the type name again.
                    dataSource.Add(symbol.Family.Name + ":" + symbol.Name);
                }
                dataSource.Sort();
            }
            this.comTagType.DataSource = dataSource;
            // A saved name goes into the combo text as stored; it is not checked against the new
            // list, and OK resolves it later.
            if (tagtype != "")
            {
                this.comTagType.Text = tagtype;
            }
        }

        /// <summary>
        /// Resolves a "Family:Type" entry back to a tag symbol of the selected run type. Only the
        /// type-name part is compared, so types with the same name in different families match the
        /// first one found. If nothing matches, it throws, and button1_Click shows the message.
        /// </summary>
        private FamilySymbol getType(string typename)
        {
            // For "Duct Tag:Standard" the name compared is "Standard". Text with no colon makes
            // strArray[1] throw, and button1_Click also catches that and shows it.
            string[] strArray = typename.Split(new char[] { ':' });
            string symbolName = strArray[1];
            FamilySymbol symbol = null;
            FilteredElementCollector runnerCollector = new FilteredElementCollector(this._revit.Application.ActiveUIDocument.Document);
            // Same category choice as the list builder, so the lookup searches the same kind of
            // tag the list showed.
            if (this.rbtn_duct.Checked)
            {
                runnerCollector.OfClass(typeof(FamilySymbol)).OfCategory(BuiltInCategory.OST_DuctTags).ToElements();
            }
            else if (this.rbtn_pipe.Checked)
            {
                runnerCollector.OfClass(typeof(FamilySymbol)).OfCategory(BuiltInCategory.OST_PipeTags).ToElements();
            }
            else if (this.rbtn_wire.Checked)
            {
                runnerCollector.OfClass(typeof(FamilySymbol)).OfCategory(BuiltInCategory.OST_ElectricalCircuitTags).ToElements();
            }
            else if (this.rbtn_conduit.Checked)
            {
                runnerCollector.OfClass(typeof(FamilySymbol)).OfCategory(BuiltInCategory.OST_ConduitTags).ToElements();
            }
            else if (this.rbtn_Cabletray.Checked)
            {
                runnerCollector.OfClass(typeof(FamilySymbol)).OfCategory(BuiltInCategory.OST_CableTrayTags).ToElements();
            }
            IList<Element> elems = runnerCollector.ToElements();
            if (elems.Count != 0)
            {
                foreach (Element element in elems)
                {
                    if (element.Name.Equals(symbolName))
                    {
                        symbol = element as FamilySymbol;
                        break;
                    }
                }
            }
            if (symbol == null)
            {
                throw new ArgumentException("标记类型不存在：" + typename);
            }
            return symbol;
        }

        /// <summary>
        /// Wired to Click rather than CheckedChanged, so clicking the button that is already
        /// checked also reloads the list and resets the combo text to the saved value.
        /// </summary>
        private void rbtn_duct_CheckedChanged(object sender, EventArgs e)
        {
            this.getType();
        }
    }
}
