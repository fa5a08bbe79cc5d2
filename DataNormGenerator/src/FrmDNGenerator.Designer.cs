namespace DataNormGenerator
{
    partial class FrmDNGenerator
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmDNGenerator));
            this.btnGenerate = new System.Windows.Forms.Button();
            this.lblAufruf = new System.Windows.Forms.Label();
            this.chkSeparateGroups = new System.Windows.Forms.CheckBox();
            this.tvDNstaende = new System.Windows.Forms.TreeView();
            this.lblProdukte = new System.Windows.Forms.Label();
            this.cmbVarianten = new System.Windows.Forms.ComboBox();
            this.lblVarianten = new System.Windows.Forms.Label();
            this.lblWerte = new System.Windows.Forms.Label();
            this.clbVariantenwerte = new System.Windows.Forms.CheckedListBox();
            this.chkUseMaxSize = new System.Windows.Forms.CheckBox();
            this.nUDmaxMBs = new System.Windows.Forms.NumericUpDown();
            this.btnSaveSel = new System.Windows.Forms.Button();
            this.btnLoadSel = new System.Windows.Forms.Button();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.btnCheckVer = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.rdbVer4 = new System.Windows.Forms.RadioButton();
            this.rdbVer5 = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.nUDmaxMBs)).BeginInit();
            this.SuspendLayout();
            // 
            // btnGenerate
            // 
            this.btnGenerate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnGenerate.Location = new System.Drawing.Point(488, 414);
            this.btnGenerate.Name = "btnGenerate";
            this.btnGenerate.Size = new System.Drawing.Size(92, 26);
            this.btnGenerate.TabIndex = 2;
            this.btnGenerate.Text = "&Generieren";
            this.toolTip1.SetToolTip(this.btnGenerate, "fragt nach dem Zielordner und generiert dort die DATANORM-Dateien");
            this.btnGenerate.UseVisualStyleBackColor = true;
            this.btnGenerate.Click += new System.EventHandler(this.btnGenerate_Click);
            // 
            // lblAufruf
            // 
            this.lblAufruf.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.lblAufruf.AutoSize = true;
            this.lblAufruf.Location = new System.Drawing.Point(331, 391);
            this.lblAufruf.Name = "lblAufruf";
            this.lblAufruf.Size = new System.Drawing.Size(0, 13);
            this.lblAufruf.TabIndex = 4;
            // 
            // chkSeparateGroups
            // 
            this.chkSeparateGroups.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.chkSeparateGroups.AutoSize = true;
            this.chkSeparateGroups.Checked = true;
            this.chkSeparateGroups.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkSeparateGroups.Location = new System.Drawing.Point(334, 361);
            this.chkSeparateGroups.Name = "chkSeparateGroups";
            this.chkSeparateGroups.Size = new System.Drawing.Size(164, 17);
            this.chkSeparateGroups.TabIndex = 6;
            this.chkSeparateGroups.Text = "nach Artikelgruppen &aufteilen";
            this.toolTip1.SetToolTip(this.chkSeparateGroups, "für jede Warengruppe eine neue Datei beginnen");
            this.chkSeparateGroups.UseVisualStyleBackColor = true;
            // 
            // tvDNstaende
            // 
            this.tvDNstaende.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.tvDNstaende.CheckBoxes = true;
            this.tvDNstaende.HideSelection = false;
            this.tvDNstaende.Location = new System.Drawing.Point(12, 25);
            this.tvDNstaende.Name = "tvDNstaende";
            this.tvDNstaende.Size = new System.Drawing.Size(313, 415);
            this.tvDNstaende.TabIndex = 10;
            this.tvDNstaende.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.tvDNstaende_AfterCheck);
            this.tvDNstaende.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvDNstaende_AfterSelect);
            // 
            // lblProdukte
            // 
            this.lblProdukte.AutoSize = true;
            this.lblProdukte.Location = new System.Drawing.Point(12, 9);
            this.lblProdukte.Name = "lblProdukte";
            this.lblProdukte.Size = new System.Drawing.Size(258, 13);
            this.lblProdukte.TabIndex = 11;
            this.lblProdukte.Text = "vorhandene Produkte nach &Warengruppen gruppiert:";
            // 
            // cmbVarianten
            // 
            this.cmbVarianten.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbVarianten.Enabled = false;
            this.cmbVarianten.FormattingEnabled = true;
            this.cmbVarianten.Location = new System.Drawing.Point(334, 25);
            this.cmbVarianten.Name = "cmbVarianten";
            this.cmbVarianten.Size = new System.Drawing.Size(246, 21);
            this.cmbVarianten.TabIndex = 12;
            this.cmbVarianten.SelectedIndexChanged += new System.EventHandler(this.cmbVarianten_SelectedIndexChanged);
            // 
            // lblVarianten
            // 
            this.lblVarianten.AutoSize = true;
            this.lblVarianten.Location = new System.Drawing.Point(331, 9);
            this.lblVarianten.Name = "lblVarianten";
            this.lblVarianten.Size = new System.Drawing.Size(228, 13);
            this.lblVarianten.TabIndex = 13;
            this.lblVarianten.Text = "wählbare &Details des ausgewählten Produktes:";
            // 
            // lblWerte
            // 
            this.lblWerte.AutoSize = true;
            this.lblWerte.Location = new System.Drawing.Point(331, 54);
            this.lblWerte.Name = "lblWerte";
            this.lblWerte.Size = new System.Drawing.Size(253, 13);
            this.lblWerte.TabIndex = 14;
            this.lblWerte.Text = "mögliche Ausprägungen der gewählten Eigenschaft:";
            // 
            // clbVariantenwerte
            // 
            this.clbVariantenwerte.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.clbVariantenwerte.FormattingEnabled = true;
            this.clbVariantenwerte.Location = new System.Drawing.Point(334, 54);
            this.clbVariantenwerte.Name = "clbVariantenwerte";
            this.clbVariantenwerte.Size = new System.Drawing.Size(246, 214);
            this.clbVariantenwerte.TabIndex = 15;
            this.clbVariantenwerte.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.clbWerte_ItemCheck);
            // 
            // chkUseMaxSize
            // 
            this.chkUseMaxSize.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.chkUseMaxSize.AutoSize = true;
            this.chkUseMaxSize.Location = new System.Drawing.Point(334, 338);
            this.chkUseMaxSize.Name = "chkUseMaxSize";
            this.chkUseMaxSize.Size = new System.Drawing.Size(149, 17);
            this.chkUseMaxSize.TabIndex = 16;
            this.chkUseMaxSize.Text = "maximale &Dateigröße [MB]";
            this.chkUseMaxSize.UseVisualStyleBackColor = true;
            this.chkUseMaxSize.CheckedChanged += new System.EventHandler(this.chkUseMaxSize_CheckedChanged);
            // 
            // nUDmaxMBs
            // 
            this.nUDmaxMBs.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.nUDmaxMBs.Enabled = false;
            this.nUDmaxMBs.Location = new System.Drawing.Point(489, 337);
            this.nUDmaxMBs.Maximum = new decimal(new int[] {
            20,
            0,
            0,
            0});
            this.nUDmaxMBs.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nUDmaxMBs.Name = "nUDmaxMBs";
            this.nUDmaxMBs.Size = new System.Drawing.Size(39, 20);
            this.nUDmaxMBs.TabIndex = 17;
            this.nUDmaxMBs.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
            // 
            // btnSaveSel
            // 
            this.btnSaveSel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSaveSel.Location = new System.Drawing.Point(334, 306);
            this.btnSaveSel.Name = "btnSaveSel";
            this.btnSaveSel.Size = new System.Drawing.Size(92, 26);
            this.btnSaveSel.TabIndex = 18;
            this.btnSaveSel.Text = "Auswahl &sichern";
            this.toolTip1.SetToolTip(this.btnSaveSel, "speichert die \"Häkchen\" in einer XML-Datei");
            this.btnSaveSel.UseVisualStyleBackColor = true;
            this.btnSaveSel.Click += new System.EventHandler(this.btnSaveSel_Click);
            // 
            // btnLoadSel
            // 
            this.btnLoadSel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnLoadSel.Location = new System.Drawing.Point(488, 306);
            this.btnLoadSel.Name = "btnLoadSel";
            this.btnLoadSel.Size = new System.Drawing.Size(92, 26);
            this.btnLoadSel.TabIndex = 18;
            this.btnLoadSel.Text = "Auswahl &laden";
            this.toolTip1.SetToolTip(this.btnLoadSel, "Lädt die zuvor gespeicherten \"Häkchen\" aus einer XML-Datei wieder ein");
            this.btnLoadSel.UseVisualStyleBackColor = true;
            this.btnLoadSel.Click += new System.EventHandler(this.btnLoadSel_Click);
            // 
            // saveFileDialog1
            // 
            this.saveFileDialog1.DefaultExt = "xml";
            this.saveFileDialog1.Filter = "XML-Dateien|*.xml";
            this.saveFileDialog1.Title = "Auswahl sichern";
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.DefaultExt = "xml";
            this.openFileDialog1.Filter = "XML-Dateien|*.xml";
            this.openFileDialog1.Title = "Auswahl laden";
            // 
            // folderBrowserDialog1
            // 
            this.folderBrowserDialog1.Description = "Bitte wählen Sie den Ordner, in dem die Datanorm-Dateien erzeugt werden sollen.";
            // 
            // btnCheckVer
            // 
            this.btnCheckVer.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCheckVer.Location = new System.Drawing.Point(334, 274);
            this.btnCheckVer.Name = "btnCheckVer";
            this.btnCheckVer.Size = new System.Drawing.Size(92, 26);
            this.btnCheckVer.TabIndex = 19;
            this.btnCheckVer.Text = "&Versionsprüfung";
            this.toolTip1.SetToolTip(this.btnCheckVer, "Prüft auf www.vendor.example auf neue Versionen");
            this.btnCheckVer.UseVisualStyleBackColor = true;
            this.btnCheckVer.Visible = false;
            this.btnCheckVer.Click += new System.EventHandler(this.btnCheckVer_Click);
            // 
            // rdbVer4
            // 
            this.rdbVer4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.rdbVer4.AutoSize = true;
            this.rdbVer4.Location = new System.Drawing.Point(396, 419);
            this.rdbVer4.Name = "rdbVer4";
            this.rdbVer4.Size = new System.Drawing.Size(40, 17);
            this.rdbVer4.TabIndex = 20;
            this.rdbVer4.Text = "&4.0";
            this.toolTip1.SetToolTip(this.rdbVer4, "DATANORM 4.0");
            this.rdbVer4.UseVisualStyleBackColor = true;
            // 
            // rdbVer5
            // 
            this.rdbVer5.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.rdbVer5.AutoSize = true;
            this.rdbVer5.Checked = true;
            this.rdbVer5.Location = new System.Drawing.Point(442, 419);
            this.rdbVer5.Name = "rdbVer5";
            this.rdbVer5.Size = new System.Drawing.Size(40, 17);
            this.rdbVer5.TabIndex = 20;
            this.rdbVer5.TabStop = true;
            this.rdbVer5.Text = "&5.0";
            this.toolTip1.SetToolTip(this.rdbVer5, "DATANORM 5.0: mit Grafikanbindungssätzen");
            this.rdbVer5.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(345, 421);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(45, 13);
            this.label1.TabIndex = 21;
            this.label1.Text = "Version:";
            this.toolTip1.SetToolTip(this.label1, "Wählen Sie hier die gewünschte DATANORM-Version");
            // 
            // FrmDNGenerator
            // 
            this.AcceptButton = this.btnGenerate;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(584, 452);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.rdbVer5);
            this.Controls.Add(this.rdbVer4);
            this.Controls.Add(this.btnCheckVer);
            this.Controls.Add(this.btnLoadSel);
            this.Controls.Add(this.btnSaveSel);
            this.Controls.Add(this.nUDmaxMBs);
            this.Controls.Add(this.chkUseMaxSize);
            this.Controls.Add(this.clbVariantenwerte);
            this.Controls.Add(this.lblWerte);
            this.Controls.Add(this.lblVarianten);
            this.Controls.Add(this.cmbVarianten);
            this.Controls.Add(this.lblProdukte);
            this.Controls.Add(this.tvDNstaende);
            this.Controls.Add(this.lblAufruf);
            this.Controls.Add(this.btnGenerate);
            this.Controls.Add(this.chkSeparateGroups);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximumSize = new System.Drawing.Size(600, 1000);
            this.MinimumSize = new System.Drawing.Size(600, 422);
            this.Name = "FrmDNGenerator";
            this.Text = "Datanormgenerator";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmDNGenerator_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.nUDmaxMBs)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button btnGenerate;
        private System.Windows.Forms.Label lblAufruf;
        private System.Windows.Forms.CheckBox chkSeparateGroups;
        private System.Windows.Forms.TreeView tvDNstaende;
        private System.Windows.Forms.Label lblProdukte;
        private System.Windows.Forms.ComboBox cmbVarianten;
        private System.Windows.Forms.Label lblVarianten;
        private System.Windows.Forms.Label lblWerte;
        private System.Windows.Forms.CheckedListBox clbVariantenwerte;
        private System.Windows.Forms.CheckBox chkUseMaxSize;
        private System.Windows.Forms.NumericUpDown nUDmaxMBs;
        private System.Windows.Forms.Button btnSaveSel;
        private System.Windows.Forms.Button btnLoadSel;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
        private System.Windows.Forms.Button btnCheckVer;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.RadioButton rdbVer4;
        private System.Windows.Forms.RadioButton rdbVer5;
        private System.Windows.Forms.Label label1;
    }
}
