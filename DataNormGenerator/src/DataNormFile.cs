/*
 * Writes a product catalogue as a set of Datanorm version 4 or 5 text files: an article file with
 * article, text and dimension records, a discount group file, a product group file and a price
 * change file. The constructor picks the version's record formats and text writer. Open sets the
 * folder, starts DATANORM.001 and writes both group files at once; WriteArticle and WriteText then
 * add records, WritePriceChange collects prices for CreatePriceChangeFile, and UseNextSuffix moves
 * to the next numbered article file. Each file goes through the nested DataNormBaseFile, which
 * writes a header first and a trailer on close.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using DalroTo.Sales;
using DalroTo.Common;

namespace DataNormGenerator
{
    public class DataNormFile
    {
        #region CONSTRUCTION
        /// <summary>
        /// Only versions 4 and 5 are accepted, and exactly one price list must exist, otherwise the
        /// constructor throws. Version 4 writes each article as two records, A and B, from one
        /// format, with the product group in B; version 5 puts all fields in one A record.
        /// Placeholders {0} to {9} follow the argument order in WriteArticle, and each version
        /// leaves out the ones its format lacks.
        /// </summary>
        public DataNormFile(int version)
        {
            if (version < 4 || version > 5) throw new ArgumentOutOfRangeException("version", "Es können nur Datanorm-Dateien der Versionen 4 oder 5 erstellt werden!");
            m_Version = version;
            m_Company = "Dorvolia Bauteile GmbH";
            if (PriceList.StaticManager().Count != 1) throw new ApplicationException("Es wird nur eine Preisliste erwartet!");
            m_PriceList = PriceList.StaticManager()[0];
            m_Currency = "EUR";
            m_DiscountGroups = new DiscountGroupManager("RGR");
            if (m_Version == 4)
            {
                m_WriteText = WriteTextDN4;
                m_ArticleFormat = "A;N;{0};60;{1};{2};1;0;PCE;{3};{4};WIL;{8};\r\n"
                    + "B;N;{0};;;;0;0;0;;;{5};90;1;;;"
                    ;
                m_DimTextFormat = "D;N;{0};{1:D2};E;{3};{2};;;";
            }
            if (m_Version == 5)
            {
                m_WriteText = WriteTextDN5;
                m_ArticleFormat = "A;N;{0};{1};{2};PCE;1;1;{3};{4};WIL;{5};;;;;{6};;;{7};;;6;{8};90;{9};";
                m_DimTextFormat = "D;N;{0};{1:D2};E;{2};{3};";
            }
            m_PriceChanges = new List<DataNormPreis>();
        }
        #endregion

        #region AUFGABEN

        #region Warengruppen
        /// <summary>
        /// The sort number is padded to two digits, so SortNr 7 gives WAGR07.
        /// </summary>
        private static string WareGroupId(ValueCatalogEntry articleGroup)
        {
            return string.Format("WAGR{0:d2}", articleGroup.SortNr);
        }

        /// <summary>
        /// The first line carries the company name, then one line per product group in
        /// ArticleGroups order; the version 4 formats have an extra empty field after the record
        /// type.
        /// </summary>
        private void CreateWareGroupFile(string filename)
        {
            DataNormBaseFile of = new DataNormBaseFile(m_Folder, filename, 'S', m_Currency, m_Version);
            of.WriteLine(m_Version == 4 ? "S;;WIL;{0};;;" : "S;WIL;;{0};", m_Company);
            string format = m_Version == 4 ? "S;;WIL;;{0};{1};" : "S;WIL;{0};{1};";
            foreach (ValueCatalogEntry articleGroup in ArticleGroups)
            {
                of.WriteLine(format, WareGroupId(articleGroup), articleGroup.Description);
            }
            of.Close();
        }
        #endregion

        #region Preisänderungen
        [CLSCompliant(false)]
        private void WritePriceChanges(DataNormBaseFile pch, List<DataNormPreis> values)
        {
            if (values.Count == 0) return;
            string s = "P;A;";
            for (int j = 0; j < 3; j++)
            {
                s += (j < values.Count) ?
                    string.Format("{0};1;{1};0;{2};;;;;",
                        values[j].ArticleNumber,
                        values[j].Price,
                        DiscountGroupId(values[j].DiscountGroup)
                    )
                    : ";;;;;;;;;";
            }
            pch.WriteLine(s);
            values.Clear();
        }

        [CLSCompliant(false)]
        internal void CreatePriceChangeFile()
        {
            if (m_PriceChanges.Count == 0) return;
            m_PriceChanges.Sort();
            DateTime lastDate = DateTime.MinValue;
            DataNormBaseFile pch = new DataNormBaseFile(m_Folder, "DATPREIS.001", 'P', m_Currency, m_Version);
            List<DataNormPreis> values = new List<DataNormPreis>();
            foreach (DataNormPreis dp in m_PriceChanges)
            {
                if (m_Version == 4)
                {
                    if (lastDate != dp.ValidFrom)
                    {
                        WritePriceChanges(pch, values);
                        pch.WriteLine("C;;TERMIN-1;{0:ddMMyyyy};", dp.ValidFrom);
                        lastDate = dp.ValidFrom;
                    }
                    values.Add(dp);
                    if (values.Count == 3) WritePriceChanges(pch, values);
                }
                else
                {
                    pch.WriteLine("P;{0};1;1;{1};{2};;;;;;;{3:yyyyMMdd};",
                        dp.ArticleNumber,
                        dp.Price,
                        DiscountGroupId(dp.DiscountGroup),
                        dp.ValidFrom
                    );
                }
            }
            // Writes the last group of fewer than three prices.
            if (m_Version == 4) WritePriceChanges(pch, values);
            m_PriceChanges.Clear();
            pch.Close();
        }
        #endregion

        #region Rabattgruppen
        /// <summary>
        /// Main group and subgroup each become one character from 0-9 and A-Z, so main group 1 with
        /// subgroup 10 gives RG1A; only values 0 to 35 can be mapped.
        /// </summary>
        private static string DiscountGroupId(DiscountGroup discountGroup)
        {
            const string chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            return "RG" +
                chars[discountGroup.Hauptgruppe] +
                chars[discountGroup.Untergruppe];
        }

        [CLSCompliant(false)]
        private void CreateDiscountGroupFile(string filename)
        {
            DataNormBaseFile of = new DataNormBaseFile(m_Folder, filename, 'R', m_Currency, m_Version);
            string format = m_Version == 4 ? "R;;{0};2;1000;{1};" : "R;{0};2;1000;{1};";
            foreach (DiscountGroup discountGroup in m_DiscountGroups)
            {
                of.WriteLine(format, DiscountGroupId(discountGroup), discountGroup.Bezeichnung);
            }
            of.Close();
        }
        #endregion

        #region Texte
        private delegate void WriteTextDel(DataNormText text);
        /// <summary>
        /// Set once in the constructor to the writer for the chosen version.
        /// </summary>
        private readonly WriteTextDel m_WriteText;

        [CLSCompliant(false)]
        public void WriteText(DataNormText text)
        {
            if (string.IsNullOrEmpty(text.Text)) return;
            m_WriteText?.Invoke(text);
        }

        /// <summary>
        /// The outer Format fixes the text name and the type letter, E for Dimtext and T otherwise,
        /// and turns the doubled braces into placeholders for the inner WriteLine. Blank lines are
        /// dropped, then lines go out in numbered pairs: three lines give (01, first, 02, second)
        /// and (03, third) with empty second fields, since D2 does not apply to the empty string.
        /// </summary>
        private void WriteTextDN4(DataNormText text)
        {
            string format = string.Format(
                    "{1};N;{0};;{{0:D2}};;{{1}};{{2:D2}};;{{3}};",
                    text.Name,
                    (text.Typ == Datanormtexttypen.Dimtext) ? "E" : "T"
            );
            string[] s = text.Text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            for (int j = 0; j < s.Length - 1; j += 2)
            {
                m_ArticleFile.WriteLine(format, j + 1, s[j], j + 2, s[j + 1]);
            }
            if ((s.Length & 1) == 1)
            {
                m_ArticleFile.WriteLine(format, s.Length, s[s.Length - 1], string.Empty, string.Empty);
            }
        }

        private void WriteTextDN5(DataNormText text)
        {
            int i = 1;
            string format = string.Format(
                    "T;N;{0};{1};{{0:D2}};{{1}};",
                    text.Name,
                    (text.Typ == Datanormtexttypen.Dimtext) ? "2" : "1"
            );
            foreach (string s in text.Text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                m_ArticleFile.WriteLine(format, i++, s);
            }
        }
        #endregion
        #region Artikel

        private readonly string m_ArticleFormat;
        private readonly string m_DimTextFormat;

        [CLSCompliant(false)]
        public void WriteArticle(DataNormArticle article)
        {
            m_ArticleFile.WriteLine(
                m_ArticleFormat,
                article.ArticleNumber,
                article.ShortTextLine(0),
                article.ShortTextLine(1),
                article.Price,
                DiscountGroupId(article.DiscountGroup),
                WareGroupId(article.ProductGroup),
                article.VariantCombi.Replace('_', '.'),
                article.ReferenceName,
                article.LongTextName,
                article.IsStock ? 1 : 2
            );
            int i = 1;
            if (article.DimText != null)
            {
                string values = article.DimValues;
                while (values.Length > 0)
                {
                    // Each chunk is at most 40 characters and ends just after the last '$' inside
                    // that window, or at the window end if there is none. For example, "A$BB$C"
                    // gives the chunks "A$BB$" and "C".
                    int length = 40;
                    if (!(length < values.Length)) length = values.Length;
                    int l = values.LastIndexOf('$', length - 1, length) + 1;
                    if (l == 0) l = length;
                    m_ArticleFile.WriteLine(
                        m_DimTextFormat,
                        article.ArticleNumber,
                        i,
                        values.Substring(0, l),
                        article.DimText.Name);
                    values = values.Remove(0, l);
                    i++;
                }
            }
        }
        #endregion

        #region Referenzen
        [CLSCompliant(false)]
        [Obsolete("Warum soll man die Referenzen unabhängig von den Artikeln schreiben?" +
              "\r\nWenn das wirklich so sein soll, müssen die Referenzen eine eindeutige Id haben")]
        public void WriteReference(DataNormReference reference)
        {
            if (m_Version < 5) return;
            for (int j = 0; j < reference.Count; j++)
            {
                m_ArticleFile.WriteLine(reference.GetEntry(j));
            }
        }
        #endregion

        #region Preisänderungen
        [CLSCompliant(false)]
        internal void WritePriceChange(DataNormArticle article, int newPrice, DateTime validFrom)
        {
            m_PriceChanges.Add(new DataNormPreis(
                    article.ArticleNumber,
                    newPrice,
                    article.DiscountGroup,
                    validFrom));
        }
        #endregion

        #region Datei
        [CLSCompliant(false)]
        internal void Open(string folder)
        {
            if (m_ArticleFile != null) m_ArticleFile.Close();
            m_Folder = folder;
            m_ArticleFile = new DataNormBaseFile(m_Folder, "DATANORM.001", 'A', m_Currency, m_Version);
            // Matches the .001 ending, so UseNextSuffix continues with .002.
            m_Suffix = 1;
            CreateDiscountGroupFile("DATANORM.RAB");
            CreateWareGroupFile("DATANORM.WRG");
        }

        /// <summary>
        /// A second call does nothing, since the field is null after the first.
        /// </summary>
        public void Close()
        {
            if (m_ArticleFile != null) m_ArticleFile.Close();
            m_ArticleFile = null;
        }
        #endregion
        #endregion

        #region DATEN
        private readonly List<DataNormPreis> m_PriceChanges;
        private readonly string m_Currency;
        private readonly string m_Company;
        private readonly PriceList m_PriceList;
        private readonly DiscountGroupManager m_DiscountGroups;
        /// <summary>
        /// Static, so all instances share the product group catalog loaded on first use.
        /// </summary>
        private static ValueCatalog s_ArticleGroups;
        private DataNormBaseFile m_ArticleFile;
        private int m_Suffix;
        private string m_Folder;
        private readonly int m_Version;
        #endregion

        #region Properties
        [CLSCompliant(false)]
        public DiscountGroupManager DiscountGroups
        {
            get { return m_DiscountGroups; }
        }
        [CLSCompliant(false)]
        public static ValueCatalog ArticleGroups
        {
            get
            {
                if (s_ArticleGroups == null) s_ArticleGroups = new ValueCatalog("Datanormgruppen");
                return s_ArticleGroups;
            }
        }
        [CLSCompliant(false)]
        public PriceList Pricelist
        {
            get { return m_PriceList; }
        }

        [CLSCompliant(false)]
        public void UseNextSuffix(string contents)
        {
            if (m_ArticleFile == null) return;
            if (m_ArticleFile.Lines == 0)
            {
                m_ArticleFile.Contents = contents;
            }
            else
            {
                Close();
                m_ArticleFile = new DataNormBaseFile(m_Folder, string.Format("DATANORM.{0:D3}", ++m_Suffix), 'A', m_Currency, m_Version, contents);
            }
        }

        [CLSCompliant(false)]
        public long Position
        {
            get { return m_ArticleFile.Position; }
        }
        #endregion

        #region Datanorm
        /// <summary>
        /// Wraps one output file: the header is built in the constructor, but the file is created
        /// only on the first WriteLine, so Contents can still change until then. Close writes the
        /// version 5 trailer with the line count.
        /// </summary>
        private class DataNormBaseFile
        {
            #region Konstanten
            /// <summary>
            /// Single braces are filled at construction with type, date and currency; the doubled
            /// {{0}} survives as the placeholder for the contents text written on opening, and
            /// version 4 pads it left-aligned to 35 characters.
            /// </summary>
            private const string HEADER_V4 = "V {1:ddMMyy}(c){1:yyyy} Dorvolia Bauteile GmbH          Musterweg 1, D-12345 Beispiel           {{0,-35}}04{2}";
            private const string HEADER_V5 = "V;050;{0};{1:yyyyMMdd};{2};{{0}};(C){1:yyyy} Dorvolia Bauteile GmbH;;Dorvolia Bauteile GmbH;;;Musterweg 1;D;12345;Beispiel;";
            private const string END_V4 = "";
            private const string END_V5 = "E;{0};";
            #endregion

            #region Konstruktion
            public DataNormBaseFile(string folder, string fileName, char type, string currency, int version)
                : this(folder, fileName, type, currency, version, string.Empty)
            {
            }

            public DataNormBaseFile(string folder, string fileName, char type, string currency, int version, string contents)
            {
                m_Filename = Path.Combine(folder, fileName);
                // Longer contents texts are cut to 35 characters for version 4 and 40 for version
                // 5.
                m_MaxContentsLength = version == 4 ? 35 : 40;
                if (string.IsNullOrEmpty(contents))
                {
                    // Type Q, or any unlisted type, leaves the contents text null.
                    switch (type)
                    {
                        case 'A': m_Contents = "Artikeldatensätze"; break;
                        case 'S': m_Contents = "Warengruppen"; break;
                        case 'R': m_Contents = "Rabattgruppen"; break;
                        case 'P': m_Contents = "Preisänderungssätze"; break;
                        case 'Q': break;
                    }
                }
                else Contents = contents;
                string format = version == 4 ? HEADER_V4 : HEADER_V5;
                m_EndLineFormat = version == 4 ? END_V4 : END_V5;
                m_HeaderFormat = string.Format(format, type, DateTime.Now, currency);
                m_Lines = 0;
            }
            #endregion

            #region Methods
            public void WriteLine(string text)
            {
                m_Lines++;
                OutputFile.WriteLine(text);
            }

            public void WriteLine(string format, params object[] args)
            {
                m_Lines++;
                OutputFile.WriteLine(format, args);
            }
            #endregion

            #region Properties
            private StreamWriter m_Outputfile;
            private StreamWriter OutputFile
            {
                get
                {
                    // The first access creates or overwrites the file in code page 850 and writes
                    // the header line before any record.
                    if (m_Outputfile != null) return m_Outputfile;
                    m_Outputfile = new StreamWriter(m_Filename, false, Encoding.GetEncoding(850));
                    m_Outputfile.WriteLine(m_HeaderFormat, m_Contents);
                    m_Lines = 3;
                    return m_Outputfile;
                }
            }

            private int m_Lines;

            public string Contents
            {
                set
                {
                    // Once the header is written the contents text can't change, so the setter
                    // throws.
                    if (m_Outputfile != null) throw new InvalidOperationException("Änderung des Inhalts nur bei neuen Dateien!");
                    m_Contents = value.Length > m_MaxContentsLength ?
                        value.Substring(0, m_MaxContentsLength)
                        : value;
                }
            }

            public void Close()
            {
                if (m_Outputfile == null) return;
                // Version 4 has no trailer, since its end format is empty.
                if (!string.IsNullOrEmpty(m_EndLineFormat))
                {
                    m_Outputfile.WriteLine(m_EndLineFormat, m_Lines);
                }
                m_Outputfile.Flush();
                m_Outputfile.Close();
                m_Outputfile.Dispose();
                m_Outputfile = null;
                // After Close, a later WriteLine would recreate the file from scratch with a new
                // header.
                m_Lines = 0;
            }

            public long Position
            {
                get
                {
                    return (m_Outputfile == null) ? 0 : m_Outputfile.BaseStream.Position;
                }
            }
            /// <summary>
            /// Zero until the first line is written, which UseNextSuffix uses to tell whether the
            /// file is still empty.
            /// </summary>
            public int Lines
            {
                get { return m_Lines; }
            }
            #endregion

            #region Statische Daten
            private readonly string m_Filename;
            private readonly int m_MaxContentsLength;
            private string m_Contents;
            private readonly string m_HeaderFormat;
            private readonly string m_EndLineFormat;
            #endregion
        }
        #endregion
    }
}
