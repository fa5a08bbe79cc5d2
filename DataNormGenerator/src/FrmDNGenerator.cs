/*
 * Shows the DATANORM stands grouped by article group in a checkable tree, lets the user pick
 * values for each choosable variant of the selected stand, and writes the checked stands into
 * DATANORM files in a chosen folder. InitData builds the tree once; every node keeps its group or
 * stand in Tag, and m_DNStandNodes maps each stand description to its node so saved selections can
 * be reapplied by name. Selecting a node fills the variant combo and the value list, and checking
 * values writes a comma list of symbols back into that variant. Save and load move settings, node
 * checks and variant values through a DataSet shaped by SelectionInfo.xsd, and m_SettingsChanged
 * tracks unsaved edits so closing can offer to save.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Dorvolia.BusinessLogic.Base;
using Dorvolia.DataAccess.Base;
using Dorvolia.DataAccess.XML;
using DalroTo.Common;
using DalroTo.Sales;

namespace DataNormGenerator
{
    public partial class FrmDNGenerator : Form
    {
        #region Konstanten

        /// <summary>
        /// Table names from SelectionInfo.xsd; saving and loading both look up the tables under
        /// these names.
        /// </summary>
        const string SETTINGS_TABLE = "SETTINGS";
        const string DNSTAND_TABLE = "DNSTAND";
        const string DNVWERTE_TABLE = "DNVARVALUE";
        /// <summary>
        /// Written as both VER and MINVER. Loading rejects a file whose MINVER is higher than this,
        /// e.g. a file with MINVER 2 while this is 1.
        /// </summary>
        const int MYSETTINGSVERSION = 1;

        #endregion

        #region private data

        TextManager m_Texte;
        DataNormGenerator m_Generator;

        /// <summary>
        /// Stand of the selected tree node; it is null when a group node is selected, because the
        /// cast uses "as".
        /// </summary>
        DatanormStand m_DNstand;
        /// <summary>
        /// Parallel to cmbVarianten.Items: combo index i belongs to m_DNVars[i]. Both are cleared
        /// and filled together in tvDNstaende_AfterSelect.
        /// </summary>
        List<DatanormVariante> m_DNVars;
        /// <summary>
        /// Variant whose values are shown in clbVariantenwerte; clbWerte_ItemCheck writes the new
        /// selection into it.
        /// </summary>
        DatanormVariante m_DNvar;
        /// <summary>
        /// True while the value list is being refilled, so any ItemCheck raised then does not
        /// overwrite the variant's selection.
        /// </summary>
        bool m_InUpdate;
        /// <summary>
        /// Keyed by stand description, so two stands with the same description would make Add throw
        /// in InitData.
        /// </summary>
        Dictionary<string, TreeNode> m_DNStandNodes;

        bool m_SettingsChanged;
        /// <summary>
        /// Guards tvDNstaende_AfterCheck against re-entry, since setting Checked on children or the
        /// parent inside the handler raises AfterCheck again.
        /// </summary>
        bool m_AfterCheckRunning;

        #endregion

        #region constructors

        public FrmDNGenerator()
        {
            InitializeComponent();
            InitData();
        }

        #endregion

        #region helper methods

        /// <summary>
        /// Counts only direct children, not deeper levels.
        /// </summary>
        static int CheckedNodes(TreeNode node)
        {
            int count = 0;
            foreach (TreeNode subnode in node.Nodes)
            {
                if (subnode.Checked)
                    ++count;
            }
            return count;
        }

        #endregion

        #region F O R M - Methoden

        void InitData()
        {
            // Reuses the open connection if there is one; otherwise it opens its own storage on
            // the same file.
            XmlStorage storage;
            if (DataStorage.Connected)
            {
                storage = (XmlStorage)DataStorage.Connection;
                storage.LoadFile("DATENRSA.XML");
            }
            else
                storage = new XmlStorage("DATENRSA.XML");

            // make all tables read only...
            foreach (TableMapping tm in storage.TableMappings)
            {
                // Masking with READ clears every other right, so no table can be written from
                // here.
                tm.Rights &= TableRights.READ;
                tm.AutoIDSequenceName = String.Empty;
            }

            // allaufrufe...
            var aufrufe = new AufrufManager();
            m_Texte = new TextManager();
            m_DNVars = new List<DatanormVariante>();
            m_DNStandNodes = new Dictionary<string, TreeNode>();

            // Lets stands be attached to their group root by ItemGroup; a stand whose group is not
            // in ArticleGroups makes the indexer below throw.
            var groupNodes = new Dictionary<ValueCatalogEntry, TreeNode>();

            var FNormal = tvDNstaende.Font;
            var FBold = new System.Drawing.Font(tvDNstaende.Font, System.Drawing.FontStyle.Bold);

            tvDNstaende.Nodes.Clear();
            // The tree font is bold so that bold root texts are measured with the wider font and
            // not clipped; stand nodes switch back to the normal font.
            tvDNstaende.Font = FBold;

            // sort the groups..
            DataNormFile.ArticleGroups.Sort(new BindableListComparer("Description", ListSortDirection.Ascending));
            foreach (ValueCatalogEntry group in DataNormFile.ArticleGroups)
            {
                var rootNode = new TreeNode
                {
                    Tag = group,
                    NodeFont = FBold,
                    Text = group.Description
                };

                tvDNstaende.Nodes.Add(rootNode);
                groupNodes.Add(group, rootNode);
            }

            // Only calls with a current stand are listed, and of their stands only those with
            // status DNSTAND_OK; each node starts checked if the stand is Selected.
            foreach (DV_Aufruf aufruf in aufrufe)
            {
                if (aufruf.Akt_Stand() == null) continue;
                foreach (DatanormStand stand in aufruf.DatanormStaende)
                {
                    if (stand.Status != DNStandStatus.DNSTAND_OK) continue;
                    var node = new TreeNode(stand.Description)
                    {
                        Checked = stand.Selected,
                        Tag = stand,
                        NodeFont = FNormal
                    };

                    groupNodes[stand.ItemGroup].Nodes.Add(node);
                    m_DNStandNodes.Add(stand.Description, node);
                }
            }

            // Produktgruppen ohne Produkte ausblenden...
            foreach (ValueCatalogEntry group in DataNormFile.ArticleGroups)
            {
                TreeNode node = groupNodes[group];
                if (node.Nodes.Count == 0)
                    tvDNstaende.Nodes.Remove(node);
                else
                {
                    if (CheckedNodes(node) == node.Nodes.Count)
                        node.Checked = true;
                }
            }
            m_SettingsChanged = false;   // AfterCheck of the group checks above is no change by the user
        }

        /// <summary>
        /// Returns the total number of article entries written for all checked stands, walking
        /// groups and stands in tree order.
        /// </summary>
        int GenerateDatanormFile(string path, int version)
        {
            int entries = 0;
            var DNfile = new DataNormFile(version);

            m_Generator = new DataNormGenerator(m_Texte, DNfile);

            // Closed also when generating throws, so the files and the log are released.
            try
            {
                // Datei öffnen
                DNfile.Open(path);

                // Megabytes are counted as 1,000,000 bytes, so the default 5 gives a split size of
                // 5,000,000.
                if (chkUseMaxSize.Checked)
                    m_Generator.FileSplitSize = (int)nUDmaxMBs.Value * 1000000;
                foreach (TreeNode rootNode in tvDNstaende.Nodes)
                {
                    // Passes the group description as the next suffix, so each article group gets
                    // files of its own.
                    if (chkSeparateGroups.Checked)
                        m_Generator.UseNextSuffix(((ValueCatalogEntry)rootNode.Tag).Description);
                    foreach (TreeNode node in rootNode.Nodes)
                    {
                        // nicht ausgewählt?
                        if (!node.Checked) continue;

                        DatanormStand stand = (DatanormStand)node.Tag;
                        lblAufruf.Text = stand.Description;
                        // Lets the label repaint between stands; since this also handles user
                        // input, the caller disables the generate button meanwhile.
                        Application.DoEvents(); // force update of display...
                        entries += m_Generator.GenerateProductEntries(stand);

                        Application.DoEvents(); // force update of display...
                    }
                }
            }
            finally
            {
                m_Generator.Close();
            }
            // Reached only when generation finishes; if it throws, the exception passes on after
            // Close and the label keeps the last stand.
            lblAufruf.Text = String.Empty;

            return entries;
        }

        #endregion

        #region E V E N T - H A N D L E R S

        /// <summary>
        /// Version 4 is used only when rdbVer4 is checked, otherwise 5. If the folder dialog is
        /// cancelled, nothing is generated and the message reports 0 entries.
        /// </summary>
        private void btnGenerate_Click(object sender, EventArgs e)
        {
            btnGenerate.Enabled = false;
            Cursor = Cursors.WaitCursor;

            int entries = 0;
            if (folderBrowserDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                entries = GenerateDatanormFile(folderBrowserDialog1.SelectedPath, rdbVer4.Checked ? 4 : 5);
            }

            Cursor = Cursors.Default;
            btnGenerate.Enabled = true;

            MessageBox.Show(this, "Es wurden " + entries.ToString() + " Artikelsätze geschrieben.", "Fertig!",
                MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Checking a group checks only those stands that are Selected; unchecking clears them all.
        /// E.g. stands with Selected true, false, true become checked, unchecked, checked. Then the
        /// parent is checked when all children are checked, unchecked when none are, and left as is
        /// when some are.
        /// </summary>
        private void tvDNstaende_AfterCheck(object sender, TreeViewEventArgs e)
        {
            if (m_AfterCheckRunning) return;

            m_AfterCheckRunning = true;

            foreach (TreeNode subnode in e.Node.Nodes)
            {
                var f = e.Node.Checked & ((DatanormStand)subnode.Tag).Selected;
                if (subnode.Checked != f)
                    subnode.Checked = f;
            }

            if (e.Node.Parent != null)
            {
                // check, if all nodes are selected, current does not matter...
                var prnt = e.Node.Parent;

                int check = 0;
                foreach (TreeNode subnode in prnt.Nodes)
                {
                    if (subnode.Checked)
                        ++check;
                }
                if (check == 0)
                {
                    prnt.Checked = false;
                }
                else if (check == prnt.Nodes.Count)
                {
                    prnt.Checked = true;
                }
            }


            // Änderung eingetragen.
            m_SettingsChanged = true;
            m_AfterCheckRunning = false;
        }

        /// <summary>
        /// Each symbol in the variant's comma-separated Values is looked up in the Variante's
        /// VariantenWerte for the displayed item, and it starts checked when the variant's
        /// SelectedValues contains the symbol.
        /// </summary>
        private void cmbVarianten_SelectedIndexChanged(object sender, EventArgs e)
        {
            m_InUpdate = true;

            m_DNvar = m_DNVars[cmbVarianten.SelectedIndex];
            var var = (Variante)cmbVarianten.SelectedItem;

            clbVariantenwerte.Items.Clear();
            foreach (var symbol in m_DNvar.Values.Split(','))
                clbVariantenwerte.Items.Add(var.VariantenWerte[symbol], m_DNvar.SelectedValues.Contains(symbol));

            m_InUpdate = false;
        }

        /// <summary>
        /// A group node has no stand, so both lists stay empty and disabled. Variants that are not
        /// Choosable or have no matching Variante in the call's current stand are skipped.
        /// </summary>
        private void tvDNstaende_AfterSelect(object sender, TreeViewEventArgs e)
        {
            m_DNstand = e.Node.Tag as DatanormStand;

            cmbVarianten.Items.Clear();
            cmbVarianten.Text = String.Empty;
            clbVariantenwerte.Items.Clear();
            m_DNVars.Clear();

            if (m_DNstand != null)
            {
                foreach (DatanormVariante vdn in m_DNstand.DatanormVarianten)
                {
                    if (!vdn.Choosable) continue;
                    Variante var = m_DNstand.Aufruf.Akt_Stand().Varianten[vdn.Symbol];
                    if (var == null)
                        continue;

                    cmbVarianten.Items.Add(var);
                    m_DNVars.Add(vdn);
                }
                cmbVarianten.DisplayMember = "Bezeichnung";
            }

            // Setting the index raises SelectedIndexChanged, which fills the value list for the
            // first variant.
            if (cmbVarianten.Items.Count > 0)
                cmbVarianten.SelectedIndex = 0;

            cmbVarianten.Enabled = cmbVarianten.Items.Count > 0;
            clbVariantenwerte.Enabled = cmbVarianten.Enabled;
        }

        private void chkUseMaxSize_CheckedChanged(object sender, EventArgs e)
        {
            nUDmaxMBs.Enabled = chkUseMaxSize.Checked;
        }

        /// <summary>
        /// ItemCheck is raised before the state changes, so CheckedItems still holds the old state;
        /// the loop therefore takes e.NewValue for the item that changes and CheckedItems for all
        /// others.
        /// </summary>
        private void clbWerte_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (m_InUpdate) return;

            // mindestens ein Wert muss ausgewählt sein!!!
            int count = 0;
            // Unchecking the last checked item is turned back into a check, so at least one value
            // stays selected.
            if (e.CurrentValue == CheckState.Checked && clbVariantenwerte.CheckedItems.Count == 1)
            {
                e.NewValue = CheckState.Checked;
            }

            if (m_DNvar == null) return;
            
            string newSelValues = String.Empty;
            for (int index = 0; index < clbVariantenwerte.Items.Count; ++index)
            {
                var vwert = ((VariantenWert)clbVariantenwerte.Items[index]).Variante; // symbol(txt)
                if (clbVariantenwerte.CheckedItems.Contains(clbVariantenwerte.Items[index]) && e.Index != index ||
                    e.Index == index && e.NewValue == CheckState.Checked)
                {
                    // The symbol is the text before the first tab in the value's Variante string.
                    var symbol = vwert.Split('\t')[0];
                    newSelValues += "," + symbol;
                    ++count;
                }
            }

            // E.g. items A, B, C with A and C checked and C being unchecked gives ",A", and
            // removing the leading comma leaves "A".
            if (count > 0)
            {
                // remove the comma...
                newSelValues = newSelValues.Remove(0, 1);
            }
            else
            {
                clbVariantenwerte.SetItemChecked(clbVariantenwerte.SelectedIndex, true);
                newSelValues = m_DNvar.SelectedValues;    // remain current
            }


            m_DNvar.SelectedValues = newSelValues;

            m_SettingsChanged = true;
        }

        /// <summary>
        /// Writes the settings as NAME/VALUE rows, one DNSTAND row per stand with its check state,
        /// and one DNVARVALUE row per choosable variant with its selected values. Booleans are
        /// written as True/False, which Boolean.Parse reads back when loading.
        /// </summary>
        private void btnSaveSel_Click(object sender, EventArgs e)
        {
            if (saveFileDialog1.ShowDialog(this) != DialogResult.OK) return;

            var settings = new DataSet();
            settings.ReadXmlSchema("SelectionInfo.xsd");

            DataTable settingsTable = settings.Tables[SETTINGS_TABLE];
            DataTable dnStandTable = settings.Tables[DNSTAND_TABLE];
            DataTable dnVWerteTable = settings.Tables[DNVWERTE_TABLE];


            settingsTable.Rows.Add(new object[] { "VER", MYSETTINGSVERSION.ToString() });
            settingsTable.Rows.Add(new object[] { "MINVER", MYSETTINGSVERSION.ToString() });
            settingsTable.Rows.Add(new object[] { "SPLIT", chkSeparateGroups.Checked.ToString() });
            settingsTable.Rows.Add(new object[] { "MAXSIZE", nUDmaxMBs.Value.ToString("G") });
            settingsTable.Rows.Add(new object[] { "USESIZE", chkUseMaxSize.Checked.ToString() });


            foreach (string stand in m_DNStandNodes.Keys)
            {
                var node = m_DNStandNodes[stand];
                var dnstand = (DatanormStand)node.Tag;
                dnStandTable.Rows.Add(new object[] { dnstand.Description, node.Checked });
                
                
                foreach (DatanormVariante dnvar in dnstand.DatanormVarianten)
                {
                    if (!dnvar.Choosable) continue;
                    
                    dnVWerteTable.Rows.Add(new object[] { 
                        dnstand.Description, dnvar.Symbol, dnvar.SelectedValues });

                }
            }

            settings.WriteXml(saveFileDialog1.FileName);

            m_SettingsChanged = false;
        }

        /// <summary>
        /// Returns the VALUE of the first row whose NAME matches, or Default when there is none.
        /// </summary>
        private static string GetValue(DataTable settingsTable, string setting, string Default)
        {
            DataRow[] rows = settingsTable.Select("NAME='" + setting + "'");
            if (rows.Length == 0) return Default;
            else return (string)rows[0]["VALUE"];
        }

        private void btnLoadSel_Click(object sender, EventArgs e)
        {
            if (openFileDialog1.ShowDialog(this) != DialogResult.OK) return;

            var settings = new DataSet();
            settings.ReadXmlSchema("SelectionInfo.xsd");
            // IgnoreSchema reads the data into the schema loaded before and drops any schema
            // written inside the file.
            settings.ReadXml(openFileDialog1.FileName, XmlReadMode.IgnoreSchema);

            DataTable settingsTable = settings.Tables[SETTINGS_TABLE];
            DataTable dnStandTable = settings.Tables[DNSTAND_TABLE];
            DataTable dnVWerteTable = settings.Tables[DNVWERTE_TABLE];

            int minVER = Convert.ToInt32(GetValue(settingsTable, "MINVER", "0"));
            if (minVER > MYSETTINGSVERSION)
            {
                MessageBox.Show(this, "Die Einstellungen wurden mit einer neueren\r\n Version erstellt. Sie können daher nicht gelesen werden!",
                    "Hinweis",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // Missing settings fall back to the designer's defaults: split on, size limit off, 5
            // MB. Setting the checkbox also raises CheckedChanged, which enables the size field.
            chkSeparateGroups.Checked = Boolean.Parse(GetValue(settingsTable, "SPLIT", Boolean.TrueString));
            chkUseMaxSize.Checked = Boolean.Parse(GetValue(settingsTable, "USESIZE", Boolean.FalseString));
            nUDmaxMBs.Value = Convert.ToDecimal(GetValue(settingsTable, "MAXSIZE", "5"));

            tvDNstaende.SuspendLayout();
            // Alle Häkchen entfernen
            {
                string DNstandeerrormessage = String.Empty;
                // Unchecking a group cascades through AfterCheck to all of its stands, so only
                // stands listed as selected in the file end up checked.
                foreach (TreeNode rootNode in tvDNstaende.Nodes)
                    rootNode.Checked = false;

                // Einstellungen übernehmen

                foreach (DataRow row in dnStandTable.Rows)
                {
                    string stand = (string)row["DESCRIPTION"];
                    bool selected = (bool)row["SELECTED"];


                    if (selected)
                    {
                        if (m_DNStandNodes.ContainsKey(stand))
                        {
                            var node = m_DNStandNodes[stand];
                            var dnstand = (DatanormStand)node.Tag;
                            node.Checked = true;

                            // jetzt die Varianten-Werte...
                            DataRow[] rows = dnVWerteTable.Select("DNSTAND='" + stand.Replace("'", "''") + "'");
                            foreach (DataRow wertRow in rows)
                            {
                                // Variant values are applied by symbol; symbols that the stand no
                                // longer has are skipped.
                                DatanormVariante dnvar = dnstand.DatanormVarianten[(string)wertRow["SYMBOL"]];
                                if (dnvar != null) dnvar.SelectedValues = (string)wertRow["VALUES"];
                            }
                        }
                        else
                        {
                            DNstandeerrormessage += " - " + stand + Environment.NewLine;
                        }
                    }
                }
                tvDNstaende.ResumeLayout(true);
                // Refills the value list so that the variant on display shows the values just
                // loaded.
                if (cmbVarianten.Enabled) cmbVarianten_SelectedIndexChanged(sender, e);   // aktullisieren

                if (!String.IsNullOrEmpty(DNstandeerrormessage))
                {
                    DNstandeerrormessage =
                        "Die folgenden Stände, die zuvor ausgewählt" + Environment.NewLine +
                        "waren, sind nicht mehr vorhanden:" + Environment.NewLine +
                        DNstandeerrormessage;
                    MessageBox.Show(this, DNstandeerrormessage,
                        "Hinweis:", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }

            m_SettingsChanged = false;
        }

        /// <summary>
        /// Asks only when the selection has changed. With Yes the selection is saved; if the save
        /// dialog is cancelled, m_SettingsChanged stays true and closing is cancelled.
        /// </summary>
        private void frmDNGenerator_FormClosing(object sender, FormClosingEventArgs e)
        {
            DialogResult res = DialogResult.No;
            if (m_SettingsChanged)
            {
                res = MessageBox.Show(this,
                    "Die Auswahl wurde geändert. Sollen die Änderungen gespeichert\nwerden (Ja), ignoriert werden (Nein) oder soll dieses Programm\nnicht verlassen werden (Abbrechen)?",
                    "Auswahl geändert", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question,
                    MessageBoxDefaultButton.Button1);
            }

            switch (res)
            {
                case DialogResult.Cancel:
                    e.Cancel = true;
                    break;
                case DialogResult.No:
                    break;
                case DialogResult.Yes:
                    btnSaveSel_Click(sender, e);
                    e.Cancel = m_SettingsChanged;
                    break;
            }
        }

        private void btnCheckVer_Click(object sender, EventArgs e)
        {
        }

        #endregion
    }
}
