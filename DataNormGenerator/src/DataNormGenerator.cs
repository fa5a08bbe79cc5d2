/*
 * Turns each valid Datanorm stand into Datanorm article records. GenerateProductEntries picks the
 * stand's German texts and matches the requested Datanorm variants to the stand's own variants.
 * GenerateVariantEntries then walks each combination the stand enumerates and writes any long
 * text, dimension text and reference that the current output file lacks before writing the article
 * and its later price changes. The caches of written texts and references are shared across
 * combinations and are emptied by UseNextSuffix when output moves to a new file. Errors go to
 * ERRORS.TXT, which stays open until Close, the call that finishes the price-change file.
 */
#region Imports

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;
using DalroTo.Common;
using DalroTo.Sales;
using Dorvolia.BusinessLogic.Base;

#endregion

namespace DataNormGenerator
{
    public class DataNormGenerator
    {
        /// <summary>
        /// Output position beyond which a new file suffix is started before the next new long text;
        /// 0 or less turns splitting off.
        /// </summary>
        private long m_FileSplitSize;
        private readonly DataNormFile m_DNfile;
        private readonly TextManager m_Texte;
        private Text m_Langtext;
        private Text m_Kurztext;
        private Text m_Dimtext;
        /// <summary>
        /// Symbols of the variants that make up the long text; their order sets the digit order in
        /// LangTextNummer.
        /// </summary>
        private string[] m_LangTextSymbole;
        private SB_Stand m_Stand;
        private readonly List<SB_Zusatz> m_ReferenceList;
        private DatanormStand m_DNstand;
        /// <summary>
        /// Stand variants ordered like the Datanorm variants they match; slots with no match hold
        /// placeholder Variante objects.
        /// </summary>
        private List<Variante> m_Varianten;
        /// <summary>
        /// Keyed by the symbol of the matched stand variant.
        /// </summary>
        private Dictionary<string,DatanormVariante> m_DatanormVarianten;
        /// <summary>
        /// Stand variants without a Datanorm counterpart; their values are derived from each
        /// combination.
        /// </summary>
        private List<Variante> m_FehlendeVarianten;
        /// <summary>
        /// Dimension texts already written to the current file, searched by content.
        /// </summary>
        private readonly List<DataNormText> m_DimTextList;
        /// <summary>
        /// Running number for dimension text names; neither UseNextSuffix nor a new stand resets
        /// it.
        /// </summary>
        private int m_DimTextNr;
        /// <summary>
        /// Long text numbers already written to the current file.
        /// </summary>
        private readonly List<string> m_DatanormLangTexte;
        /// <summary>
        /// References written to the current file, keyed by their joined file names.
        /// </summary>
        private readonly Dictionary<string, DataNormReference> m_References;
        private int m_ReferenceNumber;
        /// <summary>
        /// When set, only articles of this product group are written.
        /// </summary>
        private ValueCatalogEntry m_ArticleGroup;
        /// <summary>
        /// Counts GenerateVariantEntries calls on this instance, so each stand gets its own long
        /// text prefix.
        /// </summary>
        private int m_StandLfd;
        private List<DateTime> m_Dates;

        private readonly PriceList m_PriceList;
        private readonly DateTime m_Date;
        private readonly TextWriter m_ErrorLog;


        public DataNormGenerator(TextManager texte, DataNormFile dnFile)
        {
            if (dnFile == null) throw new ArgumentNullException("dnFile");
            if (texte == null) throw new ArgumentNullException("texte");
            

            m_Date = DateTime.Today;
            m_DNfile = dnFile;
            m_PriceList = dnFile.Pricelist;
            m_Texte = texte;
            m_ArticleGroup = null;
            m_DimTextList = new List<DataNormText>();
            m_DimTextNr = 0;
            m_FileSplitSize = 0;
            m_DatanormLangTexte=new List<string>();
            m_References = new Dictionary<string, DataNormReference>();
            m_ReferenceNumber = 0;
            m_ReferenceList = new List<SB_Zusatz>();
            m_StandLfd = 0;
            // Opened for appending, so earlier runs stay in the log; Close closes it.
            m_ErrorLog = new StreamWriter("ERRORS.TXT", true);
            m_ErrorLog.WriteLine("---Prüflaufstart:" + DateTime.Now.ToString("G"));
        }

        public long FileSplitSize
        {
            get { return m_FileSplitSize; }
            set { m_FileSplitSize = value; }
        }

        /// <summary>
        /// Returns the number of articles written, and 0 when the status is not valid, there is no
        /// current stand, Kurztext or Langtext is missing, or a variant length does not match.
        /// </summary>
        public int GenerateProductEntries(DatanormStand dnStand)
        {
            int generated = 0;
            if (dnStand.Status!=DNStandStatus.valid) return 0;
            m_DNstand = dnStand;

            m_Stand = dnStand.Aufruf.Akt_Stand();
            m_ReferenceList.Clear();
            m_DatanormLangTexte.Clear();

            if (m_Stand == null) return 0;

            // Change dates start tomorrow, so today's price is the base and only later changes
            // become price change records.
            m_Dates = m_Stand.Preise(m_PriceList).GetChangeDates(m_Date.AddDays(1));

            //Verweiszusätze ermitteln
            foreach (SB_Zusatz zusatz in m_Stand.ZusatzWerte)
            {
                if (zusatz.Symbol == "EXT") m_ReferenceList.Add(zusatz);
            }

            m_Langtext = m_Kurztext = m_Dimtext = null;
            //Text ermitteln
            foreach (Text text in m_Texte)
            {
                // Only German texts of this stand count; if several share a type, the last one
                // wins.
                if (text.SB_Stand.Bezeichnung != m_Stand.Bezeichnung) continue;
                if (text.Language.CultureName != "de") continue;
                if (text.TextTyp.Bezeichnung == TextTyp.LANGTEXT) m_Langtext = text;
                if (text.TextTyp.Bezeichnung == "Kurztext") m_Kurztext = text;
                if (text.TextTyp.Bezeichnung == TextTyp.DIMTEXT) m_Dimtext = text;
            }
            // The dimension text is optional; the other two are required.
            if (m_Kurztext == null || m_Langtext == null) return 0;

            m_LangTextSymbole = m_Langtext.TextDetails.GetSymbols().Split(',');
            m_References.Clear();
            m_ReferenceNumber = 0;
            m_ArticleGroup = dnStand.ItemGroup;

            //Varianten ermitteln
            m_Varianten = new List<Variante>(m_DNstand.DatanormVarianten.Count);
            // One placeholder per stand variant, so that index i can be overwritten below.
            for (int i = 0; i < m_Stand.Varianten.Count; i++) m_Varianten.Add(new Variante());

            m_DatanormVarianten = new Dictionary<string, DatanormVariante>();
            //Prüfen ob alle geforderten Datanorm-Varianten im Stand enthalten sind
            for(int i = 0; i < m_DNstand.DatanormVarianten.Count; i++)
            {
                DatanormVariante datanormVariante = m_DNstand.DatanormVarianten[i];
                bool bFound = false;
                for (int j = 0; j < m_Stand.Varianten.Count; j++)
                {
                    Variante v = m_Stand.Varianten[j];
                    // Matching uses position and length, not the symbol.
                    if(v.Position == datanormVariante.Position && v.Laenge == datanormVariante.Length)
                    {
                        m_Varianten[i] = v;
                        m_DatanormVarianten.Add(v.Symbol, datanormVariante);
                        bFound = true;
                        break;
                    }
                }
                if(bFound == false)
                {
                    // Fallback by symbol: a same-symbol variant with another length aborts the
                    // stand, otherwise the placeholder stays.
                    Variante v = m_Stand.Varianten[datanormVariante.Symbol];
                    if (v != null && v.Laenge != datanormVariante.Length) return 0;
                }
            }
            //Prüfen ob alle im Stand geforderten Varianten im Datanorm-Stand enthalten sind
            m_FehlendeVarianten = new List<Variante>();
            foreach (Variante v in m_Stand.Varianten)
            {
                if (!m_DatanormVarianten.ContainsKey(v.Symbol))
                {
                    m_FehlendeVarianten.Add(v);
                    //Einen Platzhalter aus der Liste entfernen, da dies eine Zusatzvariante ist; der
                    //Platzhalter einer im Stand fehlenden Datanorm-Variante bleibt sonst stehen
                    m_Varianten.RemoveAt(m_Varianten.FindLastIndex(p => p.Symbol == null));
                }
            }

            try
            {
                // The count is added only on success, so a failure returns 0 even if some articles
                // were already written.
                generated += GenerateVariantEntries();
            }
            catch (Exception ee)
            {
                m_ErrorLog.WriteLine("Der Fehler \"" + ee.Message + "\" ist in");
                m_ErrorLog.WriteLine(ee.StackTrace);
                m_ErrorLog.WriteLine("Aufgetreten (dnStand:\"" + dnStand.Description + "\"");
                m_ErrorLog.Flush();
            }

            m_ArticleGroup = null;
            return generated;
        }
        /// <summary>
        /// Builds a mixed-radix number from the long-text variants' value indexes, so combinations
        /// that differ only in other variants share one long text. Example: A with 3 values at
        /// index 2, then B with 4 values at index 1: 0*3+2 = 2, then 2*4+1 = 9.
        /// </summary>
        private int LangTextNummer(Hashtable ht)
        {
            int nummer = 0;
            //Generinung POS in Abhängigkeit der Langtextvarianten
            foreach (string  t in m_LangTextSymbole)
            {
                // Symbols that are not Datanorm variants add no digit.
                if (!m_DatanormVarianten.ContainsKey(t)) continue;
                DatanormVariante v = m_DatanormVarianten[t];
                nummer = nummer * v.ValueCount + v.IndexOf(ht[t].ToString());
            }
            
            return nummer;
        }
        /// <summary>
        /// Writes one article per matching combination and returns how many were written; skipped
        /// product groups are not counted.
        /// </summary>
        private int GenerateVariantEntries()
        {
            int generated = 0;
            var varCombinationLists = new List<List<VariantenWert>>();
            foreach (Variante v in m_Varianten)
            {
                var varValuesList = new List<VariantenWert>(v.VariantenWerte.Count);
                if (!m_DatanormVarianten.ContainsKey(v.Symbol))
                {
                    Console.Write(v.Symbol);
                }
                // Only the values selected in the Datanorm variant take part in the combinations.
                string[] datanormVariantenWerte = m_DatanormVarianten[v.Symbol].SelectedValues.Split(',');

                foreach (string s in datanormVariantenWerte) varValuesList.Add(v.FindeVariantenWert(s));

                varCombinationLists.Add(varValuesList);
            }

            // The enumerator and the evaluator receive the same table, so formulas see the current
            // combination's values.
            var ht = new Hashtable();
            var formelEvaluator = new FormelEvaluator(ht);
            // One article object is reused; every field it writes is reassigned for each
            // combination.
            var articleDummy = new DataNormArticle("1\r\n2");
            // "L" plus a two-character counter gives three characters, which with the
            // five-character long text number fills the eight-character name limit of
            // DataNormText; PadLeft never shortens, so longer encodings exceed it.
            string standDescription = "L" + (++m_StandLfd).IntToDatanorm("0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ").PadLeft(2, '0');

            

            //Artikel für KüPro mit Preis und Zusatz für Langtext

            foreach (string varCombination in m_Stand.GetEnumerator(m_Varianten, varCombinationLists, ht, SalesDepartment.Verkauf))
            {
                //Werte für fehlende Variabtlen aus Ursprungsvariable setzen
                foreach (Variante va in m_FehlendeVarianten) va.AddFormelWerte(va.FindeVariantenWert(varCombination), ht);
                
                //Zusatzwerte berechnen bzw. einblenden
                m_Stand.AddZusatzwerte(ht);

                // 40 matches the line length DataNormText accepts.
                articleDummy.ShortDescription = m_Kurztext.GetText(ht, 40);
                if (m_Dimtext != null) articleDummy.DimValues = m_Dimtext.GetText(ht, 40, OutputTypes.Datenbank);
                // Stock article only when PRZ exists and is below 4.
                articleDummy.IsStock = ht.ContainsKey("PRZ") && System.Convert.ToInt32(ht["PRZ"]) < 4;
                articleDummy.ArticleNumber = m_DNstand.ArtikelNummer(m_DNstand.VariantenZurKombiNummer(varCombination));
                articleDummy.VariantCombi = varCombination;                

                try
                {
                    // A DataException sets the price to -1, which also skips the price change
                    // records below.
                    articleDummy.Price = System.Convert.ToInt32(m_PriceList.PeriodDivisor * m_Stand.GetSinglePriceForDate(1, formelEvaluator, m_PriceList, m_Date));
                }
                catch (DataException de)
                {
                    articleDummy.Price = -1;
                    m_ErrorLog.WriteLine(de.Message);
                    m_ErrorLog.Flush();
                }

                
                // Without RGR the first discount group is used.
                articleDummy.DiscountGroup = ht.ContainsKey("RGR") ? m_DNfile.DiscountGroups.GetDiscountGroup(ht["RGR"].ToString()) : m_DNfile.DiscountGroups[0];

                articleDummy.ProductGroup = null;
                if (ht.ContainsKey("DGR"))
                {
                    string dgrOID = ht["DGR"].ToString();
                    // The last entry with a matching OID wins; with no match the group stays null.
                    foreach (ValueCatalogEntry entry in DataNormFile.ArticleGroups)
                    {
                        if (entry.OID == dgrOID) articleDummy.ProductGroup = entry;
                    }
                }
                else
                {
                    articleDummy.ProductGroup = DataNormFile.ArticleGroups[0];
                }

                //Falls produktgruppengenie, Artikel ausgeben, sonst überspringen
                if (m_ArticleGroup != null && !m_ArticleGroup.Equals(articleDummy.ProductGroup))
                {
                    // generated does not grow while skipping, so whenever it is a multiple of 200,
                    // including 0, every skipped combination calls DoEvents.
                    if (generated % 200 == 0) Application.DoEvents();
                    continue;
                }
                //Langtext der richtigen varianten hinzufügen und bei bedbarf in Datanormdatei schreiben
                string langTextNumber = LangTextNummer(ht).IntToDatanorm(m_DNstand.EncodingChars).PadLeft(5, '0');
                articleDummy.LongTextName = standDescription + langTextNumber;
                
                if(!m_DatanormLangTexte.Contains(langTextNumber))
                {
                    // The split is checked only when a new long text is due; switching empties the
                    // caches, so this text goes into the new file.
                    if (m_FileSplitSize > 0 && Position() > m_FileSplitSize)
                    {
                        UseNextSuffix(m_ArticleGroup?.Description);
                    }
                    m_DNfile.WriteText(new DataNormText(articleDummy.LongTextName, m_Langtext.GetText(ht, 40),Datanormtexttypen.Langtext));
                    m_DatanormLangTexte.Add(langTextNumber);
                }


                //Verweise ermitteln
                articleDummy.Reference = null;
                var reference = new DataNormReference();
                foreach (SB_Zusatz re in m_ReferenceList)
                {
                    // Each EXT value whose condition holds adds its formula result, which must
                    // have the form "type|name|description" or AddReference throws.
                    if (formelEvaluator.Formelauswerten(re.Auszuwerten)) reference.AddReference(formelEvaluator.ParseValue(re.Formel));
                }
                //Verweis angefügt, in die Datanormdatei schreiben, sofern noch nicht vorhanden
                if (reference.Count > 0)
                {
                    // References with the same file names share one record, whatever their types
                    // and descriptions.
                    if (m_References.ContainsKey(reference.FileNames))
                    {
                        articleDummy.Reference = m_References[reference.FileNames];
                    }
                    else
                    {
                        // The counter is formatted to three digits, e.g. 7 gives "007"; it
                        // restarts at 0 for each stand.
                        reference.ReferenceNumber = string.Format("G{0}{1:D3}", m_DNstand.ShortTextStart, ++m_ReferenceNumber);
                        m_DNfile.WriteReference(articleDummy.Reference = reference);
                        m_References.Add(reference.FileNames, reference);
                    }
                }

                //Dimtext ermitteln
                articleDummy.DimText = null;
                // The file output form is used here, while DimValues above uses the database form.
                string dimText = m_Dimtext == null ? string.Empty : m_Dimtext.GetText(ht, 40, OutputTypes.Datei);
                if(!string.IsNullOrEmpty(dimText))
                {
                    foreach (DataNormText text in m_DimTextList)
                    {
                        if (text.Text != dimText) continue;
                        articleDummy.DimText = text;
                        break;
                    }
                    if(articleDummy.DimText == null)
                    {
                        // "DIMTX" plus three characters gives exactly the eight-character name
                        // limit.
                        DataNormText newText = new DataNormText(
                            "DIMTX"+m_DimTextNr.IntToDatanorm("0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ").PadLeft(3,'0'),
                            dimText,
                            Datanormtexttypen.Dimtext);
                        articleDummy.DimText = newText;
                        m_DNfile.WriteText(newText);
                        m_DimTextList.Add(newText);
                        m_DimTextNr++;
                    }
                }

                //Artikel ausgeben
                m_DNfile.WriteArticle(articleDummy);
                generated++;

                // A price of -1 from a DataException, or 0, writes no changes.
                if(articleDummy.Price > 0)
                {
                    int oldPrice = articleDummy.Price;
                    // Only prices that differ from the previous one are written. Example: today
                    // 1000, then dates with 1000, 1100 and 1100 give one record, at the second
                    // date. A DataException here is not caught in this method.
                    foreach (DateTime date in m_Dates)
                    {
                        int newPrice = System.Convert.ToInt32(m_PriceList.PeriodDivisor * m_Stand.GetSinglePriceForDate(1, formelEvaluator, m_PriceList, date));
                        if (newPrice == oldPrice) continue;
                        oldPrice = newPrice;
                        m_DNfile.WritePriceChange(articleDummy, newPrice, date);
                    }
                }

                if (generated % 200 == 0) Application.DoEvents();
            }
            return generated;
        }
        /// <summary>
        /// Creates the price change file before closing the Datanorm file, then ends and closes the
        /// log; the generator cannot be used afterwards.
        /// </summary>
        public void Close()
        {
            m_DNfile.CreatePriceChangeFile();
            m_DNfile.Close();
            m_ErrorLog.WriteLine("---Prüflaufende:" + DateTime.Now.ToString("G"));
            m_ErrorLog.Close();
        }

        /// <summary>
        /// Empties the caches so that texts and references are written again into the new file; the
        /// counters for names keep running.
        /// </summary>
        public void UseNextSuffix(string contents)
        {
            m_DatanormLangTexte.Clear();
            m_DimTextList.Clear();
            m_References.Clear();
            m_DNfile.UseNextSuffix(contents);
        }

        /// <summary>
        /// Current write position of the Datanorm file, compared with FileSplitSize.
        /// </summary>
        public long Position()
        {
            return m_DNfile.Position;
        }
    }
}
