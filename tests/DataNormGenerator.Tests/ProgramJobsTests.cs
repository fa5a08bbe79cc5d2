/*
 * Tests the whole program by driving FrmDNGenerator through its controls by name
 * (UiDriver.Control) and its private fields by reflection (UiDriver.Field). The features covered
 * are the group/stand tree, choosing variant values, saving and loading the selection XML,
 * generating Datanorm files and the question on closing. Each modal dialog is answered by queuing
 * an answer with UiDriver before the action that opens it, because the next modal dialog to open
 * takes the oldest queued answer. Start snapshots the variants' SelectedValues, and Dispose writes
 * them back and closes any forms still shown. The tests read SelectionInfo.xsd, ERRORS.TXT and the
 * program's data files from the working directory.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DalroTo.Sales;
using Xunit;

namespace DataNormGenerator.Tests
{
    /// <summary>
    /// The program's jobs, driven through FrmDNGenerator as a user runs it.
    /// The business objects are shared by all forms of a run, so the values a test changes are put
    /// back afterwards.
    /// </summary>
    public class ProgramJobsTests : IDisposable
    {
        /// <summary>
        /// Every form opened by Start, so Dispose can close the ones still visible.
        /// </summary>
        private readonly List<FrmDNGenerator> m_Forms = new List<FrmDNGenerator>();
        /// <summary>
        /// SelectedValues of each variant as first seen in this test; the ContainsKey check in
        /// Start keeps that first snapshot even when a later Start meets values the test has
        /// already changed.
        /// </summary>
        private readonly Dictionary<DatanormVariante, string> m_Values = new Dictionary<DatanormVariante, string>();

        public ProgramJobsTests()
        {
            // Drops queued answers and logged dialogs left over from an earlier test, so counts on
            // UiDriver.Dialogs start at zero.
            UiDriver.Reset();
        }

        public void Dispose()
        {
            // Values are put back before the forms close, so the next test starts from the values
            // the variant objects held before this test's first Start.
            RestoreValues();
            // A No answer is queued for each visible form, so a "selection changed" question
            // closes the form without saving; if no question comes, the answer stays queued until
            // the Reset below.
            foreach (FrmDNGenerator form in m_Forms.Where(f => f.Visible))
            {
                UiDriver.AnswerMessage(DialogResult.No);
                form.Close();
            }
            // Clears answers that no dialog took, so they cannot answer a dialog in the next test.
            UiDriver.Reset();
        }

        #region helpers

        private FrmDNGenerator Start()
        {
            var form = new FrmDNGenerator();
            // Show rather than ShowDialog, so the test keeps running and works the form while it
            // is open.
            form.Show();
            m_Forms.Add(form);
            // Walks the form's private m_DNStandNodes; each node's Tag is a DatanormStand whose
            // variants are snapshotted.
            foreach (TreeNode node in Stands(form).Values)
                foreach (DatanormVariante v in ((DatanormStand)node.Tag).DatanormVarianten)
                    if (!m_Values.ContainsKey(v)) m_Values.Add(v, v.SelectedValues);
            return form;
        }

        private void RestoreValues()
        {
            foreach (var pair in m_Values) pair.Key.SelectedValues = pair.Value;
        }

        private static Dictionary<string, TreeNode> Stands(FrmDNGenerator form) =>
            UiDriver.Field<Dictionary<string, TreeNode>>(form, "m_DNStandNodes");

        /// <summary>
        /// Searches nodes at every depth by text; Single throws when no node or several nodes carry
        /// that text, so group and stand names must be unique.
        /// </summary>
        private static TreeNode Node(Form form, string text) =>
            All(UiDriver.Control<TreeView>(form, "tvDNstaende").Nodes).Single(n => n.Text == text);

        /// <summary>
        /// Flattens the tree depth first: each node comes before its own descendants, then its next
        /// sibling follows.
        /// </summary>
        private static IEnumerable<TreeNode> All(TreeNodeCollection nodes) =>
            nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(All(n.Nodes)));

        /// <summary>
        /// The tree as "group(bold) [x] { stand [ ], ... }; ...".
        /// </summary>
        private static string Tree(Form form) => string.Join("; ",
            UiDriver.Control<TreeView>(form, "tvDNstaende").Nodes.Cast<TreeNode>().Select(g =>
                g.Text + (g.NodeFont != null && g.NodeFont.Bold ? "(bold)" : "") + Check(g) + " { " +
                string.Join(", ", g.Nodes.Cast<TreeNode>().Select(s => s.Text + Check(s))) + " }"));

        /// <summary>
        /// Gives the suffix used by Tree, e.g. "Vorbaurollladen [x]".
        /// </summary>
        private static string Check(TreeNode node) => node.Checked ? " [x]" : " [ ]";

        /// <summary>
        /// Reads the private m_SettingsChanged flag; the tests expect it to be false after Start,
        /// save and load, and true after an edit.
        /// </summary>
        private static bool Changed(Form form) => UiDriver.Field<bool>(form, "m_SettingsChanged");

        private static CheckedListBox Values(Form form) => UiDriver.Control<CheckedListBox>(form, "clbVariantenwerte");

        /// <summary>
        /// Symbols of the checked items in list order, not click order, e.g. "9010,7016".
        /// </summary>
        private static string CheckedValues(Form form) =>
            string.Join(",", Values(form).CheckedItems.Cast<VariantenWert>().Select(w => w.Variante));

        /// <summary>
        /// Selects the stand and chooses the variant of that Bezeichnung in "wählbare Details".
        /// </summary>
        private static DatanormVariante ChooseVariant(FrmDNGenerator form, string stand, string variant)
        {
            var combo = UiDriver.Control<ComboBox>(form, "cmbVarianten");
            // The stand node must be selected first, because selecting it is what fills the combo
            // with that stand's variants.
            UiDriver.Control<TreeView>(form, "tvDNstaende").SelectedNode = Node(form, stand);
            // The index is found by display text; if no item matches, FindIndex gives -1 and the
            // combo ends up with no selection.
            combo.SelectedIndex = combo.Items.Cast<object>().ToList().FindIndex(i => combo.GetItemText(i) == variant);
            // Returns the variant object the form now edits, whose SelectedValues the tests then
            // check.
            return UiDriver.Field<DatanormVariante>(form, "m_DNvar");
        }

        /// <summary>
        /// Wanted symbols that are not in the list are ignored; each symbol must equal a Variante
        /// exactly, without spaces after commas.
        /// </summary>
        private static void SetValues(Form form, string symbols)
        {
            var list = Values(form);
            var wanted = symbols.Split(',');
            // All wanted values are checked before any others are unchecked, because the form
            // keeps the last checked value, as tested below; unchecking first could hit that rule
            // and leave an unwanted value checked.
            for (int i = 0; i < list.Items.Count; i++)
                if (wanted.Contains(((VariantenWert)list.Items[i]).Variante)) list.SetItemChecked(i, true);
            for (int i = 0; i < list.Items.Count; i++)
                if (!wanted.Contains(((VariantenWert)list.Items[i]).Variante)) list.SetItemChecked(i, false);
        }

        private static string NewFolder()
        {
            // Each call gives a new empty folder under the temp path, named with the GUID's 32 hex
            // digits, so runs never see each other's files.
            string folder = Path.Combine(Path.GetTempPath(), "dng-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        private static void SaveSelection(Form form, string file)
        {
            UiDriver.Field<SaveFileDialog>(form, "saveFileDialog1").FileName = file;
            // The answer must be queued before the click, since the click opens the modal save
            // dialog and only returns once UiDriver's timer has answered it.
            UiDriver.AnswerDialog("Save");
            UiDriver.Control<Button>(form, "btnSaveSel").PerformClick();
        }

        /// <summary>
        /// Loads the file and answers the message that follows with OK.
        /// </summary>
        private static void LoadSelection(Form form, string file)
        {
            UiDriver.Field<OpenFileDialog>(form, "openFileDialog1").FileName = file;
            // Answers are taken first in, first out: the open dialog takes "Open", and the message
            // shown after loading takes OK.
            UiDriver.AnswerDialog("Open");
            UiDriver.AnswerMessage(DialogResult.OK);
            UiDriver.Control<Button>(form, "btnLoadSel").PerformClick();
        }

        private static DataSet ReadSelection(string file)
        {
            var set = new DataSet();
            // The schema comes from SelectionInfo.xsd in the working directory; IgnoreSchema then
            // reads only the file's data into those tables and skips any schema inside the file.
            set.ReadXmlSchema("SelectionInfo.xsd");
            set.ReadXml(file, XmlReadMode.IgnoreSchema);
            return set;
        }

        /// <summary>
        /// Each row's values are joined by the separator and rows by "; ", e.g. a SETTINGS row
        /// NAME=SPLIT, VALUE=False gives "SPLIT=False".
        /// </summary>
        private static string Rows(DataTable table, string separator = "=") => string.Join("; ",
            table.Rows.Cast<DataRow>().Select(r => string.Join(separator, r.ItemArray)));

        /// <summary>
        /// Runs Program.Main with that working directory and closes the window it shows; returns the
        /// windows seen as "title: tree".
        /// </summary>
        private static List<string> RunMain(string folder)
        {
            var windows = new List<string>();
            // A Windows Forms timer ticks on the thread running Main's message loop, so it can see
            // and close the window while Main blocks.
            var timer = new Timer { Interval = 200 };
            timer.Tick += delegate
            {
                // ToList copies the open forms first, because closing a form changes
                // Application.OpenForms during the loop.
                foreach (var form in Application.OpenForms.OfType<FrmDNGenerator>().Where(f => f.Visible).ToList())
                {
                    windows.Add(form.Text + ": " + Tree(form));
                    form.Close();
                }
            };
            // The directory is put back in finally, so later tests still find their files even
            // when Main throws.
            string current = Environment.CurrentDirectory;
            try
            {
                Environment.CurrentDirectory = folder;
                timer.Start();
                // Invokes the program's entry point with no arguments; it returns once its window
                // is closed, or at once if it shows no window.
                typeof(FrmDNGenerator).Assembly.EntryPoint.Invoke(null, null);
            }
            finally
            {
                timer.Dispose();
                Environment.CurrentDirectory = current;
            }
            return windows;
        }

        #endregion

        /// <summary>
        /// Runs Main twice: once in the test directory, where one window shows the tree, and once
        /// in a folder holding only four files, where only the hint message appears.
        /// </summary>
        [Fact]
        public void StartShowsGroupsWithStands_AndAMissingFileGivesTheHintOnly()
        {
            // a question on closing would be answered, and show up in Dialogs
            UiDriver.AnswerMessage(DialogResult.No);
            Assert.Equal(new[] { "Datanormgenerator: Fensterbänke(bold) [ ] { Fensterbank Aluminium [x], Fensterbank Kunststoff [ ] }; " +
                "Rollläden(bold) [x] { Vorbaurollladen [x] }" }, RunMain(Environment.CurrentDirectory));
            Assert.Empty(UiDriver.Dialogs);

            // Drops the unused No answer and the first run's log, so the second run's Dialogs
            // holds only its own message.
            UiDriver.Reset();
            string folder = NewFolder();
            foreach (string file in new[] { "DalroTo.dll", "Dorvolia.dll", "DATENRSA.XML", "DATENRSA.XSD" })
                File.Copy(file, Path.Combine(folder, file));
            UiDriver.AnswerMessage(DialogResult.OK);
            // No window was seen, so Main showed the hint, which took the OK answer, and then
            // returned without opening the form.
            Assert.Empty(RunMain(folder));
            Assert.Equal(new[] { "DataNormGenerator: Bitte entpacken Sie alle Dateien in einen Ordner\rund starten die DataNormGenerator.exe von dort." },
                UiDriver.Dialogs);
        }

        [Fact]
        public void SelectingAStandListsItsChoosableVariantsAndTheirValues()
        {
            var form = Start();
            var combo = UiDriver.Control<ComboBox>(form, "cmbVarianten");
            // A stand node enables the combo with that stand's variants; the group node selected
            // later empties and disables both the combo and the value list.
            UiDriver.Control<TreeView>(form, "tvDNstaende").SelectedNode = Node(form, "Vorbaurollladen");
            Assert.True(combo.Enabled);
            Assert.Equal(new[] { "Breite", "Farbe", "Antrieb" }, combo.Items.Cast<object>().Select(combo.GetItemText));

            ChooseVariant(form, "Fensterbank Aluminium", "Farbe");
            Assert.Equal(new[] { "9010", "9016", "7016", "9006" }, Values(form).Items.Cast<VariantenWert>().Select(w => w.Variante));
            // The checked values come from the variant's SelectedValues at start.
            Assert.Equal("9010,7016", CheckedValues(form));

            UiDriver.Control<TreeView>(form, "tvDNstaende").SelectedNode = Node(form, "Rollläden");
            Assert.Empty(combo.Items);
            Assert.False(combo.Enabled);
            Assert.Empty(Values(form).Items);
            Assert.False(Values(form).Enabled);
        }

        [Fact]
        public void CheckingValuesRewritesSelectedValues_TheLastOneStays()
        {
            var form = Start();
            var farbe = ChooseVariant(form, "Fensterbank Aluminium", "Farbe");
            // Index 1 is 9016; the rewritten value follows list order, giving "9010,9016,7016".
            Values(form).SetItemChecked(1, true);
            Assert.Equal("9010,9016,7016", farbe.SelectedValues);
            SetValues(form, "7016");
            Assert.Equal("7016", farbe.SelectedValues);

            // Index 2 is 7016, by now the only checked value; unchecking it is refused, so both
            // the list and SelectedValues keep "7016".
            Values(form).SetItemChecked(2, false);
            Assert.Equal("7016", CheckedValues(form));
            Assert.Equal("7016", farbe.SelectedValues);
            Assert.True(Changed(form));
        }

        [Fact]
        public void GroupAndStandChecksFollowEachOther()
        {
            var form = Start();
            Assert.False(Changed(form));
            const string rollladen = "; Rollläden(bold) [x] { Vorbaurollladen [x] }";
            // Checking the group leaves its stands as they are, while unchecking it clears them
            // all; Rollläden stays unchanged throughout.
            Node(form, "Fensterbänke").Checked = true;
            Assert.Equal("Fensterbänke(bold) [x] { Fensterbank Aluminium [x], Fensterbank Kunststoff [ ] }" + rollladen, Tree(form));
            Node(form, "Fensterbänke").Checked = false;
            Assert.Equal("Fensterbänke(bold) [ ] { Fensterbank Aluminium [ ], Fensterbank Kunststoff [ ] }" + rollladen, Tree(form));

            Node(form, "Fensterbank Kunststoff").Checked = true;
            // A group is checked exactly while at least one of its stands is: Kunststoff alone
            // leaves the checked group as it was, and only clearing the last stand clears it.
            Assert.False(Node(form, "Fensterbänke").Checked);
            Node(form, "Fensterbank Aluminium").Checked = true;
            Assert.True(Node(form, "Fensterbänke").Checked);
            Node(form, "Fensterbank Aluminium").Checked = false;
            Assert.True(Node(form, "Fensterbänke").Checked);
            Node(form, "Fensterbank Kunststoff").Checked = false;
            Assert.False(Node(form, "Fensterbänke").Checked);
            Assert.True(Changed(form));
        }

        [Fact]
        public void SaveSelectionWritesSettingsStandsAndValues()
        {
            var form = Start();
            UiDriver.Control<CheckBox>(form, "chkSeparateGroups").Checked = false;
            UiDriver.Control<CheckBox>(form, "chkUseMaxSize").Checked = true;
            UiDriver.Control<NumericUpDown>(form, "nUDmaxMBs").Value = 7;
            Node(form, "Fensterbank Kunststoff").Checked = true;
            string file = Path.Combine(NewFolder(), "auswahl.xml");
            SaveSelection(form, file);

            var set = ReadSelection(file);
            // SETTINGS holds name and value pairs, including the options set above (SPLIT False,
            // MAXSIZE 7, USESIZE True).
            Assert.Equal("VER=1; MINVER=1; SPLIT=False; MAXSIZE=7; USESIZE=True", Rows(set.Tables["SETTINGS"]));
            Assert.Equal("Fensterbank Aluminium=True; Fensterbank Kunststoff=True; Vorbaurollladen=True", Rows(set.Tables["DNSTAND"]));
            // DNVARVALUE rows are stand, variant symbol and the comma-joined values, one row per
            // variant.
            Assert.Equal("Fensterbank Aluminium T 150,200,250; Fensterbank Aluminium F 9010,7016; Fensterbank Kunststoff T 150,200; " +
                "Fensterbank Kunststoff F 9010; Vorbaurollladen B 1000,1500,2000,3000; Vorbaurollladen F WS; Vorbaurollladen A G,M",
                Rows(set.Tables["DNVARVALUE"], " "));
            // Saving clears the changed flag.
            Assert.False(Changed(form));
        }

        [Fact]
        public void LoadSelectionRestoresChecksOptionsAndValues_ReportsGoneStands_RefusesNewerFiles()
        {
            var saving = Start();
            UiDriver.Control<CheckBox>(saving, "chkSeparateGroups").Checked = false;
            Node(saving, "Fensterbank Kunststoff").Checked = true;
            ChooseVariant(saving, "Fensterbank Aluminium", "Farbe");
            SetValues(saving, "9016");
            string folder = NewFolder(), file = Path.Combine(folder, "auswahl.xml"), newer = Path.Combine(folder, "neuer.xml");
            SaveSelection(saving, file);
            var set = ReadSelection(file);
            // Adds a stand row that the program lacks, to trigger the hint about stands that are
            // gone.
            set.Tables["DNSTAND"].Rows.Add("Fensterbank Holz", true);
            set.WriteXml(file);
            // A second copy claims MINVER 2 and SPLIT True; the program must refuse it and leave
            // SPLIT unapplied.
            set.Tables["SETTINGS"].Select("NAME='MINVER'")[0]["VALUE"] = "2";
            set.Tables["SETTINGS"].Select("NAME='SPLIT'")[0]["VALUE"] = "True";
            set.WriteXml(newer);
            // Puts the original values back, so the second form starts without 9016 and only the
            // load can bring it.
            RestoreValues();

            var form = Start();
            // Opening Farbe before loading lets CheckedValues show what the load set in the
            // visible list.
            ChooseVariant(form, "Fensterbank Aluminium", "Farbe");
            LoadSelection(form, file);
            Assert.Equal("Fensterbänke(bold) [x] { Fensterbank Aluminium [x], Fensterbank Kunststoff [x] }; " +
                "Rollläden(bold) [x] { Vorbaurollladen [x] }", Tree(form));
            Assert.False(UiDriver.Control<CheckBox>(form, "chkSeparateGroups").Checked);
            Assert.Equal("9016", CheckedValues(form));
            Assert.Equal("Hinweis:: Die folgenden Stände, die zuvor ausgewählt" + Environment.NewLine + "waren, sind nicht mehr vorhanden:" +
                Environment.NewLine + " - Fensterbank Holz" + Environment.NewLine, UiDriver.Dialogs.Last());
            Assert.False(Changed(form));

            LoadSelection(form, newer);
            Assert.StartsWith("Hinweis: Die Einstellungen wurden mit einer neueren", UiDriver.Dialogs.Last());
            Assert.False(UiDriver.Control<CheckBox>(form, "chkSeparateGroups").Checked);
        }

        /// <summary>
        /// Generates with the stands checked at start into a new folder; returns the folder and the
        /// lines appended to ERRORS.TXT.
        /// </summary>
        private static string Generate(Form form, out string[] errors)
        {
            string folder = NewFolder();
            // Counts the lines already in the log, so only lines appended by this run are
            // returned.
            int logged = File.Exists("ERRORS.TXT") ? File.ReadAllLines("ERRORS.TXT").Length : 0;
            UiDriver.Field<FolderBrowserDialog>(form, "folderBrowserDialog1").SelectedPath = folder;
            UiDriver.AnswerDialog("OK");
            UiDriver.AnswerMessage(DialogResult.OK);
            UiDriver.Control<Button>(form, "btnGenerate").PerformClick();
            // The log must exist after a run; lines starting "---Prüflauf" are dropped, so an
            // empty result means no errors.
            errors = File.ReadAllLines("ERRORS.TXT").Skip(logged).Where(l => !l.StartsWith("---Prüflauf")).ToArray();
            return folder;
        }

        /// <summary>
        /// Reads with code page 850 and splits each line on ';', so field 0 is the record kind.
        /// </summary>
        private static string[][] Records(string folder, string file) =>
            File.ReadAllLines(Path.Combine(folder, file), Encoding.GetEncoding(850)).Select(l => l.Split(';')).ToArray();

        /// <summary>
        /// Gives the distinct record kinds, sorted and joined, e.g. "ADEGTV".
        /// </summary>
        private static string Kinds(string[][] records) => string.Concat(records.Select(r => r[0].Substring(0, 1)).Distinct().OrderBy(k => k));

        [Fact]
        public void GenerateWritesDatanorm5PerProductGroup_AndDatanorm4()
        {
            var form = Start();
            string folder = Generate(form, out string[] errors);
            Assert.Empty(errors);
            Assert.Equal("Fertig!: Es wurden 62 Artikelsätze geschrieben.", UiDriver.Dialogs.Last());
            Assert.Equal(new[] { "DATANORM.001", "DATANORM.002", "DATANORM.RAB", "DATANORM.WRG", "DATPREIS.001" },
                Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f));
            // With the default options there is one DATANORM file per product group, 18 A records
            // for Fensterbänke and 44 for Rollläden: 62 in all, as the message says.
            foreach (var (file, group, wareGroup, count) in new[] { ("DATANORM.001", "Fensterbänke", "WAGR01", 18), ("DATANORM.002", "Rollläden", "WAGR02", 44) })
            {
                var records = Records(folder, file);
                Assert.Equal(group, records[0][5]);
                Assert.Equal("ADEGTV", Kinds(records));
                Assert.Equal(count, records.Count(r => r[0] == "A"));
                Assert.Equal(new[] { wareGroup }, records.Where(r => r[0] == "A").Select(r => r[11]).Distinct());
                Assert.Equal(new[] { "1", "2" }, records.Where(r => r[0] == "T").Select(r => r[3]).Distinct().OrderBy(t => t));
            }
            Assert.Equal(4, Records(folder, "DATANORM.RAB").Count(r => r[0] == "R"));
            Assert.Equal(new[] { "", "WAGR01", "WAGR02", "WAGR03" }, Records(folder, "DATANORM.WRG").Where(r => r[0] == "S").Select(r => r[2]));
            var prices = Records(folder, "DATPREIS.001").Where(r => r[0] == "P").ToArray();
            // Datanorm 5 price dates are yyyyMMdd; the Datanorm 4 dates below are ddMMyyyy.
            Assert.Equal(new[] { "20990101", "20990701" }, prices.Select(r => r[12]).Distinct());
            Assert.Equal("3340", prices.Single(r => r[1] == "FBALU0001000000")[4]);

            // Switches to Datanorm 4 in a single file, with all groups in DATANORM.001.
            UiDriver.Control<RadioButton>(form, "rdbVer4").Checked = true;
            UiDriver.Control<CheckBox>(form, "chkSeparateGroups").Checked = false;
            folder = Generate(form, out errors);
            Assert.Empty(errors);
            Assert.Equal("Fertig!: Es wurden 62 Artikelsätze geschrieben.", UiDriver.Dialogs.Last());
            var articles = Records(folder, "DATANORM.001");
            Assert.Equal("ABDETV", Kinds(articles));
            for (int i = 0; i < articles.Length; i++)
                if (articles[i][0] == "A") Assert.Equal("B " + articles[i][2], articles[i + 1][0] + " " + articles[i + 1][2]);
            Assert.All(articles.Where(r => r[0] == "T"), r => Assert.Equal(11, r.Length));
            Assert.Contains(articles, r => r[0] == "E" && r[4] == "01" && r[7] == "02");
            var changes = Records(folder, "DATPREIS.001");
            Assert.Equal(new[] { "01012099", "01072099" }, changes.Where(r => r[0] == "C").Select(r => r[3]));
            Assert.All(changes.Where(r => r[0] == "P"), r => Assert.Equal(new[] { "P", "A" }, r.Take(2)));
            Assert.Contains(changes, r => r[0] == "P" && r.Length == 30 && r[2] == "FBALU0001000000" && r[4] == "3340");
        }

        [Fact]
        public void ClosingAfterAChangeAsks_YesSaves_NoCloses_CancelStays()
        {
            var form = Start();
            Node(form, "Fensterbank Kunststoff").Checked = true;
            // Cancel keeps the form open; Yes followed by Cancel in the save dialog keeps it open
            // too.
            UiDriver.AnswerMessage(DialogResult.Cancel);
            form.Close();
            Assert.True(form.Visible);
            Assert.StartsWith("Auswahl geändert: Die Auswahl wurde geändert.", UiDriver.Dialogs.Single());

            UiDriver.AnswerMessage(DialogResult.Yes);
            UiDriver.AnswerDialog("Cancel");
            form.Close();
            Assert.True(form.Visible);

            string file = Path.Combine(NewFolder(), "auswahl.xml");
            UiDriver.Field<SaveFileDialog>(form, "saveFileDialog1").FileName = file;
            // Yes followed by Save writes the file and closes the form.
            UiDriver.AnswerMessage(DialogResult.Yes);
            UiDriver.AnswerDialog("Save");
            form.Close();
            Assert.False(form.Visible);
            Assert.Contains("Fensterbank Kunststoff=True", Rows(ReadSelection(file).Tables["DNSTAND"]));

            form = Start();
            Node(form, "Fensterbank Kunststoff").Checked = true;
            UiDriver.AnswerMessage(DialogResult.No);
            form.Close();
            Assert.False(form.Visible);
            // Dialogs was not reset, so it counts three questions, two save dialogs and the
            // question of the second form: 6.
            Assert.Equal(6, UiDriver.Dialogs.Count);
        }
    }
}
