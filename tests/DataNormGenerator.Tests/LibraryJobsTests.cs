/*
 * Runs the sales library's jobs over the stand data that Data loads: texts for a combination,
 * order keys filling a position, prices, weights, enumeration of combinations and article numbers,
 * then the rules they rest on, such as price scales, partitions, validity groups, rasters, text
 * templates and order-key parsing. Helpers turn a combination head into a 29-character key padded
 * with '_', build its formula values with the sizes in slots 1 and 2, and price it through a
 * FormelEvaluator over those values. Template builds an unsaved Text from compact row strings, so
 * template rules can be tested apart from stand data. Tests that change shared objects undo the
 * change in finally blocks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using DalroTo.Address;
using DalroTo.Common;
using DalroTo.Sales;
using Dorvolia.BusinessLogic.Base;
using Dorvolia.DataAccess.Base;
using Xunit;

namespace DataNormGenerator.Tests
{
    /// <summary>
    /// The library's jobs through its own code on the shipped DATENRSA.XML:
    /// one test a job, then the rules the jobs rest on.
    /// </summary>
    public class LibraryJobsTests
    {
        /// <summary>The position a caller of the library hands in.</summary>
        private sealed class Position : SalesPosition
        {
        }

        /// <summary>
        /// Read once for the class; prices, scales and reload checks compare against this day.
        /// </summary>
        private static readonly DateTime Today = DateTime.Today;

        /// <summary>
        /// Filters languages on CultureName "de" and takes the first; each DataText lookup goes
        /// through it.
        /// </summary>
        private static Language De => (Language)new BusinessObjectManager(typeof(Language), new SimpleFilter("CultureName", "de"))[0];

        /// <summary>
        /// Reads a stand's stored text for language De and the text type named typ.
        /// </summary>
        private static Text DataText(SB_Stand stand, string typ) => Text.GetStaticManager()[De, stand, TextTyp.GetTextTyp(typ)];

        /// <summary>The leading characters of a combination, filled up with '_' to 29.</summary>
        private static string Combi(string head) => head.PadRight(29, '_');

        /// <summary>Formula values of a combination with the sizes held in values 1 and 2.</summary>
        private static Hashtable Values(SB_Stand stand, string head, int value1 = 0, int value2 = 0) =>
            stand.GetFormelWerte(Combi(head), new[] { 0, value1, value2, 0, 0 });

        /// <summary>
        /// Builds the combination's values, wraps them in an evaluator and asks for the single
        /// price of amount pieces in Data.List on date, or on Today when none is given.
        /// </summary>
        private static decimal Price(SB_Stand stand, string head, int value1 = 0, int value2 = 0, int amount = 1, DateTime? date = null) =>
            stand.GetSinglePriceForDate(amount, new FormelEvaluator(Values(stand, head, value1, value2)), Data.List, date ?? Today);

        /// <summary>
        /// Drops every \r so expectations can be written with \n alone.
        /// </summary>
        private static string Lines(string text) => text.Replace("\r\n", "\n");

        /// <summary>
        /// A text of the given details, each "&lt;kind&gt;&lt;FolgeZeile&gt; &lt;Bezeichnung&gt;" with the kind
        /// one letter of "PISCDFLGHNTA" in the order of TextDetailTyp (P Textpart ... A Addon).
        /// </summary>
        private static Text Template(SB_Stand stand, params string[] rows)
        {
            // Opens the data before any Text is created, also for templates built with a null
            // stand.
            Data.Open();
            var text = new Text { SB_Stand = stand, Bezeichnung = "Vorlage" };
            for (int i = 0; i < rows.Length; i++)
            {
                // The first space ends the number, so each row needs one; "D0 " has an empty
                // Bezeichnung.
                int space = rows[i].IndexOf(' ');
                TextDetail td = text.TextDetails.GetNew();
                // SortNr follows the row position, so jump numbers in the rows, such as S6
                // pointing at the seventh row, count rows from 0.
                td.SortNr = i;
                // A letter outside the string gives -1, which the cast accepts; the error only
                // comes when the text is read, as Templates_RefuseWhatTheyCannotRead expects.
                td.TextdetailTyp = (TextDetailTyp)"PISCDFLGHNTA".IndexOf(rows[i][0]);
                td.FolgeZeile = int.Parse(rows[i].Substring(1, space - 1));
                td.Bezeichnung = rows[i].Substring(space + 1);
            }
            return text;
        }

        /// <summary>
        /// Values for the template tests: T.WERT for insertions, M for selects, PI for decimals and
        /// cutting, B.WERTE an int array, LISTE a comma list, ADDON two lines for add-on details.
        /// </summary>
        private static Hashtable Table() => new Hashtable
        {
            ["T.WERT"] = 150, ["M"] = "KS", ["PI"] = 3.14159, ["B.WERTE"] = new[] { 1034, 1033, 1033 },
            ["LISTE"] = "a,b", ["ADDON"] = "L_Sonder\r\nX"
        };

        /// <summary>
        /// Looks through the Datanorm stands of the FB and RL calls; Single throws unless exactly
        /// one has that short text start.
        /// </summary>
        private static DatanormStand DnStand(string shortTextStart) =>
            new[] { "FB", "RL" }.SelectMany(a => DV_Aufruf.GetByAufruf(a).DatanormStaende.Cast<DatanormStand>())
                .Single(d => d.ShortTextStart == shortTextStart);

        #region Jobs

        [Fact]
        public void TextsOfAStandForItsCombination()
        {
            SB_Stand fb = Data.Stand("FB");
            Hashtable ht = Values(fb, "AL15015009010");

            // Width 40 wraps the short text and keeps its line break before the colour.
            Assert.Equal("Fensterbank Alu 150 x 1500 mm\nRAL 9010", Lines(DataText(fb, "Kurztext").GetText(ht, 40)));
            Assert.Equal("Ausladung: 150 mm\nLänge: 1500 mm", Lines(DataText(fb, "Dimtext").GetText(ht, 40)));
            Text lang = DataText(fb, "Langtext");
            // int.MinValue returns the raw text, unwrapped.
            string raw = lang.GetText(ht, int.MinValue);
            string[] wrapped = Lines(lang.GetText(ht, 40)).Split('\n');
            Assert.StartsWith("Fensterbank aus stranggepresstem Aluminium, 2 mm stark", raw);
            Assert.EndsWith("Farbe reinweiß (RAL 9010). Oberfläche pulverbeschichtet. Länge nach Bestellung, Lieferung ohne Befestigungsmaterial.", raw);
            // Each wrapped line has 1 to 40 characters and joining them with spaces gives the raw
            // text back, so wrapping here only turned spaces into breaks.
            Assert.All(wrapped, line => Assert.InRange(line.Length, 1, 40));
            Assert.Equal(raw, string.Join(" ", wrapped));
            // A text's symbols come as one comma-separated string, here in alphabetical order.
            Assert.Equal("E,F.WERT,L.WERT,M,T.WERT", DataText(fb, "Bestellkürzel").TextDetails.GetSymbols());
            Assert.Equal("M;F,F.WERT", lang.TextDetails.GetGroupedSymbols());
        }

        [Fact]
        public void AnOrderKeyFillsTheCallersPosition()
        {
            Data.Open();
            var position = new Position();

            // Returns true and writes stand, call, variants padded with spaces to 29, both sizes
            // and the add-on text into the position passed in.
            Assert.True(Text.GetStaticManager().ParseOrderKey("FBKS-200-1230-3020-E", position));

            Assert.Same(Data.Stand("FB"), position.SB_Stand);
            Assert.Equal("FB", position.DV_Aufruf);
            Assert.Equal("KS200SONDSRALE".PadRight(29), position.Varianten);
            Assert.Equal(1230, position.GetValue(1));
            Assert.Equal(3020, position.GetValue(2));
            Assert.Equal(string.Empty, position.AddOnText);
        }

        [Fact]
        public void PricesAStandInTheActivePriceList()
        {
            SB_Stand fb = Data.Stand("FB");
            Hashtable ht = Values(fb, "AL15015009010");

            // The list for the year is the active one and no new list is pending.
            Assert.Same(Data.List, PriceList.StaticManager().GetListFromYear(2025));
            Assert.Null(PriceList.StaticManager().NewPriceList);
            // 3 started 500 mm at 15.90, no colour surcharge for RAL 9010
            Assert.Equal(47.70m, fb.GetSinglePriceForDate(1, new FormelEvaluator(ht), Data.List, Today));
            // The discount group is found through the formula value RGR of the combination.
            Assert.Equal("1.1 Fensterbänke Aluminium", DiscountGroup.GetStaticManager(Data.List.DiscountSymbol).GetDiscountGroup((string)ht["RGR"]).Bezeichnung);
        }

        [Theory]
        [InlineData("FB", "AL15015009010", 1.216)]   // 1500 * 150 / 185 g
        [InlineData("FB", "AL15015009010E", 1.296)]  // + 80 g end caps
        [InlineData("RL", "AL15001250WSG", 14.196)]  // 1500 * 1250 / 280 + 1500 * 4 + 1500
        [InlineData("RL", "AL30001250WSM", 30.992)]  // two parts of 1500 mm, the motor (2600 g) once
        public void WeighsAStandFromItsWeightRules(string aufruf, string head, double kg)
        {
            SB_Stand stand = Data.Stand(aufruf);

            // Weights are doubles and are compared to 6 decimal places.
            Assert.Equal(kg, stand.GetWeight(Values(stand, head)), 6);
        }

        [Fact]
        public void EnumeratesTheCombinationsTheValidityGroupsAllow()
        {
            SB_Stand fb = Data.Stand("FB");
            var vars = new List<Variante> { fb.Varianten["M"], fb.Varianten["F"] };
            var werte = vars.Select(v => v.VariantenWerte.Cast<VariantenWert>().ToList()).ToList();

            // Yields full combination strings for the chosen variants and value lists;
            // GetSubCombination then picks out the M and F codes.
            List<string> combis = fb.GetEnumerator(vars, werte, new Hashtable()).Cast<string>().ToList();

            // AL offers five colours and KS four: the stand's validity group removes KS with 9006
            // from the enumeration.
            Assert.Equal(new[] { "AL9010", "AL9016", "AL7016", "AL9006", "ALSRAL", "KS9010", "KS9016", "KS7016", "KSSRAL" },
                combis.Select(c => fb.GetSubCombination(c, new[] { "M", "F" })));
            // 240 is a product of five counts and does not leave out what the validity group
            // forbids.
            Assert.Equal(2 * 3 * 4 * 5 * 2, fb.DataNormCount);

            // A one-variant group limits its variant also when that variant comes first. It is
            // for a department other than the program's, which generates in parallel tests.
            var group = (Gueltigkeitsgruppe)fb.Gueltigkeiten.GetNew();
            group.AlsFormel = true;
            group.Department = (SalesDepartment)2;
            fb.Gueltigkeiten.Add(group);
            // The group is added to the shared stand, so it is removed in finally to leave later
            // tests the loaded groups.
            try
            {
                Gueltigkeitsvariante gv = group.Varianten.GetNew();
                gv.Variante = fb.Varianten["T"];
                group.Varianten.Add(gv);
                var gf = (Gueltigkeitsformel)group.Formeln.GetNew();
                gf.Formel = "T<>\"250\"";
                group.Formeln.Add(gf);
                vars = new List<Variante> { fb.Varianten["T"], fb.Varianten["M"] };
                werte = vars.Select(v => v.VariantenWerte.Cast<VariantenWert>().ToList()).ToList();

                // With T listed first and limited by its own group, no enumerated combination
                // carries T = 250.
                Assert.DoesNotContain("250", fb.GetEnumerator(vars, werte, new Hashtable()).Cast<string>()
                    .Select(c => fb.GetSubCombination(c, new[] { "T" })));
            }
            finally
            {
                fb.Gueltigkeiten.Remove(group);
            }
        }

        [Fact]
        public void ArticleNumbersAndCombinationsBothWays()
        {
            Data.Open();
            DatanormStand dn = DnStand("FBALU");

            // 35 is the highest combination number and 18 the number of standard combinations, 1 *
            // 3 * 3 * 2.
            Assert.Equal(35, dn.MaxKombiNumber);
            Assert.Equal(1 * 3 * 3 * 2, dn.MaxStandardNummer);
            // The article number is the short text start, the stand's four-digit sort number and
            // the combination number in base 36 padded to six: 35 is Z, 26 is Q and 37 is 11 in
            // the other rows.
            Assert.Equal("FBALU000100000Z", dn.ArtikelNummer(35));
            Assert.Equal(35, dn.KombiNummer("FBALU000100000Z"));
            Assert.Equal(Combi("AL25020009006"), dn.VariantenAusKombiNummer(35));
            Assert.Equal(35, dn.VariantenZurKombiNummer(Combi("AL25020009006")));
            // The manager finds stand and combination from the article number alone.
            Assert.Same(dn, DatanormStandManager.GetDatanormStand("FBALU000100000Z"));
            Assert.Equal(Combi("AL25020009006"), DatanormStandManager.GetVarianten("FBALU000100000Z"));

            // a stand added to a call whose stands are cached already is found too
            DV_Aufruf call = dn.Aufruf;
            var added = (DatanormStand)call.DatanormStaende.GetNew();
            added.SortNr = 3;
            added.ShortTextStart = "FBNEU";
            added.Status = (DNStandStatus)1;
            // Saving needs write rights, so the table's rights are raised to ALL for the save and
            // restored in finally, where the stand also leaves the list again.
            TableMapping mapping = DataStorage.Connection.TableMappings.GetMappingFromType(typeof(DatanormStand));
            TableRights rights = mapping.Rights;
            try
            {
                mapping.Rights = TableRights.ALL;
                added.Save();
                call.DatanormStaende.Add(added);
                // The number carries the new stand's sort number 3.
                Assert.Same(added, DatanormStandManager.GetDatanormStand("FBNEU0003000000"));
            }
            finally
            {
                mapping.Rights = rights;
                call.DatanormStaende.Remove(added);
            }
        }

        [Fact]
        public void APositionFollowsItsStand()
        {
            SB_Stand fb = Data.Stand("FB"), rl = Data.Stand("RL");
            var position = new Position { SB_Stand = rl };

            // Assigning a stand fills in its start combination.
            Assert.Equal("AL15001250WSG".PadRight(29), position.Varianten);
            // V0 is the first five characters and Variante the remaining 24;
            // VarianteMitLeerzeichen puts a space after each pair of those, 12 * 3 = 36.
            Assert.Equal("AL150", position.V0);
            Assert.Equal("01250WSG".PadRight(24), position.Variante);
            Assert.Equal("01 25 0W SG ".PadRight(36), position.VarianteMitLeerzeichen);
            Assert.Equal("1500", position.FormelWert("B.WERT"));
            Assert.True(position.HasFormelWert("B.WERTE"));
            // A missing formula value gives the default passed in, or without one an
            // ArgumentException.
            Assert.Equal("-", position.FormelWert("FEHLT", "-"));
            Assert.Throws<ArgumentException>(() => position.FormelWert("FEHLT"));

            // Another call resets the variants and sizes; an off-raster size is corrected.
            position.SB_Stand = fb;
            Assert.Equal("AL15015009010", position.Varianten.TrimEnd());
            // 995 lies off the KS raster (400 to 2500 in steps of 10), so switching the variants
            // to KS moves it to 1000.
            position.SetValue(1, 995);
            position.Varianten = Combi("KS200SOND9010");
            Assert.Equal(1000, position.GetValue(1));
            Assert.Equal("1000", position.FormelWert("L.WERT"));
            position.SetValue(1, 1230);
            Assert.Equal("1230", position.FormelWert("L.WERT"));
            position.SB_Stand = fb; // the same call with fitting values keeps them
            Assert.Equal(1230, position.GetValue(1));

            // A quantity of 9999 is accepted and 10000 is rejected.
            position.Menge = 9999;
            Assert.Throws<ArgumentException>(() => position.Menge = 10000);
            // The position holds five value slots, 0 to 4, so slot 5 is out of range.
            Assert.Throws<ArgumentOutOfRangeException>(() => position.SetValue(5, 1));
        }

        [Fact]
        public void AddOnSymbolsIncludingListedOnes()
        {
            Data.Open();
            List<string> symbols = AddOnDescription.GetStaticManager.GetSymbols();

            // Four fixed symbols come first in this order, then one TXT: symbol per text type,
            // whose order is not fixed and is sorted here.
            Assert.Equal(new[] { "PRZ", "RGR", "DGR", "EXT" }, symbols.Take(4));
            Assert.Equal(new[] { "TXT:Bestellkürzel", "TXT:Dimtext", "TXT:Kurztext", "TXT:Langtext" }, symbols.Skip(4).OrderBy(s => s));
        }

        #endregion

        #region Prices

        [Theory]
        [InlineData("RL", "AL15001250WSG", 0, 1, "", 299.00)]
        [InlineData("RL", "AL15001250WSG", 0, 4, "", 299.00)]
        [InlineData("RL", "AL15001250WSG", 0, 5, "", 284.05)]           // tier from 5 pieces
        [InlineData("RL", "AL15001250WSG", 0, 1, "2098-12-31", 299.00)]
        [InlineData("RL", "AL15001250WSG", 0, 1, "2099-01-02", 310.96)] // tier starting 2099-01-01
        [InlineData("RL", "AL15001250WSG", 0, 5, "2099-01-02", 284.05)] // the higher amount wins over the later start
        [InlineData("RL", "AL15001250WSM", 0, 1, "", 488.00)]           // add-on price of the motor
        [InlineData("RL", "AL15001250GRM", 0, 1, "", 511.92)]           // + 8 % of the base only, + motor
        [InlineData("RL", "AL15001250WSM", 0, 1, "2099-07-02", 509.96)]
        [InlineData("FB", "AL15015007016", 0, 1, "", 51.52)]            // 47.70 + 8 %, rounded to the cent
        [InlineData("FB", "AL15015009006E", 0, 1, "", 59.92)]           // + 12 % and the end caps
        [InlineData("FB", "KS20010009010", 0, 1, "", 27.80)]            // 2 started 500 mm
        [InlineData("FB", "KS200SOND9010", 1234, 1, "", 51.20)]         // 3 started 500 mm, cutting to size
        public void Prices_ByAmountDateSurchargeAndAddOn(string aufruf, string head, int size, int amount, string date, double price)
        {
            // An empty date means none, so Price falls back to Today.
            DateTime? at = date.Length == 0 ? (DateTime?)null : DateTime.Parse(date);

            Assert.Equal((decimal)price, Price(Data.Stand(aufruf), head, size, 0, amount, at));
        }

        [Theory]
        [InlineData(1015, 100, 54.86)] // normal: 15 % surcharge
        [InlineData(1026, 150, 58.43)] // luminous
        [InlineData(1035, 130, 57.00)] // pearl
        [InlineData(9007, 120, 56.29)] // metallic
        public void Prices_ColourFactorOfAFreeRalColour(int ral, int percent, double price)
        {
            // The colour factor is the surcharge as a fraction, 100 % giving 1.
            Assert.Equal(percent / 100m, Data.List.GetColorFactor(ral));
            Assert.Equal((decimal)price, Price(Data.Stand("FB"), "AL1501500SRAL", 0, ral));
        }

        [Fact]
        public void Prices_AFreeRalColourNeedsAKnownNumber()
        {
            // An unknown RAL number gets factor 1 from the list, yet pricing the free colour with
            // it throws.
            Assert.Equal(1m, Data.List.GetColorFactor(1234));
            Assert.Throws<ArgumentOutOfRangeException>(() => Price(Data.Stand("FB"), "AL1501500SRAL", 0, 1234));
        }

        [Theory]
        [InlineData("AL30001250WSG", 598.00)] // two parts of 1500 mm
        [InlineData("AL30001250WSM", 787.00)] // the motor once
        [InlineData("KU30001000GRG", 473.04)] // 2 * 219.00 + 8 % surcharge on each part
        public void Prices_PartitionsArePricedPartByPart(string head, double price)
        {
            // A width split into parts is priced part by part.
            Assert.Equal((decimal)price, Price(Data.Stand("RL"), head));
        }

        /// <summary>
        /// 4100 does not divide by 3: 3 * 1366 = 4098, and the two millimetres left over go to the
        /// first two parts.
        /// </summary>
        [Theory]
        [InlineData(3000, new[] { 1500, 1500 })]
        [InlineData(4100, new[] { 1367, 1367, 1366 })]
        [InlineData(2000, new[] { 2000 })]
        public void Partitions_SplitASizeIntoEqualParts(int size, int[] parts)
        {
            VariantPartition partition = Data.Stand("RL").Varianten["B"].Partition;

            // An empty value table, so the parts depend on the size alone.
            Assert.Equal(parts, partition.GetParts(size, new FormelEvaluator(new Hashtable())));
        }

        [Fact]
        public void PriceScales_ChosenByAmountFilterAndDate()
        {
            SB_Stand rl = Data.Stand("RL");
            PriceRule rule = rl.Preise(Data.List)[0];
            PriceScaleManager scales = rule.MengenStaffel;
            // The catalog's first three entries serve as no filter, exhibit and contract.
            var filters = new ValueCatalog(PriceScale.PRICESCALE_FILTER_CATALOG);
            ValueCatalogEntry none = filters[0], exhibit = filters[1], contract = filters[2];
            string key = Combi("AL15001250");
            PriceScale s1 = scales[0], s3 = scales[2];

            // Preis is held in hundredths: 29900 here for the 299.00 the price test expects for
            // the same combination.
            Assert.Equal(29900, scales[1, key, Today].Preis);
            // 7 pieces fall into the tier from 5 pieces.
            Assert.Equal(28405, scales[7, key, none, Today].Preis);
            Assert.Equal(20930, scales[1, key, exhibit, Today].Preis);
            Assert.Equal(29900, scales[1, key, contract, Today].Preis); // no tier for it: the unfiltered one
            Assert.Equal(31096, scales[1, key, new DateTime(2099, 1, 1)].Preis);
            Assert.Equal(20930, rule.GetDetail(1, exhibit, new FormelEvaluator(Values(rl, "AL15001250WSG")), Today).Preis);
            // An amount of 0 is out of range.
            Assert.Throws<ArgumentOutOfRangeException>(() => scales.ForAmount(0, Today));
            // a detail without variants yet is not indexed and stops no look-up
            PriceDetailManager details = s1.PriceDetails;
            // A detail with no variants is added for the look-up only and removed in finally.
            PriceDetail first = details.Cast<PriceDetail>().First(), loose = new PriceDetail();
            details.Add(loose);
            try
            {
                Assert.Same(first, details[first.Varianten]);
            }
            finally
            {
                details.Remove(loose);
            }
            // a reload day without any access does not stop the daily reloads
            var reload = typeof(PriceRule).GetField("m_NextReload", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            reload.SetValue(rule, Today.AddDays(-1));
            Assert.Same(scales, rule.MengenStaffel);
            Assert.Equal(Today.AddDays(1), reload.GetValue(rule));

            // Matching finds the scale with the same amount and exactly the same start day; an
            // unknown start gives null unless the second argument allows the fallback to s1.
            Assert.Same(s1, scales.Matching(new PriceScale { Amount = 1 }));
            Assert.Same(s3, scales.Matching(new PriceScale { Amount = 1, ValidFrom = new DateTime(2099, 1, 1) }));
            Assert.Null(scales.Matching(new PriceScale { Amount = 1, ValidFrom = new DateTime(2098, 6, 1) }));
            Assert.Same(s1, scales.Matching(new PriceScale { Amount = 1, ValidFrom = new DateTime(2098, 6, 1) }, true));
            // s1 is no longer needed from s3's start day, but is the day before; s3, the latest,
            // stays needed.
            Assert.False(scales.StillNeeded(s1, new DateTime(2099, 1, 1)));
            Assert.True(scales.StillNeeded(s1, new DateTime(2098, 12, 31)));
            Assert.True(scales.StillNeeded(s3, new DateTime(2100, 1, 1)));

            // GetChangeDates lists the start days of scales after the given day; from a day
            // between them, only the later one remains.
            Assert.Equal(new[] { new DateTime(2099, 1, 1), new DateTime(2099, 7, 1) }, rl.Preise(Data.List).GetChangeDates(Today));
            Assert.Equal(new[] { new DateTime(2099, 7, 1) }, rl.Preise(Data.List).GetChangeDates(new DateTime(2099, 3, 1)));
        }

        #endregion

        #region Variant combinations, validity groups, rasters

        [Theory]
        [InlineData("FB", "M=KS F=9006", false)] // table mode
        [InlineData("FB", "M=AL F=9006", true)]
        [InlineData("FB", "M=KS F=9010", true)]
        [InlineData("FB", "M=KS", true)]         // one value alone is never limited
        [InlineData("RL", "P=KU B=3000 H=1500", false)] // formula mode: plastic up to 3 m²
        [InlineData("RL", "P=KU B=2000 H=1500", true)]
        [InlineData("RL", "P=AL B=3000 H=1500", true)]
        public void ValidityGroups_InTableAndFormulaMode(string aufruf, string values, bool valid)
        {
            SB_Stand stand = Data.Stand(aufruf);
            var ht = new Hashtable();
            // Each "SYMBOL=VALUE" pair adds that value's formula values to ht.
            foreach (string[] pair in values.Split(' ').Select(v => v.Split('=')))
            {
                Variante variante = stand.Varianten[pair[0]];
                variante.AddFormelWerte(variante.FindeVariantenWert(pair[1]), ht);
            }
            Gueltigkeitsgruppe group = stand.Gueltigkeiten.Cast<Gueltigkeitsgruppe>().Single();

            // FB's single group works in table mode, RL's in formula mode.
            Assert.Equal(aufruf == "RL", group.AlsFormel);
            Assert.Equal(valid, group.KombinationGueltig(ht));
        }

        [Fact]
        public void ValidityGroups_LimitEnumerationAndChoiceByDepartment()
        {
            SB_Stand rl = Data.Stand("RL"), fb = Data.Stand("FB");
            var vars = new List<Variante> { rl.Varianten["P"], rl.Varianten["B"], rl.Varianten["H"] };
            var werte = vars.Select(v => v.VariantenWerte.Cast<VariantenWert>().ToList()).ToList();
            var sizes = new Hashtable();
            rl.Varianten["B"].AddFormelWerte(rl.Varianten["B"].FindeVariantenWert("3000"), sizes);
            rl.Varianten["H"].AddFormelWerte(rl.Varianten["H"].FindeVariantenWert("1500"), sizes);
            var plastic = new Hashtable();
            fb.Varianten["M"].AddFormelWerte(fb.Varianten["M"].FindeVariantenWert("KS"), plastic);
            VariantenRaster raster;

            // RL's group limits department Verkauf only: its enumeration has 22 combinations
            // against 24 for department 2.
            Assert.Equal(22, rl.GetEnumerator(vars, werte, new Hashtable(), SalesDepartment.Verkauf).Cast<string>().Count());
            Assert.Equal(24, rl.GetEnumerator(vars, werte, new Hashtable(), (SalesDepartment)2).Cast<string>().Count());
            // At 3000 x 1500, Verkauf may choose only AL, department 2 also KU.
            Assert.Equal(new[] { "AL" }, rl.Varianten["P"].FindPossibleVariantValues(sizes, (int)SalesDepartment.Verkauf, out raster).Select(v => v.Variante));
            Assert.Equal(new[] { "AL", "KU" }, rl.Varianten["P"].FindPossibleVariantValues(sizes, 2, out raster).Select(v => v.Variante));
            // With KS, F offers no 9006; the raster returned is the one of SRAL.
            Assert.Equal(new[] { "9010", "9016", "7016", "SRAL" }, fb.Varianten["F"].FindPossibleVariantValues(plastic, -1, out raster).Select(v => v.Variante));
            Assert.Equal(9998, raster.Max); // the RAL raster 1000..9998
            Assert.Equal(new[] { "F" }, fb.FindConnectedVariants(fb.Varianten["M"]).Select(v => v.Symbol));
            Assert.Empty(fb.FindConnectedVariants(fb.Varianten["T"]));
            // The limiting variant is the one of the group not yet in the list: B for P and H, H
            // for P and B; P alone finds none.
            Assert.Equal(new[] { "B" }, rl.FindLimitingVariants(new List<Variante> { rl.Varianten["P"], rl.Varianten["H"] }).Select(v => v.Symbol));
            Assert.Empty(rl.FindLimitingVariants(new List<Variante> { rl.Varianten["P"] }));
            Assert.Equal(new[] { "H" }, rl.FindLimitingVariants(new List<Variante> { rl.Varianten["P"], rl.Varianten["B"] }).Select(v => v.Symbol));
        }

        [Fact]
        public void Combinations_StartSubFullAndWithParameters()
        {
            SB_Stand rl = Data.Stand("RL");
            var position = new Position { SB_Stand = rl };
            Hashtable ht = rl.GetFormelWerte(position);
            string[] symbols = { "F", "P" };

            Assert.Equal("AL15001250WSG".PadRight(29), rl.GetStartVarianten());
            // Combination built from formula values, padded with '?'.
            Assert.Equal("AL15001250WSG".PadRight(29, '?'), rl.GetVariantCombi(ht));
            // Padded with '.' to 29 and followed by the sizes 1 and 2, each after a ';'.
            Assert.Equal("AL15001250WSG................;1500;1250", rl.GetVariantComboWithParameters(position));
            Assert.Equal("AL15001250WSG................;1500;1250", rl.GetVariantComboWithParameters(ht));
            // Codes come in the order of the symbols asked for: F gives WS, then P gives AL.
            Assert.Equal("WSAL", rl.GetSubCombination(position.Varianten, symbols));
            // Back into a full key, with every other position '_'; an unknown symbol throws.
            Assert.Equal(Combi("AL________WS"), rl.GetFullCombination("WSAL", symbols));
            Assert.Throws<ArgumentException>(() => rl.GetFullCombination("WSAL", new[] { "F", "X" }));
        }

        [Theory]
        [InlineData("KS", 1234, 2500, 1240)] // raster 400..2500 in steps of 10
        [InlineData("KS", 395, 2500, 400)]
        [InlineData("KS", 2600, 2500, 2500)]
        [InlineData("AL", 3500, 3000, 3000)] // raster 300..3000 in steps of 1
        [InlineData("AL", 1234, 3000, 1234)]
        public void Rasters_ChosenByConditionAndCorrectingASize(string material, int size, int max, int corrected)
        {
            Variante length = Data.Stand("FB").Varianten["L"];
            var ht = new Hashtable { ["M"] = material };
            VariantenWert free = length.FindeVariantenWert("SOND");

            // The active raster depends on the material in M.
            VariantenRaster raster = length.AktivesRaster(ht);

            Assert.Equal(max, raster.Max);
            // A size is raised to the next step and held within the raster's limits: 1234 goes to
            // 1240, 395 to 400, 2600 to 2500.
            Assert.Equal(corrected, raster.Correct(size));
            Assert.Equal(size == corrected, length.GueltigeKombination(size, free, raster));
            // Asking with the raster check returns SOND only for a size already on the raster.
            Assert.Same(size == corrected ? free : null, length.FindeVariantenWert(size, true, ht));
            Assert.Same(free, length.FindeVariantenWert(size));
            // A fixed size finds its own value, and that fixed value does not accept 1234.
            Assert.Equal("1500", length.FindeVariantenWert(1500).Variante);
            Assert.False(length.GueltigeKombination(1234, length.FindeVariantenWert(1500), raster));
        }

        #endregion

        #region Datanorm numbers

        [Theory]
        [InlineData("FBALU", 0, "FBALU0001000000", "AL15010009010")]
        [InlineData("FBKST", 26, "FBKST000200000Q", "KS25020007016")]
        [InlineData("RLVOR", 37, "RLVOR0001000011", "KU20001250GRG")]
        public void ArticleNumbers_CodeAndDecodeACombination(string start, int kombi, string number, string head)
        {
            Data.Open();
            DatanormStand dn = DnStand(start);

            Assert.Equal(number, dn.ArtikelNummer(kombi));
            Assert.Equal(kombi, dn.KombiNummer(number));
            Assert.Equal(Combi(head), dn.VariantenAusKombiNummer(kombi));
            Assert.Equal(kombi, dn.VariantenZurKombiNummer(Combi(head)));
            Assert.Same(dn, DatanormStandManager.GetDatanormStand(number));
            Assert.Equal(Combi(head), DatanormStandManager.GetVarianten(number));
        }

        [Fact]
        public void ArticleNumbers_UnknownValuesAndMissingSymbols()
        {
            Data.Open();
            DatanormStand dn = DnStand("FBALU");

            // An unknown colour 9999 gives -1.
            Assert.Equal(-1, dn.VariantenZurKombiNummer(Combi("AL15010009999")));
            // M has the one value AL: without an entry it counts as index 0
            Assert.Equal(1 + 3 + 18, dn.VariantenZurKombiNummer(new Hashtable { ["T"] = "200", ["L"] = "1500", ["F"] = "7016" }));
            // T has several values, so leaving it out gives -1.
            Assert.Equal(-1, dn.VariantenZurKombiNummer(new Hashtable { ["M"] = "AL", ["L"] = "1500", ["F"] = "7016" }));
            // An unknown start or a sort number belonging to no stand gives null.
            Assert.Null(DatanormStandManager.GetDatanormStand("XXXXX0001000000"));
            Assert.Null(DatanormStandManager.GetDatanormStand("FBALU0002000000"));
        }

        [Theory]
        [InlineData("ArtikelNummer -1", typeof(ArgumentException))]
        [InlineData("ArtikelNummer 36", typeof(ArgumentException))]
        [InlineData("VariantenAusKombiNummer 36", typeof(ArgumentException))]
        [InlineData("KombiNummer null", typeof(ArgumentNullException))]
        [InlineData("KombiNummer other stand", typeof(ArgumentException))]
        [InlineData("KombiNummer foreign digit", typeof(ArgumentException))]
        [InlineData("GetDatanormStand null", typeof(ArgumentNullException))]
        [InlineData("GetDatanormStand 14 chars", typeof(ArgumentOutOfRangeException))]
        [InlineData("GetDatanormStand letters as stand", typeof(ArgumentException))]
        [InlineData("GetVarianten unknown", typeof(DataMisalignedException))]
        public void ArticleNumbers_ErrorPaths(string call, Type exception)
        {
            Data.Open();
            DatanormStand dn = DnStand("FBALU");
            // Each row's name selects one call, so every row runs exactly one failing call.
            var calls = new Dictionary<string, Func<object>>
            {
                ["ArtikelNummer -1"] = () => dn.ArtikelNummer(-1),
                ["ArtikelNummer 36"] = () => dn.ArtikelNummer(36),
                ["VariantenAusKombiNummer 36"] = () => dn.VariantenAusKombiNummer(36),
                ["KombiNummer null"] = () => dn.KombiNummer(null),
                ["KombiNummer other stand"] = () => dn.KombiNummer("RLVOR0001000000"),
                ["KombiNummer foreign digit"] = () => dn.KombiNummer("FBALU000100000-"),
                ["GetDatanormStand null"] = () => DatanormStandManager.GetDatanormStand(null),
                ["GetDatanormStand 14 chars"] = () => DatanormStandManager.GetDatanormStand("FBALU000100000"),
                ["GetDatanormStand letters as stand"] = () => DatanormStandManager.GetDatanormStand("FBALUABCD000000"),
                ["GetVarianten unknown"] = () => DatanormStandManager.GetVarianten("XXXXX0001000000"),
            };

            Assert.Throws(exception, () => calls[call]());
        }

        #endregion

        #region Texts

        /// <summary>
        /// Rows read kind, jump number and Bezeichnung; an insertion has
        /// symbol|width|decimals|alignment. T.WERT at width 5 prints "150  ", " 150 " or "  150";
        /// PI with 2 decimals gives 3.14, and at width 3 the value 3.14159 is cut keeping the
        /// middle, 141, or the end, 159. Unknown XY prints its name; a width of 0 gets no
        /// placeholders.
        /// </summary>
        [Theory]
        [InlineData("T=150  | 150 |  150|3.14|141|159|XY", "150  $ 150 $  150$3.14$141$159$XY$", "T=$$$$$|$$$$$|$$$$$||$$$|$$$|",
            "P1 T=", "I2 T.WERT|5|0|Left", "P3 |", "I4 T.WERT|5|0|Center", "P5 |", "I6 T.WERT|5|0|Right", "P7 |", "I8 PI|0|2|Right",
            "P9 |", "I10 PI|3|0|Center", "P11 |", "I12 PI|3|0|Right", "P13 |", "I0 XY|0|0|Right")]
        [InlineData("[Kunststoff]", "", "[Kunststoff]", "P1 [", "S6 M", "C4 AL", "P0 Alu", "C0 AL KS", "P0 Kunststoff", "P0 ]")]
        [InlineData("[sonst]", "", "[sonst]", "P1 [", "S6 M", "C4 AL", "P0 Alu", "D0 ", "P0 sonst", "P0 ]")]
        [InlineData("[gross]", "", "[gross]", "P1 [", "F3 T.WERT>100", "P0 gross", "F5 T.WERT>200", "P0 riesig", "P0 ]")]
        [InlineData("123!", "1$2$3$", "!", "L2 I|1 3|1", "I0 I|0|0|Right", "P0 !")]
        [InlineData("ab.", "a$b$", "$$.", "L2 X|LISTE|,", "I0 X|1|0|Left", "P0 .")]
        [InlineData("subsub.", "", "subsub.", "G1 3", "G2 3", "P0 .", "P0 sub")]
        [InlineData("Kopf\nInhaltende", "", "Kopf\nInhaltende", "H2 Kopf", "P0 Inhalt", "H4 Leer", "P0 ", "P0 ende")]
        [InlineData("Breite:150 mm\n<200 mm\n", "Breite:150 mm\n<200 mm\n", "Breite:150 mm\n<200 mm\n", "N1 Breite|mm|0|0|T.WERT", "N0 |mm|0|200|T.WERT")]
        [InlineData(" (1034;1033+1033 mm)", "1034$1033$1033$", " ($$$$;$$$$;$$$$ mm)", "T0 B| (| mm)|;|+|4")]
        [InlineData("Sonder", "Sonder", "Sonder", "A1 Sonder|\"L_Sonder\"", "A0 Nix|\"L_Sond\"")]
        [InlineData("3.14159", "3.14159$", "", "I0 PI|0|-1|Right")]                     // decimals -1: unlimited
        public void Templates_EveryDetailKindInEveryOutput(string normal, string onlyInsertions, string placeholders, params string[] rows)
        {
            Text text = Template(null, rows);

            // The normal output prints text and insertions together.
            Assert.Equal(normal, Lines(text.GetText(Table(), 0)));
            // Only the inserted values are kept, each followed by '$'.
            Assert.Equal(onlyInsertions, Lines(text.GetText(Table(), 0, OutputTypes.Datenbank)));
            // Fixed text is kept and each insertion becomes one '$' per character of its width.
            Assert.Equal(placeholders, Lines(text.GetText(Table(), 0, OutputTypes.Datei)));
        }

        [Theory]
        [InlineData(typeof(DataException), "S0 FEHLT")]
        [InlineData(typeof(InvalidOperationException), "C0 AL")]
        [InlineData(typeof(System.ComponentModel.InvalidEnumArgumentException), "X0 ?")]
        public void Templates_RefuseWhatTheyCannotRead(Type exception, string row)
        {
            // An unknown select symbol gives DataException, a case with no select
            // InvalidOperationException, and a letter outside the kind list
            // InvalidEnumArgumentException.
            Assert.Throws(exception, () => Template(null, row).GetText(Table(), 0));
        }

        [Theory]
        [InlineData(true, "KS")]
        [InlineData(false, "AL")] // its case is empty
        [InlineData(false, null)] // no case for a missing value
        public void Templates_HasTextOfTheChosenCase(bool hasText, string material)
        {
            // HasText is true only when the case chosen by M has text in its body.
            Text text = Template(null, "S0 M", "C3 AL", "P0 ", "C0 KS", "P0 Kunststoff");
            var ht = new Hashtable();
            if (material != null) ht["M"] = material;

            Assert.Equal(hasText, text.TextDetails.HasText(null, ht));
        }

        [Fact]
        public void Templates_TheQueriedSelectsCaseByItsBody_AndTopLevelSymbols()
        {
            Text text = Template(null, "S4 M", "C2 AL", "C0 KS", "I0 T.WERT|0|0|Right", "P0 .");

            // The AL case jumps straight to the next case, so it has no body.
            Assert.False(text.TextDetails.HasText("M", new Hashtable { ["M"] = "AL" })); // no body
            Assert.True(text.TextDetails.HasText("M", new Hashtable { ["M"] = "KS" }));
            // true restricts the list to top-level symbols, leaving out T.WERT inside a case.
            Assert.Equal("M", text.TextDetails.GetSymbols(true));
            Assert.Equal("M,T.WERT", text.TextDetails.GetSymbols());
        }

        /// <summary>
        /// A capital inside a word marks a break point and shows as '-' at a line end, followed in
        /// lower case; '_' is a space that does not break and '^' is removed. Without a break point
        /// the line is cut hard; 0 columns wraps nothing but still resolves marks, int.MinValue
        /// keeps them raw.
        /// </summary>
        [Theory]
        [InlineData("FensterBank zu", 10, "Fenster-\nbank zu")]
        [InlineData("Eine lange Zeile mit vielen Worten", 12, "Eine lange\nZeile mit\nvielen\nWorten")]
        [InlineData("Kunststoff-HohlKammerProfil ist gut", 16, "Kunststoff-Hohl-\nkammerprofil ist\ngut")]
        [InlineData("abcdefghijkl", 5, "abcde\nfghij\nkl")]                      // no break point: cut hard
        [InlineData("Zeile eins\nZeile zwei ist lang", 12, "Zeile eins\nZeile zwei\nist lang")]
        [InlineData("FensterBank", 20, "Fensterbank")]                            // fits: marks removed
        [InlineData("Typ^Bx und_mehr", 0, "TypBx und mehr")]
        [InlineData("FensterBank_zu", int.MinValue, "FensterBank_zu")]            // raw
        public void Texts_WrapAtHyphenationMarksAndSpaces(string template, int columns, string expected)
        {
            // Template text uses the platform line break, as stored texts do.
            Text text = Template(null, "P0 " + template.Replace("\n", Environment.NewLine));

            Assert.Equal(expected, Lines(text.GetText(new Hashtable(), columns)));
        }

        [Fact]
        public void Texts_SoftHyphenForm()
        {
            Text text = Template(null, "P0 FensterBank_X Typ2 ABC");

            // The second argument replaces every break mark; Typ2 shows a digit after letters is a
            // break point too.
            Assert.Equal("Fenster|bank X Typ|2 ABC", text.GetText(null, "|"));
            // A third argument replaces the '_' spaces.
            Assert.Equal("Fenster-bank~X Typ-2 ABC", text.GetText(null, "-", "~"));
            // Marks become soft hyphens and '_' a no-break space; '^' keeps the next character as
            // written, so "^^" yields one '^'.
            Assert.Equal("Fenster\u00ADbank\u00A0X Typ\u00AD2 A^", Text.SplitMarksToSoftHyphen(new StringBuilder("FensterBank_X Typ2 ^A^^")));
        }

        [Theory]
        [InlineData("A: 1\nLang: 2", "A   : 1\r\nLang: 2")]
        [InlineData(":x\r\nA: 1\nohne\nLang: 2: 3", ":x\r\nA   : 1\r\nohne\r\nLang: 2: 3")]
        public void Texts_AlignColons(string text, string aligned)
        {
            // Keys before the first colon of each line are padded to the longest key; lines
            // starting with a colon or without one stay, and line breaks become \r\n.
            Assert.Equal(aligned, Text.AlignColons(text));
        }

        [Fact]
        public void Texts_JoinAppendsAnotherTextOnANewLine()
        {
            SB_Stand fb = Data.Stand("FB");
            Hashtable ht = Values(fb, "AL15015009010");
            Text afterText = Template(fb, "P0 Kopf");
            Text afterInsert = Template(fb, "I0 T.WERT|0|0|Right");

            afterText.Join(DataText(fb, "Dimtext"));
            afterInsert.Join(Template(fb, "P1 x = ", "I0 L.WERT|0|0|Right"));
            Text twoParts = Template(fb, "P0 Kopf");
            twoParts.Join(Template(fb, "P1 x", "P0 y"));
            Text onePart = Template(fb, "P0 Kopf");
            onePart.Join(Template(fb, "P0 x"));
            Text intoEmpty = Template(fb);
            intoEmpty.Join(Template(fb, "I1 T.WERT|0|0|Right", "P0  mm"));
            Text withGosub = Template(fb, "I0 T.WERT|0|0|Right");
            withGosub.Join(Template(fb, "P1 x = ", "G0 3", "P0 nie", "I0 L.WERT|0|0|Right"));

            // The joined text starts on a new line after the existing text.
            Assert.Equal("Kopf\r\nAusladung: 150 mm\r\nLänge: 1500 mm", afterText.GetText(ht, 0));
            Assert.Equal(5, afterText.TextDetails.Count);
            Assert.Equal("150\r\nx = 1500", afterInsert.GetText(ht, 0));
            Assert.Equal("Kopf\r\nxy", twoParts.GetText(ht, 0));  // only the first part is merged
            Assert.Equal("Kopf\r\nx", onePart.GetText(ht, 0));
            Assert.Equal("150 mm", intoEmpty.GetText(ht, 0));
            Assert.Equal("150\r\nx = 1500", withGosub.GetText(ht, 0));  // the Gosub target is shifted
            // Joining into the stand's stored short text is refused, as is a null text.
            Assert.Throws<InvalidOperationException>(() => DataText(fb, "Kurztext").Join(afterText));
            Assert.Throws<ArgumentNullException>(() => afterText.Join(null));
        }

        #endregion

        #region Order keys

        [Theory]
        [InlineData("FBAL-150-1500-9010", "AL15015009010", 1500, 9010)]
        [InlineData("FBAL-250-2000-9006-E", "AL25020009006E", 2000, 9006)]
        [InlineData("RLK-3000x1500-GR-M", "KU30001500GRM", 3000, 1500)]
        [InlineData("RLA-1750x1250-WS-G", null, 0, 0)]                   // no such width
        [InlineData("XX-1", null, 0, 0)]
        public void OrderKeys_OfTheShippedTexts(string key, string head, int value1, int value2)
        {
            Data.Open();
            var position = new Position();

            // Parsing succeeds only for keys the shipped texts can read; a width that has no value
            // fails.
            Assert.Equal(head != null, Text.GetStaticManager().ParseOrderKey(key, position));
            if (head == null) return;
            Assert.Equal(head, position.Varianten.TrimEnd());
            Assert.Equal(value1, position.GetValue(1));
            Assert.Equal(value2, position.GetValue(2));
        }

        [Theory]
        [InlineData("FBAL-1500", "AL15015009010E", 1500, "")]              // a fixed length chosen, then read
        [InlineData("FBAL-1234-E-Z5", "AL150SOND9010E", 1234, "Zuschnitt 5\r\nEndkappen")]
        [InlineData("FBKS-1230-Z12", "KS150SOND9010E", 1230, "Zuschnitt 12")]
        [InlineData("FBAL-1500-X", null, 0, null)]
        [InlineData("FBKS-1234", "!", 0, null)]                             // off the raster of KS
        public void OrderKeys_WithSelectsInsertsAndAddOns(string key, string head, int length, string addOns)
        {
            SB_Stand fb = Data.Stand("FB");
            // Select M writes AL or KS, select L reads a free length for SOND or one of the fixed
            // lengths, then two add-ons: -E, and -Z with digits passed on through $1.
            Text text = Template(fb, "P1 FB", "S6 M", "C4 AL", "P0 AL", "C0 KS", "P0 KS", "P7 -",
                "S12 L", "C10 SOND", "I0 L.WERT|0|0|Right", "C0 1000 1500 2000", "I0 L.WERT|0|0|Right",
                "A13 -E|\"Endkappen\"", "A0 -Z(\\d+)|\"Zuschnitt $1\"");
            var position = new Position();

            // A "!" head marks the key whose length lies off the KS raster, which throws instead
            // of returning false.
            if (head == "!")
            {
                Assert.Throws<InvalidOperationException>(() => text.ParseOrderKey(key, position));
                return;
            }
            Assert.Equal(head != null, text.ParseOrderKey(key, position));
            if (head == null) return;
            Assert.Same(fb, position.SB_Stand);
            Assert.Equal(head, position.Varianten.TrimEnd());
            Assert.Equal(length, position.GetValue(1));
            Assert.Equal(addOns, position.AddOnText);
        }

        [Theory]
        [InlineData("FBAL-E.", "Endkappen", "P1 FBAL", "A2 -E|\"Endkappen\"", "P0 .")] // an add-on before more details
        [InlineData("FBAL.FBAL.", null, "P1 FBAL", "P2 .", "A0 -Z|\"Zuschnitt\"")]  // key left after a missed last add-on
        public void OrderKeys_OptionalAddOnsWithinTheChain(string key, string addOns, params string[] rows)
        {
            var position = new Position();

            // The result is true only when the key is consumed completely by the chain of details.
            Assert.Equal(addOns != null, Template(Data.Stand("FB"), rows).ParseOrderKey(key, position));
            if (addOns != null) Assert.Equal(addOns, position.AddOnText);
        }

        [Fact]
        public void OrderKeys_AFailedCaseLeavesNoValuesBehind()
        {
            // The case AL reads a width and then fails on "x"; the default takes the key as text.
            Text text = Template(Data.Stand("FB"), "P1 FB", "S0 M", "C5 AL", "I4 T.WERT|0|0|Right", "P0 mm", "D0 ", "P0 200x");
            var position = new Position();

            Assert.True(text.ParseOrderKey("FB200x", position));
            Assert.Equal("AL15010009010E", position.Varianten.TrimEnd()); // T of the first value, not 200
        }

        #endregion

        [Fact]
        public void AddOns_AListThatCannotBeReadLeavesTheAddOnValuesReadOnly()
        {
            Data.Open();
            // The rights of the add-on table are raised to ALL for the test and restored in
            // finally.
            TableMapping mapping = DataStorage.Connection.TableMappings.GetMappingFromType(typeof(SB_Zusatz));
            TableRights rights = mapping.Rights;
            var description = new AddOnDescription { Symbol = "X:%s", ManagerParams = "LIST DalroTo.Sales.TextTyp m_Fehlt" };
            try
            {
                mapping.Rights = TableRights.ALL;

                // A list whose member cannot be read gives no symbols and drops the table rights
                // to READ.
                Assert.Empty(description.GetSymbols());
                Assert.Equal(TableRights.READ, mapping.Rights);
                // Other descriptions still give their symbols.
                Assert.Equal(new[] { "RGR" }, AddOnDescription.GetStaticManager["RGR"].GetSymbols());
            }
            finally
            {
                mapping.Rights = rights;
            }
        }
    }
}
