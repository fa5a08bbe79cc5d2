/*
 * Models a business object with a name, a status and lazily created managers for variants,
 * validity groups, addon values, weight rules, product conditions and per-price-list price rules.
 * It turns a sales position or a variant combination string into a Hashtable of formula values:
 * per-variant symbols, ".INDEX", ".WERT", AVdate and addon symbols, which a FormelEvaluator then
 * reads. EnumerateParts splits partitioned variants into parts and yields one 29-character
 * combination per part while rewriting the shared Hashtable, and GetSinglePriceForDate and
 * GetWeight sum their rules over these parts. GetEnumerator walks caller-given value lists
 * depth-first and yields the combinations that pass the validity groups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Text;

using Dorvolia.BusinessLogic.Base;

using DalroTo.Common;
using Dorvolia.BusinessLogic.Common;


namespace DalroTo.Sales
{
    /// <summary>
    /// Zusammenfassung für SB_Stand.
    /// </summary>
    [DefaultProperty("Bezeichnung")]
    public sealed class SB_Stand : BusinessObject
    {
        /// <summary>
        /// Key for the evaluation date: AddZusatzwerte fills it with today's date in AV_DATE_FORMAT
        /// when the table lacks it, and GetSymbole always includes it.
        /// </summary>
        public const string AV_DATE_NAME = "AVdate";
        public const string AV_DATE_FORMAT = "yyyy-MM-dd";
        public const char PARAM_SEPARATOR = ';';

        #region Membervariablen
        private string m_Bezeichnung;
        private StandStatus m_Status;
        private DV_Aufruf m_Aufruf;

        private VariantenManager m_Varianten;
        private GueltigkeitsgruppenManager m_Gueltigkeiten;
        private SB_ZusatzManager m_ZusatzManager;
		private WeightRuleManager m_GewichtsManager;
		/// <summary>
		/// One price rule manager per price list, created on the first request by Preise and reused
		/// afterwards.
		/// </summary>
		readonly Dictionary<PriceList, PriceRuleManager> m_PreislistenRegeln;
		private ProductConditionManager m_ProductConditions;
		#endregion

		public ProductConditionManager Conditions {
			get {
				if (m_ProductConditions == null)
					m_ProductConditions = new ProductConditionManager(this);
				return m_ProductConditions;
			}
		}

		/// <summary>
        /// Erzeugt ein neues Standobjekt im Status ~Neu~.
        /// </summary>
        public SB_Stand()
        {
			// Status has no setter in this class, so a new stand keeps Neu unless code outside
			// this class changes the field.
			m_Status = StandStatus.Neu;

			m_PreislistenRegeln = new Dictionary<PriceList, PriceRuleManager>();
		}

        // ReSharper disable once InconsistentNaming
        public string Bezeichnung
        {
            get
            {
                return m_Bezeichnung;
            }
            set
            {
                m_Bezeichnung = value;
                // Null or empty names are stored as given; any other name has every '#' replaced
                // by '_', so "A#1" is stored as "A_1".
                if (!string.IsNullOrEmpty(m_Bezeichnung)) m_Bezeichnung = m_Bezeichnung.Replace('#', '_');
            }
        }

        public StandStatus Status
        {
            get
            {
                return m_Status;
            }
        }

        /// <summary>
        /// True for any status not listed in the three checks it combines, for example Neu.
        /// </summary>
        public bool IsInPreState => !IsInPostState && !IsForOffers && !IsForOrders;

        public bool IsInPostState => m_Status == StandStatus.Alt || m_Status == StandStatus.Verworfen;

        public bool IsForOffers => m_Status == StandStatus.Freigegeben || m_Status == StandStatus.FuerAngebote;

        public bool IsForOrders => m_Status == StandStatus.Freigegeben || m_Status == StandStatus.FuerAuftraege;

        public bool IsForTesting => m_Status == StandStatus.PruefungEDV || m_Status == StandStatus.FreigabeMöglich;

        /// <summary>
        /// Like the other manager properties, this creates its manager on first access without a
        /// lock; only Preise guards its cache with a lock.
        /// </summary>
        public VariantenManager Varianten
        {
            get
            {
                if (m_Varianten == null)
					m_Varianten = new VariantenManager(this);
                return m_Varianten;
            }
        }

        public GueltigkeitsgruppenManager Gueltigkeiten
        {
            get
            {
				if (m_Gueltigkeiten == null)
					m_Gueltigkeiten = new GueltigkeitsgruppenManager(this);
				return m_Gueltigkeiten;
            }
        }

        public SB_ZusatzManager ZusatzWerte
        {
            get
            {
				if (m_ZusatzManager == null)
					m_ZusatzManager = new SB_ZusatzManager(this);
				return m_ZusatzManager;
			}
        }

		public WeightRuleManager Gewichte
		{
			get
			{
				if (m_GewichtsManager == null)
				{
					m_GewichtsManager = new WeightRuleManager(this);
				}
				return m_GewichtsManager;
			}
		}

		public PriceRuleManager Preise(PriceList priceList)
		{
			// The lock covers both the lookup and the insert, so concurrent first requests for one
			// price list get the same manager instance.
			lock (m_PreislistenRegeln)
			{
				if (!m_PreislistenRegeln.TryGetValue(priceList, out var manager))
				{
					m_PreislistenRegeln[priceList] = manager = new PriceRuleManager(this, priceList);
				}
				return manager;
			}
		}

        /// <summary>
        /// Berechnet die Anzahl der Datennormen, die aus diesem Stand erzeugt werden können (Zahl der möglichen Kombinationen).
        /// </summary>
        /// <returns>Zahl der relevanten Kombinationen</returns>
        public int DataNormCount
        {
			get
			{
				// The count is the product of each variant's DatanormCount: variants with 2, 5 and
				// 4 values give 40, and a stand with no variants gives 1. The checked
				// multiplication turns an Int32 overflow into the result -1.
				int i = 1;
				try
				{
					for (int j = 0; j < Varianten.Count; j++)
					{
						i = checked(i * m_Varianten[j].DatanormCount);
					}
				}
				catch (OverflowException)
				{
					return -1;
				}
				return i;
			}
        }

        /// <summary>
        /// Erzeugt einen Bezeichnung für den Anlageaufruf in der Datenbank.
        /// </summary>
        /// <returns>Name des Anlageaufrufs</returns>
        public string ClassName => "Sheet" + OID;

		public DV_Aufruf Aufruf
        {
            get
            {
                return m_Aufruf;
            }
            internal set
            {
                m_Aufruf = value;
            }
        }

        public List<VariantenWert> GetVariantenWerte(ISalesPosition position)
        {
            // Variants whose value is not found in position.Varianten are skipped, so the list can
            // be shorter than the number of variants.
            var list = new List<VariantenWert>(Varianten.Count);

            foreach (Variante variante in m_Varianten)
            {
				VariantenWert value = variante.FindeVariantenWert(position.Varianten);
                if (value != null) list.Add(value);
            }

            return list;
        }

        public Hashtable GetFormelWerte(ISalesPosition position)
        {
            return GetFormelWerte(position, true);
        }

        /// <summary>
        /// For each variant: with no matching value, the symbol maps to the raw substring with
        /// spaces turned into '_' and ".INDEX" is set to -1. A matching value with a Sondermass
        /// slot whose size in the position is positive is stored with that size; otherwise the
        /// value's default data is stored.
        /// </summary>
        public Hashtable GetFormelWerte(ISalesPosition position, bool includeAddonValues)
        {
            var ht = new Hashtable();

            foreach (Variante variante in Varianten)
            {
				VariantenWert vw = variante.FindeVariantenWert(position.Varianten);
                if (vw == null)
                {
                    ht[variante.Symbol] = variante.GetVariantenSubstring(position.Varianten).Replace(' ', '_');
                    ht[variante.Symbol + ".INDEX"] = -1;
                }
                else if (variante.Sondermass != 0 && position.GetValue(variante.Sondermass) > 0)
                    variante.AddFormelWerte(vw, position.GetValue(variante.Sondermass), ht);
                else
                    variante.AddFormelWerte(vw, ht);
            }

            // Addon values come last so their condition and formula are evaluated against the
            // variant values already in the table.
            if (includeAddonValues) AddZusatzwerte(ht);

            return ht;
        }

		/// <summary>
		/// The date is set before the addon values are added, so AddZusatzwerte finds AVdate
		/// present and keeps this date instead of today's.
		/// </summary>
		public Hashtable GetFormelWerte(ISalesPosition position, string avDate)
		{
			var ht = GetFormelWerte(position, false);

			ht[AV_DATE_NAME] = avDate;

			AddZusatzwerte(ht);

			return ht;
		}


		/// <summary>
		/// werte is indexed by each variant's Sondermass, so it must be longer than the largest
		/// Sondermass in use. Unlike the position overload, unmatched substrings keep their spaces.
		/// </summary>
		public Hashtable GetFormelWerte(string variantenkombination, int[] werte)
        {
            var ht = new Hashtable();

            foreach (Variante variante in Varianten)
            {
                VariantenWert vw = variante.FindeVariantenWert(variantenkombination);
                if (vw == null)
                {
                    ht[variante.Symbol] = variante.GetVariantenSubstring(variantenkombination);
                    ht[variante.Symbol + ".INDEX"] = -1;
                }
                else if (variante.Sondermass != 0 && werte[variante.Sondermass] > 0)
                    variante.AddFormelWerte(vw, werte[variante.Sondermass], ht);
                else
                    variante.AddFormelWerte(vw, ht);
            }

            AddZusatzwerte(ht);

            return ht;
        }

        public Hashtable GetFormelWerte(string variantenkombination)
        {
            var ht = new Hashtable();
            foreach (Variante variante in Varianten)
            {
				VariantenWert vw = variante.FindeVariantenWert(variantenkombination);
                if (vw == null)
                {
                    ht[variante.Symbol] = variante.GetVariantenSubstring(variantenkombination);
                    ht[variante.Symbol + ".INDEX"] = -1;
                }
                else
                {
                    // Without outside sizes, the value's own Wert is used. For a special-measure
                    // variant with rasters it is capped to the active raster's Max: Wert 1200 with
                    // Max 1000 stores 1000. AktivesRaster sees only the variants already added to
                    // ht in this loop.
                    int value = vw.Wert;
                    if (variante.Sondermass > 0 && variante.Raster.Count > 0)
					{
						VariantenRaster raster = variante.AktivesRaster(ht);
						if (raster != null && value > raster.Max)
						{
							value = raster.Max;
						}
                    }

                    variante.AddFormelWerte(vw, value, ht);
                }
            }

			AddZusatzwerte(ht);

			/* jetzt wird doch korrigiert, darf aber nur die eigene Variante betreffen! */
            foreach (Variante variante in Varianten)
            {
                // Second pass, after the addon values exist: a raster-bound special-measure
                // variant has its ".WERT" passed through Correct of the raster that is active for
                // the full table, and is rewritten only when the corrected number differs.
                if (variante.Sondermass == 0) continue;
                VariantenWert vw = variante.FindeVariantenWert(ht);
                if (vw == null || !vw.FuerRaster) continue;
                VariantenRaster raster = variante.AktivesRaster(ht);
                if (raster == null) continue;

                // Assumes ".WERT" was stored as an int by AddFormelWerte in the first pass.
                int value = (int)ht[variante.Symbol + ".WERT"];
                int korrekt = raster.Correct(value);

                if (value != korrekt)
                    variante.AddFormelWerte(vw, korrekt, ht);
            }

            return ht;
        }

        public List<string> GetSymbole()
        {
            return GetSymbole(false);
        }

        public List<string> GetSymbole(bool includeAddOnSymbols)
        {
            // Variant symbols come first in variant order, then AVdate once, then, on request,
            // addon symbols not already listed.
            var list = new List<string>(Varianten.Count);
            foreach (Variante variante in m_Varianten)
                list.AddRange(variante.GetSymbole());

            if (!list.Contains(AV_DATE_NAME))
                list.Add(AV_DATE_NAME);

            if (includeAddOnSymbols)
            {
                foreach (SB_Zusatz zusatz in ZusatzWerte)
                {
                    if (!list.Contains(zusatz.Symbol))
                        list.Add(zusatz.Symbol);
                }
            }

            return list;
        }

        public void AddZusatzwerte(Hashtable ht)
        {
            AddZusatzwerte(new FormelEvaluator(ht));
        }

        public void AddZusatzwerte(FormelEvaluator fe)
        {
            Hashtable ht = fe.Hashtable;

            // Date defaults are only added, never overwritten, so a caller-supplied AVdate wins.
            if (!ht.Contains(AV_DATE_NAME))
                ht.Add(AV_DATE_NAME, DateTime.Today.ToString(AV_DATE_FORMAT));

            foreach (Variante variante in Varianten)
			{
				// Partitions add their symbols before the addon formulas run, so those formulas
				// can use them.
				variante.Partition?.AddSymbols(fe);
            }

            // Addons run in list order; each one whose Auszuwerten condition evaluates true stores
            // the real value of its Formel under its Symbol.
            for (int i = 0; i < ZusatzWerte.Count; i++)
            {
                SB_Zusatz zusatz = ZusatzWerte[i];
                if (!fe.Formelauswerten(zusatz.Auszuwerten)) continue;
                ht[zusatz.Symbol] = fe.ParseRealValue(zusatz.Formel);
            }
        }

        public void AddZusatzwerte(Hashtable ht, string filter)
        {
            AddZusatzwerte(new FormelEvaluator(ht), filter);
        }

        /// <summary>
        /// Differs from the unfiltered overload: only addons whose Symbol starts with filter are
        /// evaluated, and neither the AVdate default nor partition symbols are added. GetEnumerator
        /// uses the prefix "Symbol:" here.
        /// </summary>
        public void AddZusatzwerte(FormelEvaluator fe, string filter)
        {
            Hashtable ht = fe.Hashtable;

            for (int i = 0; i < ZusatzWerte.Count; i++)
            {
                SB_Zusatz zusatz = ZusatzWerte[i];
                if (!zusatz.Symbol.StartsWith(filter)) continue;
                if (!fe.Formelauswerten(zusatz.Auszuwerten)) continue;
                ht[zusatz.Symbol] = fe.ParseRealValue(zusatz.Formel);
            }

        }

		public string GetStartVarianten()
		{
			// Unset positions of the 29-character result stay spaces, including those of a variant
			// with no values.
			var sb = new StringBuilder(new string(' ', 29));
			for (int i = 0; i < Varianten.Count; i++)
			{
				Variante var = Varianten[i];
				VariantenWert vw = null;

				for (int j = 0; j < var.VariantenWerte.Count; j++)
				{
					VariantenWert vw2 = var.VariantenWerte[j];
					// Takes the first value flagged IstStandard, or else the first value in the
					// list.
					if (vw == null || vw2.IstStandard) vw = vw2;
					if (vw2.IstStandard) break;
				}

				vw?.SetVariantSubString(sb);

			}
			return sb.ToString();
		}

        public IEnumerable EnumerateParts(FormelEvaluator fe)
        {
            // fe is required because its Hashtable is both read and rewritten during the
            // enumeration.
            if (fe == null) throw new ArgumentNullException("fe", "Es wurde kein Formelauswerter übergeben!");
            Hashtable ht = fe.Hashtable;

            // Starts from the combination already in ht, with '_' at positions no variant in the
            // table fills.
            var sVarianten = new StringBuilder(new string('_', 29));

            var vars = new List<Variante>();
			var werte = new List<int[]>();
			var ori_werte = new List<int>();
			var ori_Keys = new List<string>();
			var dependants = new List<VariantPartition>();

            foreach (Variante variante in Varianten)
			{
				if (ht.ContainsKey(variante.Symbol))
					variante.FindeVariantenWert(ht).SetVariantSubString(sVarianten);

				VariantPartition vp = variante.Partition;
				if (vp == null)
					continue;
				// A partitioned variant must have its ".WERT" stored as an int in the table.
				var oriSize = (int)ht[ variante.Symbol + ".WERT" ];
				var ints = vp.GetParts(oriSize, fe);
				// Only partitions that yield at least two part sizes take part; a single part
				// leaves the variant as it is.
				if (ints == null || ints.Length < 2)
					continue;
				
				vars.Add(variante);
				werte.Add(ints);
				ori_werte.Add(oriSize);
				ori_Keys.Add((string)ht[variante.Symbol]);
				// Partitions with PartsLike must later use the same part index as the variant they
				// follow.
				if (vp.PartsLike != null)
					dependants.Add(vp);
			}

			if (vars.Count == 0)
            {
                // With nothing to split, exactly one combination, the current one, is yielded.
                yield return sVarianten.ToString();
                yield break;
            }

			var indizes = new List<int>(vars.Count);
            for (int i = 0; i < vars.Count; i++)
            {
                indizes.Add(0);
            }

            int level = 0;

            try
				{
					// Depth-first odometer: each level writes its current part size into ht and
					// the combination, then descends; the last level yields. Then the deepest
					// index advances; on passing its end it resets to 0 and the level above
					// advances, until level drops below 0. Two variants with 2 and 3 parts yield
					// (0,0), (0,1), (0,2), (1,0), (1,1), (1,2).
					while (level >= 0)
					{
						Variante v = vars[level];
						int size = werte[level][indizes[level]];
						VariantenWert vwe = v.FindeVariantenWert(size);

						v.AddFormelWerte(vwe, size, ht);
						vwe.SetVariantSubString(sVarianten);

						if (level == vars.Count - 1)
						{
							bool good = true;
							foreach (var item in dependants)
							{
								// A dependent variant passes only when its part index equals its
								// leader's: with two parts each, only (0,0) and (1,1) are yielded.
								good &= indizes[vars.IndexOf(item.Variante)] == indizes[vars.IndexOf(item.PartsLike)];
							}
							// ht holds this part's values only while the consumer handles the
							// yielded string, so the consumer must read ht within the same
							// iteration step.
							if (good)
								yield return sVarianten.ToString();
						}
						else
						{
							level++;
							continue;
						}

						while (++indizes[level] >= werte[level].Length)
						{
							indizes[level--] = 0;
							if (level < 0)
								break;
						}
					}
				}

            finally
            {
                // Runs when the enumeration ends, throws, or is disposed early by a breaking
                // foreach, and puts each split variant's original key and size back into ht.
                for (int i = 0; i < vars.Count; i++)
                {
                    Variante v = vars[i];
					v.AddFormelWerte(v.FindeVariantenWert(ori_Keys[i]), ori_werte[i], ht);
                }
            }
        }

		public decimal GetSinglePriceForDate(int amount, FormelEvaluator fe, PriceList priceList, DateTime date)
		{
			// Without a price list the price is 0.
			if( priceList == null )
				return decimal.Zero;
			// Base prices and extra charges (surcharges and addon prices) are summed over all parts.
			int basePrices = 0;
			int extraCharges = 0;

			Hashtable ht = fe.Hashtable;

			PriceRuleManager prm = Preise(priceList);

			// OnlyOnce rules are counted for the first part only.
			bool firstTime = true;

			foreach (string sVarianten in EnumerateParts(fe))
			{
				// The cache is cleared because EnumerateParts has just rewritten the table for
				// this part.
				fe.ClearCache();

				int sum = 0;
				int extraCharge = 0;

				foreach (PriceRule pr in prm)
				{
					if (pr.OnlyOnce && !firstTime)
						continue;

					PriceDetail pd = pr.GetDetail(amount, sVarianten, null, fe, date);

					if (pd == null)
					{
						// A missing price is ignored for addon prices, for a rule whose condition
						// is false, or for an amount factor evaluating to "0"; any other missing
						// price throws DataException.
						if (pr.Preistyp == PriceType.AddonPrice || !fe.Formelauswerten(pr.Condition.Formula) ||
							fe.ParseValue(pr.AmountFactor) == "0")
							continue;
						throw new DataException("Für die Preisregel \"" + pr.Bezeichnung + "\" wurde kein Preis gefunden!\r\n");
					}

					int preis = pd.Preis;

					Variante farbvariante = pr.ColorVariant;

					if (farbvariante != null)
					{
						string symbol = farbvariante.Symbol + ".WERT";

						if (!ht.ContainsKey(symbol))
							throw new ArgumentException("Das Symbol " + symbol + " fehlt!");

						int farbwert = (int)ht[symbol];
					    
						VariantenWert vwe = farbvariante.FindeVariantenWert(ht);

					    if (vwe == null)
					        throw new ArgumentOutOfRangeException("fe", "Variantenwert für Variante " + symbol + " nicht gefunden!");

					    // The colour factor applies only to a raster-bound value from 1000 up to
					    // 9998.
					    if (vwe.FuerRaster && farbwert >= 1000 && farbwert < 9999)
						{
							var color = RALColor.GetStaticManager.FindColor(farbwert);

							if (color == null)
								throw new ArgumentOutOfRangeException("fe", "Für das Symbol " + symbol + " wurde keine RAL-Farb-Nummer übergeben!");

							// ColorFactor acts as a percentage with integer truncation: price 2500
							// with factor 120 gives 3000, and with factor 3 gives 75.
							preis = preis * priceList.ColorFactor(color.ColorType);
							preis /= 100;

							// A scaled price below 100 ends the whole calculation with the result
							// -2, dropping all sums.
							if (preis < 100)
								return new decimal(-2);
						}
					}

				    switch (pr.Preistyp)
				    {
				        case PriceType.BasePrice:
				            {
				                sum += preis;
				                break;
				            }
				        case PriceType.ExtraCharge:
				            {
				                // An extra charge is figured on the base prices summed so far in
				                // this part, so only base price rules met earlier in the rule
				                // order count.
				                extraCharge += RoundPart(sum, preis);
				                break;
				            }
				        case PriceType.AddonPrice:
				            {
				                extraCharge += preis;
				                break;
				            }
				    }
				}

				basePrices += sum;
				extraCharges += extraCharge;

				firstTime = false;
			}

			// The integer sum is converted to decimal before dividing by PeriodDivisor, so the
			// division is not truncated.
			decimal d = (basePrices + extraCharges);

			return d / priceList.PeriodDivisor;
		}

		/// <summary>
		/// Computes price × factor / 10000, rounded half away from zero: 12345 with factor 250
		/// gives 308.625, rounded to 309.
		/// </summary>
		private static int RoundPart(int price, int factor)
		{
			return (int)Math.Round(price * 0.0001 * factor, 0, MidpointRounding.AwayFromZero);
		}

        /// <summary>
        /// Sums the integer results of the weight rules over all parts, counting OnlyOnce rules
        /// only for the first part, and divides by 1000: a sum of 2500 returns 2.5.
        /// </summary>
        public double GetWeight(Hashtable ht)
        {
            FormelEvaluator fe = new FormelEvaluator(ht);
            int w = 0;
		    bool firstTime = true;
			foreach (string sVarianten in EnumerateParts(fe))
            {
                foreach (WeightRule gwr in Gewichte)
                {
                    if(firstTime || !gwr.OnlyOnce)
					    w += gwr.GetWeight(fe);
                }
			    firstTime = false;
            }

            return Convert.ToDouble(w) / 1000d;
        }

        /// <summary>
        /// Variant positions are 1-based, so each stored key is written at Position-1 over a
        /// 29-character template of blank.
        /// </summary>
        public string GetVariantCombi(Hashtable ht, char blank = '?')
        {
            var combi = new StringBuilder(new string(blank, 29));

            foreach (Variante variante in Varianten)
            {
				if (ht.ContainsKey(variante.Symbol))
					// ReSharper disable once PossibleNullReferenceException
					Conversion.Overwrite(combi, variante.Position - 1, (string)ht[variante.Symbol]);
            }

            return combi.ToString();
        }

		public string GetVariantComboWithParameters(ISalesPosition sp)
		{
			string[] parms = new string[5];

			// Standardvarianten setzen
			parms[0] = Conversion.Translate(sp.Varianten, "_ ", "..");

			foreach (Variante variante in Varianten)
			{
				if (variante.Sondermass == 0)
					continue;
				// A size of 0 in the position falls back to the Wert of the value matched from the
				// combination.
				int size = sp.GetValue(variante.Sondermass);
				if (size == 0)
				{
					VariantenWert vwe = variante.VariantenWerte[sp.Varianten];
					if (vwe != null)
						size = vwe.Wert;
				}
				if (size > 0)
					parms[variante.Sondermass] = size.ToString();
			}

			// Slot 0 holds the combination, and slots 1 to 4 are indexed by Sondermass. Null slots
			// join as empty strings and trailing separators are trimmed: only slot 2 set gives
			// "combo;;1200".
			return String.Join(";", parms).TrimEnd(';');
		}



		/// <summary>
		/// Every variant's symbol must be in ht, and a special-measure variant also needs an int
		/// ".WERT"; the result has the same layout as the position overload.
		/// </summary>
		public string GetVariantComboWithParameters(Hashtable ht)
		{
			string[] parms = new string[5];

			var sb = new StringBuilder(new string('.', 29));

			foreach (Variante variante in Varianten)
			{
				Conversion.Overwrite(sb, variante.Position - 1, (string)ht[variante.Symbol]);

				if (variante.Sondermass == 0) continue;

				var val = (int)ht[variante.Symbol + ".WERT"];

				if (val > 0) parms[variante.Sondermass] = val.ToString();
			}

			// Blanks from the table and from the template both end up as '.'.
			sb.Replace('_', '.');

			parms[0] = sb.ToString();

			return String.Join(";", parms).TrimEnd(';');
		}


		/// <summary>
        /// Liefert die Teil-Variantenkombination für die angegebenen Symbole.
        /// </summary>
        /// <param name="combi"></param>
        /// <param name="symbols"></param>
        /// <returns></returns>
        public string GetSubCombination(string combi, IEnumerable<string> symbols)
        {
            // Concatenates each symbol's substring in the given order; GetFullCombination reverses
            // this.
            var sb = new StringBuilder();
            foreach (string sym in symbols)
            {
                sb.Append(Varianten[sym].GetVariantenSubstring(combi));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns variants outside vars that are connected through validity groups to more than
        /// one variant in vars; fewer than two input variants give an empty list. For example, A
        /// and B each sharing a group with C make C's count 2, so C is returned.
        /// </summary>
        public List<Variante> FindLimitingVariants(List<Variante> vars)
        {
            int maxSortVal = 0;
            int[] vCount = new int[Varianten.Count];

            if (vars == null) throw new ArgumentNullException("vars", "Es wurden keine Varianten übergeben!");

            var list = new List<Variante>();

            if (vars.Count < 2) return list;

            foreach (Variante v in vars)
            {
                if (v.SortNr > maxSortVal) maxSortVal = v.SortNr;
                List<Variante> used = FindConnectedVariants(v);
                foreach (Variante u in used)
                {
                    // Relies on SortNr being the 1-based position of the variant in Varianten,
                    // since the counts are read back with Varianten[i].
                    vCount[u.SortNr - 1]++;
                }
            }

            for (int i = 0; i < vCount.Length; i++)
            {
                if (vCount[i] <= 1) continue;

                Variante v = Varianten[i];
                if (!vars.Contains(v))
                    list.Add(v);
            }

            return list;
        }

        /// <summary>
        /// Collects, without duplicates, every variant of each validity group for which
        /// Beeinflusst(var) is true, then removes var itself.
        /// </summary>
        public List<Variante> FindConnectedVariants(Variante var)
        {
            if (var == null) throw new ArgumentNullException("var", "Es wurde keine Variante übergeben!");
            if (!Varianten.Contains(var)) throw new ArgumentException("Die übergebenen Varianten müssen zu diesem Stand gehören!", "var");

            var list = new List<Variante>();

            foreach(Gueltigkeitsgruppe grp in Gueltigkeiten)
            {
                if (grp.Beeinflusst(var))
                {
                    foreach (Gueltigkeitsvariante vari in grp.Varianten)
                    {
                        if (!list.Contains(vari.Variante)) list.Add(vari.Variante);
                    }
                }
            }
            if (list.Count > 0) list.Remove(var);

            return list;
        }

        public string GetFullCombination(string subCombination, string[] symbols, char blank = '_')
        {
            // Reads Laenge characters per symbol from subCombination in order: symbols A (length
            // 2, position 5) and B (length 1, position 1) with "XYZ" put "XY" at indices 4 and 5
            // and "Z" at index 0.
            var sb = new StringBuilder().Append(blank, 29);

            int pos = 0;
            foreach (string sym in symbols)
            {
                Variante variante = Varianten[sym];
                if (variante == null) throw new ArgumentException("Es wurde keine Variante mit dem Symbol " + sym + " gefunden!", "symbols");
                Conversion.Overwrite(sb, variante.Position - 1, subCombination.Substring(pos, variante.Laenge));
                pos += variante.Laenge;
            }

            return sb.ToString();
        }

		/// <summary>
		/// Liefert die Bezeichnung.
		/// </summary>
		/// <returns>Bezeichnung</returns>
		public override string ToString()
		{
			return m_Bezeichnung;
		}


        /// <summary>
        /// Yields each combination from the product of the werte lists that passes the validity
        /// groups, searching depth-first and pruning a subtree as soon as one level fails. Values
        /// are written into ht as the search goes, and ht keeps the last values tried afterwards.
        /// </summary>
        public IEnumerable GetEnumerator(List<Variante> vars, List<List<VariantenWert>> werte, Hashtable ht, SalesDepartment department = SalesDepartment.All)
        {
            if (vars == null) throw new ArgumentNullException("vars", "Es wurde keine Variantenliste übergeben!");
            if (werte == null) throw new ArgumentNullException("werte", "Es wurde keine Variantenwertliste übergeben!");
            if (ht == null) throw new ArgumentNullException("ht", "Es wurde keine Hashtabelle übergeben!");
            if (vars.Count != werte.Count) throw new ArgumentException("Varianten- und Werteliste müssen gleich mächtig sein!");

            var sVarianten = new StringBuilder(new string('_', 29));
            foreach (Variante variante in Varianten)
            {
                if (ht.ContainsKey(variante.Symbol))
                    variante.FindeVariantenWert(ht).SetVariantSubString(sVarianten);
            }

            if (vars.Count == 0)
            {
                yield return sVarianten.ToString();
                yield break;
            }

            FormelEvaluator fe = new FormelEvaluator(ht);

            // Each active group is checked at the deepest vars level among its variants, so it is
            // tested once all of them are set. A group over vars[0] and vars[2] is checked at
            // level 2, and a group using a variant outside vars is never checked.
            var gruppen = new List<List<Gueltigkeitsgruppe>>();
            for (int i = 0; i < vars.Count; i++) gruppen.Add(new List<Gueltigkeitsgruppe>());

			foreach (Gueltigkeitsgruppe gg in Gueltigkeiten)
            {
                if (!gg.IsActiveFor(department)) continue;

                int maxIndex = -1;
                foreach (Gueltigkeitsvariante gv in gg.Varianten)
                {
                    int index = vars.IndexOf(gv.Variante);
                    if (index > maxIndex) maxIndex = index;
                    if (index < 0)
                    {
                        maxIndex = -1;
                        break;
                    }
                }

                if (maxIndex >= 0)
                    gruppen[maxIndex].Add(gg);
            }

            var indizes = new List<int>(vars.Count);
            for (int i = 0; i < vars.Count; i++)
            {
                indizes.Add(0);
            }

            int level = 0;
            while (level >= 0)
            {
                Variante v = vars[level];
                VariantenWert vwe = werte[level][indizes[level]];
                v.AddFormelWerte( vwe, ht );
                
                bool bGood = true;

                // Addons prefixed "Symbol:" are evaluated on a copy of the table and copied back
                // with ':' turned into '.', so "B:WERT" lands in "B.WERT".
                if (v.Sondermass > 0)
                {
					var addOnValues = new Hashtable(ht);
                    string start = v.Symbol + ":";
                    AddZusatzwerte(addOnValues, start);
                    foreach (string key in addOnValues.Keys)
                    {
                        if (key.StartsWith(start))
                        {
                            ht[key.Replace(':', '.')] = addOnValues[key];
                        }
                    }

                    int value = (int)ht[v.Symbol + ".WERT"];
                    // A raster-bound value whose computed ".WERT" differs from its own Wert is
                    // kept only if some raster with a true condition matches that number.
                    if (vwe.FuerRaster && value != vwe.Wert)
                    {
                        bGood = false;
                        foreach (VariantenRaster raster in v.Raster)
                        {
                            if (fe.Formelauswerten(raster.Auszuwerten))
                            {
                                // bGood starts false here, so the OR accepts the value once any
                                // active raster matches.
                                bGood = bGood || raster.Matches(value);
                            }
                        }
                        if (bGood)
                        {
                            v.AddFormelWerte(vwe, value, ht);
                        }
                    }
                }

                // A failing value skips the descent, and the odometer below moves on to the next
                // value at this level.
                if (bGood && gruppen[level].IsCombinationValid(fe))
                {
                    vwe?.SetVariantSubString(sVarianten);

                    if (level == vars.Count - 1)
                        yield return sVarianten.ToString();
                    else
                    {
                        level++;
                        continue;
                    }
                }

                // Same carry logic as in EnumerateParts: an exhausted level resets to 0 and the
                // level above advances.
                while (++indizes[level] >= werte[level].Count)//am Ende der Liste angekommen => emporzaehlen
                {
                    indizes[level--] = 0;

                    if (level < 0)
                        break;
                }
            }   
        }

        /// <summary>
        /// Reverses the base ordering, so sorting puts stands in the opposite order to what the
        /// base comparison gives.
        /// </summary>
        public override int CompareTo(object obj)
        {
            return -(base.CompareTo(obj));
        }
    }
}
