/*
 * Checks DataNormFile and DataNormGenerator by writing real files. Each test opens a DataNormFile
 * in a fresh folder, writes through the public methods or, by reflection, through the non-public
 * Open, WritePriceChange and CreatePriceChangeFile. It then closes the file and compares the lines
 * read back. Every version 5 file ends with an E record counting all its lines, header and trailer
 * included: V, four R and E give "E;6;". Data.Open must run first, because the file and the
 * generator read discount groups, product groups and stands from the stored data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using DalroTo.Common;
using DalroTo.Sales;
using Xunit;

namespace DataNormGenerator.Tests
{
    /// <summary>
    /// The rules the generation job rests on: DATANORM 4 and 5 record layouts (DataNormFile,
    /// DataNormArticle, DataNormText, DataNormReference, DataNormPreis), file splitting, and the
    /// sharing of long texts, dimension texts and references (DataNormGenerator).
    /// </summary>
    public class DataNormFileTests
    {
        /// <summary>
        /// Expected records are joined with this, and Body joins the lines read back with it;
        /// File.ReadAllLines drops the line endings, so comparisons do not depend on how the file
        /// ends its lines.
        /// </summary>
        private const string RL = "\n";

        /// <summary>
        /// xUnit builds a new instance for each test, but Data.Open connects only while no
        /// connection exists, so the data file is read once per run.
        /// </summary>
        public DataNormFileTests()
        {
            Data.Open();
        }

        #region helpers

        /// <summary>
        /// A GUID name gives every test its own folder, so no test sees another's files; the
        /// folders are left in place.
        /// </summary>
        private static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "dnf-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Finds a non-public instance method by name; a wrong name gives a null method and a
        /// NullReferenceException, and an exception inside the method arrives wrapped in a
        /// TargetInvocationException.
        /// </summary>
        private static object Call(DataNormFile file, string method, params object[] args) =>
            typeof(DataNormFile).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(file, args);

        /// <summary>
        /// A DataNormFile of that version opened in a new folder, as the form opens it.
        /// </summary>
        private static DataNormFile Open(int version, out string folder)
        {
            var file = new DataNormFile(version);
            Call(file, "Open", folder = NewFolder());
            return file;
        }

        /// <summary>
        /// Code page 850 is used so that umlauts such as the "ä" in "Fensterbänke" compare as
        /// written in the expectations.
        /// </summary>
        private static string[] Lines(string folder, string name) =>
            File.ReadAllLines(Path.Combine(folder, name), Encoding.GetEncoding(850));

        /// <summary>
        /// The records of the file without its V header line.
        /// </summary>
        private static string Body(string folder, string name) => string.Join(RL, Lines(folder, name).Skip(1));

        /// <summary>
        /// ProductGroup uses Single, so the test fails unless exactly one article group is
        /// described as "Fensterbänke"; the first discount group appears as RG11 and the price 3180
        /// as written in the expected records.
        /// </summary>
        private static DataNormArticle Article(DataNormFile file, string number, string shortText = "Fensterbank Alu 150 x 1000 mm")
        {
            return new DataNormArticle(shortText)
            {
                ArticleNumber = number,
                Price = 3180,
                DiscountGroup = file.DiscountGroups[0],
                ProductGroup = DataNormFile.ArticleGroups.Cast<ValueCatalogEntry>().Single(g => g.Description == "Fensterbänke"),
                VariantCombi = "AL150_1000_9010",
                LongTextName = "L0100000"
            };
        }

        /// <summary>
        /// Fills today's date into the expected header, e.g. {0:yyyyMMdd} gives eight digits for
        /// version 5 and {0:ddMMyy} six for version 4.
        /// </summary>
        private static string Header(string format) => string.Format(format, DateTime.Today);

        #endregion

        [Theory]
        [InlineData(4, "V {0:ddMMyy}(c){0:yyyy} Dorvolia Bauteile GmbH", "Rabattgruppen                      04EUR",
            "R;;RG11;2;1000;1.1 Fensterbänke Aluminium;", "S;;WIL;Dorvolia Bauteile GmbH;;;", "S;;WIL;;WAGR02;Rollläden;", "")]
        [InlineData(5, "V;050;R;{0:yyyyMMdd};EUR;Rabattgruppen;(C){0:yyyy} Dorvolia Bauteile GmbH;", ";Musterweg 1;D;12345;Beispiel;",
            "R;RG11;2;1000;1.1 Fensterbänke Aluminium;", "S;WIL;;Dorvolia Bauteile GmbH;", "S;WIL;WAGR02;Rollläden;", "E;6;")]
        public void OpenWritesDiscountAndProductGroupFilesWithHeaderAndTrailer(int version, string headerStart, string headerEnd,
            string firstDiscountGroup, string company, string productGroup, string trailer)
        {
            // Unlike NewFolder, this path is relative to the working directory, so Open is also
            // exercised with a relative folder.
            string folder = "dnf-" + Guid.NewGuid().ToString("N"); // a relative folder
            Directory.CreateDirectory(folder);
            var file = new DataNormFile(version);
            Call(file, "Open", folder);
            file.Close();

            string[] rab = Lines(folder, "DATANORM.RAB"), wrg = Lines(folder, "DATANORM.WRG");
            Assert.StartsWith(Header(headerStart), rab[0]);
            // In version 4, offset 48 is 1 (V) + 1 (blank) + 6 (ddMMyy) + 40, the start of the
            // second info text.
            Assert.EndsWith(headerEnd, rab[0]);
            // version 4: V, blank, date, info texts of 40, 40 and 35 columns, "04", currency
            if (version == 4) Assert.Equal("Musterweg", rab[0].Substring(48, 9));
            Assert.Equal(firstDiscountGroup, rab[1]);
            Assert.Equal(4, rab.Count(l => l.StartsWith("R;")));
            Assert.Equal(company, wrg[1]);
            Assert.Contains(productGroup, wrg);
            // Version 4 files have no E trailer, so the expectation there is an empty string.
            Assert.Equal(trailer, rab.Last().StartsWith("E;") ? rab.Last() : "");
            // Version 5 WRG holds V, the company S record, three product groups and E, six lines
            // in all.
            Assert.Equal(version == 4 ? "S;;WIL;;WAGR03;Zubehör;" : "E;6;", wrg.Last());
            // Opening and closing without an article leaves no DATANORM.001 behind.
            Assert.False(File.Exists(Path.Combine(folder, "DATANORM.001")));
        }

        [Theory]
        [InlineData(4, "Fensterbank Alu 150 x 1000 mm",
            "A;N;FBALU0001000000;60;Fensterbank Alu 150 x 1000 mm;;1;0;PCE;3180;RG11;WIL;L0100000;" + RL +
            "B;N;FBALU0001000000;;;;0;0;0;;;WAGR01;90;1;;;" + RL +
            "D;N;FBALU0001000000;01;E;DIMTX000;1234567890$1234567890$1234567890$;;;" + RL +
            "D;N;FBALU0001000000;02;E;DIMTX000;1234567890$12$;;;")]
        [InlineData(5, "Fensterbank Alu 150 x 1000 mm\r\nRAL 9010",
            "A;N;FBALU0001000000;Fensterbank Alu 150 x 1000 mm;RAL 9010;PCE;1;1;3180;RG11;WIL;WAGR01;;;;;AL150.1000.9010;;;GFBALU001;;;6;L0100000;90;1;" + RL +
            "D;N;FBALU0001000000;01;E;1234567890$1234567890$1234567890$;DIMTX000;" + RL +
            "D;N;FBALU0001000000;02;E;1234567890$12$;DIMTX000;" + RL +
            "E;5;")]
        public void ArticleRecords_DimensionValuesCutAfterTheLastDollarWithin40(int version, string shortText, string expected)
        {
            var file = Open(version, out string folder);
            var article = Article(file, "FBALU0001000000", shortText);
            article.IsStock = true;
            article.Reference = new DataNormReference { ReferenceNumber = "GFBALU001" };
            article.DimText = new DataNormText("DIMTX000", "Maß", Datanormtexttypen.Dimtext);
            // 47 characters: the first 40 end in "1234567", so the first D record stops at the
            // last dollar within them (33 characters) and the second takes the remaining 14.
            article.DimValues = "1234567890$1234567890$1234567890$1234567890$12$";
            file.WriteArticle(article);
            file.Close();

            // In version 5 the underscores of VariantCombi become dots, and the second line of the
            // short text becomes its own field.
            Assert.Equal(expected, Body(folder, "DATANORM.001"));
        }

        [Theory]
        [InlineData(4,
            "T;N;L0100000;;01;;Zeile 1;02;;Zeile 2;" + RL +
            "T;N;L0100000;;03;;Zeile 3;;;;" + RL +
            "E;N;DIMTX000;;01;;Ausladung: $$$ mm;02;;Länge: $$$$ mm;")]
        [InlineData(5,
            "T;N;L0100000;1;01;Zeile 1;" + RL +
            "T;N;L0100000;1;02;Zeile 2;" + RL +
            "T;N;L0100000;1;03;Zeile 3;" + RL +
            "T;N;DIMTX000;2;01;Ausladung: $$$ mm;" + RL +
            "T;N;DIMTX000;2;02;Länge: $$$$ mm;" + RL +
            "E;7;")]
        public void TextRecords_TwoLinesEachInVersion4_OneLineEachInVersion5_BlankLinesLeftOut(int version, string expected)
        {
            var file = Open(version, out string folder);
            // The blank line is dropped without using up a line number, so "Zeile 3" gets 03; the
            // trailing line break of the dimension text adds no line.
            file.WriteText(new DataNormText("L0100000", "Zeile 1\r\nZeile 2\r\n\r\nZeile 3", Datanormtexttypen.Langtext));
            file.WriteText(new DataNormText("DIMTX000", "Ausladung: $$$ mm\r\nLänge: $$$$ mm\r\n", Datanormtexttypen.Dimtext));
            file.Close();

            Assert.Equal(expected, Body(folder, "DATANORM.001"));
        }

        [Theory]
        [InlineData(4, null)]
        [InlineData(5, "G;N;GFBALU001;01;1A;FBALU;PDF;Datenblatt Alu-Fensterbank;" + RL +
            "G;N;GFBALU001;02;2B;MONTAGEA;PDF;Montageanleitung;" + RL +
            "G;N;GFBALU001;03;3C;LIESMICH;;Hinweise;" + RL + "G;N;GFBALU001;04;4D;PLAN.V2;PDF;Plan;" + RL + "E;6;")]
        public void ReferenceRecords_OnlyInVersion5_NamesUpperCasedSplitAtTheLastDotAndCutToEight(int version, string expected)
        {
            var file = Open(version, out string folder);
            var reference = new DataNormReference { ReferenceNumber = "GFBALU001" };
            reference.AddReference("1A|fbalu.pdf|Datenblatt Alu-Fensterbank");
            reference.AddReference("2B|Montageanleitung.pdf|Montageanleitung");
            reference.AddReference("3C|liesmich|Hinweise");
            reference.AddReference("4D|plan.v2.pdf|Plan");
            file.WriteReference(reference);
            file.Close();

            string article = Path.Combine(folder, "DATANORM.001");
            // A missing file maps to null, so the version 4 case asserts that a reference alone
            // creates no article file.
            Assert.Equal(expected, File.Exists(article) ? Body(folder, "DATANORM.001") : null);
        }

        [Theory]
        [InlineData(4,
            "C;;TERMIN-1;01012099;" + RL +
            "P;A;FBALU0001000001;1;101;0;RG11;;;;;FBALU0001000002;1;102;0;RG11;;;;;FBALU0001000003;1;103;0;RG11;;;;;" + RL +
            "P;A;FBALU0001000004;1;104;0;RG11;;;;;" + ";;;;;;;;;" + ";;;;;;;;;" + RL +
            "C;;TERMIN-1;01072099;" + RL +
            "P;A;FBALU0001000001;1;201;0;RG11;;;;;" + ";;;;;;;;;" + ";;;;;;;;;")]
        [InlineData(5,
            "P;FBALU0001000001;1;1;101;RG11;;;;;;;20990101;" + RL +
            "P;FBALU0001000002;1;1;102;RG11;;;;;;;20990101;" + RL +
            "P;FBALU0001000003;1;1;103;RG11;;;;;;;20990101;" + RL +
            "P;FBALU0001000004;1;1;104;RG11;;;;;;;20990101;" + RL +
            "P;FBALU0001000001;1;1;201;RG11;;;;;;;20990701;" + RL +
            "E;7;")]
        public void PriceChanges_SortedByDateAndNumber_Version4PacksThreeUnderOneDateRecord(int version, string expected)
        {
            var file = Open(version, out string folder);
            var january = new DateTime(2099, 1, 1);
            // The changes are given out of order so that the file's sorting by date, then number,
            // is tested: three January changes fill one version 4 P record, and the fourth goes
            // into a second one padded with empty nine-field slots.
            foreach (var (number, price, date) in new[] { (3, 103, january), (1, 201, january.AddMonths(6)), (4, 104, january),
                (1, 101, january), (2, 102, january) })
                Call(file, "WritePriceChange", Article(file, "FBALU000100000" + number), price, date);
            // The price file is only checked after this call and Close; no DATANORM.001 may appear
            // for price changes.
            Call(file, "CreatePriceChangeFile");
            file.Close();

            Assert.Equal(expected, Body(folder, "DATPREIS.001"));
            Assert.False(File.Exists(Path.Combine(folder, "DATANORM.001")));
        }

        [Fact]
        public void UseNextSuffix_RelabelsAnUnwrittenFile_ElseClosesItAndStartsTheNext()
        {
            var file = Open(5, out string folder);
            // Nothing has been written yet, so the open file 001 is only labelled.
            file.UseNextSuffix("Fensterbänke");
            file.WriteArticle(Article(file, "FBALU0001000000"));
            // File 001 already holds an article, so it is closed and 002 started; the next call
            // finds 002 unwritten and relabels it with the name cut to 40 characters.
            file.UseNextSuffix("Rollläden");
            file.UseNextSuffix("Eine sehr lange Bezeichnung der Warengruppe Zubehör");
            file.WriteArticle(Article(file, "FBALU0001000001"));
            file.Close();

            Assert.Equal(new[] { "DATANORM.001", "DATANORM.002", "DATANORM.RAB", "DATANORM.WRG" },
                Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f));
            string[] first = Lines(folder, "DATANORM.001"), second = Lines(folder, "DATANORM.002");
            Assert.Equal("Fensterbänke", first[0].Split(';')[5]);
            Assert.Equal("Eine sehr lange Bezeichnung der Warengru", second[0].Split(';')[5]);
            Assert.Equal(new[] { "E;3;", "E;3;" }, new[] { first.Last(), second.Last() });
            // Each file holds only V, one A and E, hence "E;3;".
            Assert.Equal(3, first.Length);
        }

        /// <summary>
        /// Generates the stand "Fensterbank Aluminium" as the form does, with and without a maximum
        /// file size: every article file defines each long text, dimension text and reference once,
        /// before the first article that names it; articles with equal texts share them. The last
        /// case takes the stand without product group, with a Datanorm variant ahead of the others
        /// that the stand lacks, and with references only for articles up to 200 mm.
        /// </summary>
        [Theory]
        [InlineData(0, true)]
        [InlineData(3000, true)]
        [InlineData(3000, false)]
        public void GeneratorSharesTextsAndReferencesWithinAFile_AndSplitsOnlyBeforeANewLongText(long splitSize, bool asShipped)
        {
            var file = Open(5, out string folder);
            // A split size of 0 gives a single file (checked below); 3000 forces several.
            var generator = new DataNormGenerator(new TextManager(), file) { FileSplitSize = splitSize };
            DatanormStand stand = new AufrufManager().Cast<DV_Aufruf>().SelectMany(a => a.DatanormStaende.Cast<DatanormStand>())
                .Single(s => s.Description == "Fensterbank Aluminium");
            // m_ItemGroup is private, so it is read and set by reflection in order to clear it for
            // the last case and restore it afterwards.
            FieldInfo itemGroup = typeof(DatanormStand).GetField("m_ItemGroup", BindingFlags.Instance | BindingFlags.NonPublic);
            object group = itemGroup.GetValue(stand);
            // Keeps the original condition of each "EXT" extra value, keyed by object, so the
            // finally block can put it back.
            var references = stand.Aufruf.Akt_Stand().ZusatzWerte.Cast<SB_Zusatz>().Where(z => z.Symbol == "EXT").ToDictionary(z => z, z => z.Auszuwerten);
            DatanormVariante missing = stand.DatanormVarianten.GetNew();
            if (!asShipped)
            {
                itemGroup.SetValue(stand, null);
                // Articles whose combination has "250" at characters 2 to 4 then get no reference,
                // as checked below.
                foreach (SB_Zusatz z in references.Keys) z.Auszuwerten = "T<>\"250\"";
                missing.Symbol = "Z";
                missing.Position = 20;
                missing.Length = 1;
                missing.Factor = 36;
                missing.Values = "_";
                stand.DatanormVarianten.Add(missing);
                stand.DatanormVarianten.Sort();
            }
            try
            {
                Assert.Equal(18, generator.GenerateProductEntries(stand));
            }
            finally
            {
                // Runs even when generation fails, so the generator is closed and the stand is
                // restored for later tests on the same connection.
                generator.Close();
                itemGroup.SetValue(stand, group);
                foreach (var pair in references) pair.Key.Auszuwerten = pair.Value;
                stand.DatanormVarianten.Remove(missing);
            }

            // The pattern "DATANORM.0*" leaves out DATANORM.RAB and DATANORM.WRG; ordering by name
            // puts 001 first.
            var files = Directory.GetFiles(folder, "DATANORM.0*").OrderBy(f => f).Select(Path.GetFileName).ToList();
            Assert.True(splitSize == 0 ? files.Count == 1 : files.Count > 1, string.Join(",", files));
            var longTexts = new HashSet<string>();
            int articles = 0;
            foreach (string name in files)
            {
                string label = name == "DATANORM.001" || !asShipped ? "Artikeldatensätze" : "Fensterbänke";
                // Starts with "" so that an article with an empty reference or long-text field
                // passes the subset check.
                var defined = new List<string> { "" };
                var records = Lines(folder, name).Select(l => l.Split(';')).ToArray();
                Assert.Equal(label, records[0][5]);
                // Each file's first record after the header is a text definition, because files
                // are split only before a new long text.
                Assert.Equal("T", records[1][0]);
                foreach (var r in records)
                {
                    if (r[0] == "T" && r[4] == "01" || r[0] == "G" && r[3] == "01") defined.Add(r[2]);
                    // Field 19 of a version 5 A record is the reference and field 23 the long
                    // text; field 16 below is the variant combination, e.g. "AL150.1000.9010",
                    // whose characters 2 to 4 are "150".
                    if (r[0] == "A") Assert.Subset(new HashSet<string>(defined), new HashSet<string> { r[19], r[23] });
                    if (r[0] == "A") Assert.Equal(asShipped || r[16].Substring(2, 3) != "250", r[19] != "");
                    if (r[0] == "D") Assert.Contains(r[6], defined);
                    if (r[0] == "A") longTexts.Add(r[23]);
                    if (r[0] == "A") articles++;
                }
                // A list equal to its distinct values means no text or reference is defined twice
                // within one file.
                Assert.Equal(defined.Distinct(), defined);
            }
            Assert.Equal(18, articles);
            // The 18 articles share six long texts across all files.
            Assert.Equal(6, longTexts.Count);
        }
    }
}
