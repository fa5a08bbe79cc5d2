using System;
using System.Collections;
using System.Collections.Generic;

using Dorvolia.BusinessLogic.Base;
using Dorvolia.BusinessLogic.Common;
using Dorvolia.Common;

using DS = Dorvolia.DataAccess.Base.DataStorage;
using DalroTo.Common;

namespace DalroTo.Sales
{
	/// <summary>
	/// Konfigurationsstand zur Bildung der Datanormnummern.
	/// </summary>
	public sealed class DatanormStand : SortedBO
    {
        /// <summary>
        /// Regulärer Ausdruck zur Ermittlung einer Datanormnummer; feste 15
        /// Stellen, Leerzeichen nicht erlaubt
        /// </summary>
        public const string DN_REGEXP = "^[A-Z0-9_-]{5}\\d{4}[A-Z0-9]{6}$";
		
		/// <summary>
		/// Catalogue name that the ItemGroup setter checks every entry against; the attribute on
		/// ItemGroup names the same catalogue.
		/// </summary>
		private const string ITEM_GROUP_CATALOG = "Datanormgruppen";

        private string m_Description;
        private string m_ShortTextStart;
        private string m_EncodingChars;
        private int m_Status;
        private ValueCatalogEntry m_ItemGroup;

        private bool m_Selected;
        private DateTime m_ActiveSince;
        private DateTime m_ActiveTill;
		
        private DatanormVariantenManager m_DatanormVarianten;

        /// <summary>
        /// Ist die Nummer gewählt?
        /// </summary>
        public bool Selected
        {
            get
            {
                return m_Selected;
            }
            set
            {
                m_Selected = value;
            }
        }
        /// <summary>
        /// Bezeichnung des Standes
        /// </summary>
        public string Description
        {
            get
            {
                return m_Description;
            }
            set
            {
                m_Description = value;
            }
        }
        /// <summary>
        /// Artikelnummernstart
        /// </summary>
        public string ShortTextStart
        {
            get
            {
                return m_ShortTextStart;
            }
            set
            {
                m_ShortTextStart = value;
                // Clears the cached article number start so that ArtikelnumberStart rebuilds it
                // from the new prefix on its next read.
                m_ArtikelnumberStart = null;
            }
        }
        /// <summary>
        /// Encodierungszeichen
        /// </summary>
        [System.ComponentModel.DefaultValue("0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ")]
        public string EncodingChars
        {
            get
            {
                return m_EncodingChars;
            }
            set
            {
                m_EncodingChars = value;
            }
        }
        /// <summary>
        /// Diese Datanorm gilt für diese Warengruppe (nur logische Zuweisung;
        /// nur aus Sicherheitsgründen volle OID)
        /// </summary>
        [ValueCatalogName(ITEM_GROUP_CATALOG)]
        public ValueCatalogEntry ItemGroup
        {
            get
            {
                return m_ItemGroup;
            }
            set
            {
                // A value from any other catalogue is rejected; a null value throws a
                // NullReferenceException here before the check is made.
                if (ITEM_GROUP_CATALOG != value.CatalogName)
                    throw new ArgumentOutOfRangeException("value", "Der übergebene Wertekatalogeintrag gehört zum falschen Katalog!");
                m_ItemGroup = value;
            }
        }
		/// <summary>
		/// Die im Stand verfügbaren Variantenbuchstaben sind individuell.
		/// </summary>
		public DatanormVariantenManager DatanormVarianten
		{
			get
			{
				// Created on first access; the manager is bound to this stand as its parent.
				if (m_DatanormVarianten == null)
					m_DatanormVarianten = new DatanormVariantenManager(this);
				return m_DatanormVarianten;
			}
		}
		/// <summary>
		/// Der Status zeigt an, ob der Stand gültig ist
		/// </summary>
		public DNStandStatus Status
		{
			get
			{
				return (DNStandStatus) m_Status;
			}
			set
			{
				m_Status = (int) value;
			}
		}
        /// <summary>
        /// Die Verbindung zu diesem Konfigurationsstand
        /// </summary>
        public DV_Aufruf Aufruf
        {
            get
            {
                // The parent is expected to be a DV_Aufruf; any other parent type makes this cast
                // throw.
                return (DV_Aufruf) Parent;
            }
        }
        /// <summary>
        /// Die größte mögliche Kombinationsnummer
        /// </summary>
        public int MaxKombiNumber
        {
            get
            {
                // Worked out on every call, so variants added or changed afterwards count.
                if (DatanormVarianten.Count == 0) return 0;
                // Uses the last variant in sort order, taking it as the one with the largest
                // factor. With factors 1, 3 and 6 and 4 values on the last variant, the result
                // is 6*4-1 = 23.
                DatanormVariante dn = DatanormVarianten[DatanormVarianten.Count - 1];
                return dn.Factor * dn.ValueCount - 1;
            }
        }
        private string m_ArtikelnumberStart;
        /// <summary>
        /// Artikelnummernstart
        /// </summary>
        public string ArtikelnumberStart
        {
            get
            {
                // Built lazily from the prefix and SortNr padded to four digits. "AB12C" with
                // SortNr 7 gives "AB12C0007", the first nine characters of the 15-character
                // number.
                if (String.IsNullOrEmpty(m_ArtikelnumberStart))
                    m_ArtikelnumberStart = m_ShortTextStart + SortNr.ToString("0000");
                return m_ArtikelnumberStart;
            }
        }
        /// <summary>
        /// Die größte mögliche Standardzeichen-Kombinationsnummer
        /// </summary>
        public int MaxStandardNummer
        {
            get
            {
                int retVal = 1;
                foreach (DatanormVariante dv in DatanormVarianten)
                {
                    // Counts the comma-separated standard values of each variant and multiplies
                    // them. Three variants with 2, 1 and 3 standard values give 6; a null
                    // StandardValues throws.
                    retVal *= dv.StandardValues.Count(',') + 1;
                }
                return retVal;
            }
        }

        /// <summary>
        /// Ab welchem Datum gilt dieser Stand?
        /// </summary>
        public DateTime ActiveSince
        {
            get
            {
                return m_ActiveSince;
            }
        }
        /// <summary>
        /// Ab welchem Datum ist dieser Stand ungültig?
        /// </summary>
        public DateTime ActiveTill
        {
            get
            {
                return m_ActiveTill;
            }
        }
		
		/// <summary>
		/// Die gewünschten Varianten in die Kombinationsnummer umrechnen
		/// </summary>
		/// <param name="varianten">Variantenbuchstaben in der Reihenfolge
		/// der Stellen in der Datanormnummer</param>
		/// <returns></returns>
		public int VariantenZurKombiNummer(string varianten)
		{
			int retVal = 0;
			foreach (DatanormVariante dn in DatanormVarianten)
			{
				// The whole string is passed on; IndexOf accepts a 29-character layout or exactly
				// the length of the variant.
				int pos = dn.IndexOf(varianten);
				if (pos < 0)
				{
					// Any unknown variant value makes the whole result -1, and the loop stops at
					// that point.
					retVal = -1;
					break;
				}
				// Mixed radix: each position index times the factor of its variant. checked turns
				// an overflow into an OverflowException instead of letting the value wrap.
				retVal += checked(pos * dn.Factor);
			}

			return retVal;
		}

        /// <summary>
        /// Die gewünschten Varianten in die Kombinationsnummer umrechnen
        /// </summary>
        /// <param name="ht">Zuweisung von Varianten-Symbolen und
        /// gewünschten Werten</param>
        /// <returns></returns>
        public int VariantenZurKombiNummer(Hashtable ht)
        {
            int retVal = 0;
            foreach (DatanormVariante dn in DatanormVarianten)
            {
                string wert = (string) ht[dn.Symbol];

                // A symbol that is missing or empty in the table counts as not found.
                int pos = String.IsNullOrEmpty(wert) ? -1 : dn.IndexOf(wert);
                if (pos < 0)
                {
                    // A variant with only one value falls back to index 0 when it has no entry,
                    // unless its single value is all underscores of the variant's length.
                    if (dn.ValueCount == 1 && dn.Values != new string('_',dn.Length))
                        pos = 0;
                    else
                    {
                        retVal = -1;
                        break;
                    }
                }
                retVal += checked(pos * dn.Factor);
            }

            return retVal;
        }


        /// <summary>
		/// Die Kombinationsnummer in die Varianten umrechnen
		/// </summary>
		/// <param name="kombinummer">Kombinationsnummer
		/// </param>
		/// <returns></returns>
		public string VariantenAusKombiNummer(int kombinummer)
		{
            // Checked before decoding so the division and modulo below never see a value out of
            // range.
            if (kombinummer < 0 || kombinummer > MaxKombiNumber)
                throw new ArgumentException("Die Kombinummer darf nicht negativ\noder größer als " + MaxKombiNumber.ToString() + " sein!", "kombinummer");

            // 29 underscores form the full variant layout; positions that no variant covers keep
            // their underscore.
            string retVal = new String('_', 29);
			for (int i = 0; i < DatanormVarianten.Count; i++)
			{
				DatanormVariante dn = DatanormVarianten[i];
				// Reverses the mixed radix. With factor 3 and 2 values, kombinummer 7 gives 7/3 =
				// 2 and 2%2 = 0.
				int n = kombinummer / dn.Factor;
				int pos = n % dn.ValueCount;
				// Position is 1-based; the slot of width Length is replaced, so Position+Length-1
				// must not exceed 29.
				retVal = retVal.Substring(0, dn.Position-1) + dn[pos] +
					retVal.Substring(dn.Position+dn.Length-1);
			}

			return retVal;
		}

        /// <summary>
        /// Die Artikelnummer, die für eine Kombinationsnummer steht
        /// </summary>
        /// <param name="kombinummer">Kombinationsnummer</param>
        /// <returns></returns>
        public string ArtikelNummer(int kombinummer)
        {
            if (kombinummer < 0 || kombinummer > MaxKombiNumber)
                throw new ArgumentException("Die Kombinummer darf nicht negativ\noder größer als " + MaxKombiNumber.ToString() + " sein!", "kombinummer");

            // The combination number is encoded with EncodingChars and left-padded with '0' to six
            // characters, which gives 9 + 6 = 15 characters.
            return String.Format("{0}{1}", ArtikelnumberStart,
                Conversion.IntToDatanorm(kombinummer, m_EncodingChars).
                PadLeft(6, '0'));
        }

        /// <summary>
        /// Die Kombinationsnummer, die zu einer Artikelnummer gehört.
        /// </summary>
        /// <param name="artikelnummer"></param>
        /// <returns></returns>
        public int KombiNummer(string artikelnummer)
        {
            if (String.IsNullOrEmpty(artikelnummer))
                throw new ArgumentNullException("artikelnummer");

            // The first nine characters must equal this stand's prefix plus its four-digit SortNr.
            if (!artikelnummer.StartsWith(this.ArtikelnumberStart))
                throw new ArgumentException("Die übergebene Artikelnummer ist nicht für diesen Stand!", "artikelnummer");

            // Characters 10 to 15 are decoded back with the same character set that ArtikelNummer
            // used.
            return Conversion.DatanormToInt(
                 artikelnummer.Substring(9), m_EncodingChars);
        }

        /// <summary>
        /// Die Datanorm ist mit Anpassungen verbunden
        /// </summary>
        /// <returns></returns>
        public bool IsChangeable()
        {
            for (int i = 0; i < DatanormVarianten.Count; i++)
            {
                // The stand counts as changeable as soon as one of its variants can be chosen in
                // the configurator.
                if (DatanormVarianten[i].Choosable)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Die Beschreibung
        /// </summary>
        /// <returns>Beschreibung</returns>
        public override string ToString()
        {
            return m_Description;
        }
    }

	public class DatanormStandManager : SortedBOManager
	{
		/// <summary>
		/// A process-wide cache from the nine-character prefix to its stand. There is no locking
		/// and no invalidation, so stands that are later edited or re-sorted stay cached under the
		/// old key.
		/// </summary>
		static Dictionary<string, DatanormStand> s_StandDict;

		/// <summary>
		/// Konstruktor
		/// </summary>
		/// <param name="parent">Besitzer</param>
		public DatanormStandManager(DV_Aufruf parent) :
			base(typeof(DatanormStand), parent)
		{
		}

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="parent">Besitzer</param>
        public DatanormStandManager(DV_Aufruf parent, DNStandStatus status)
            : base(typeof(DatanormStand), parent,
            new SimpleFilter("Status", (int) status))
        {
        }
        /// <summary>
		/// Konstruktor
		/// </summary>
		/// <param name="source">Zu Filternde Daten</param>
		/// <param name="parent">Besitzer</param>
        /// <param name="oids"></param>
        DatanormStandManager(BusinessObjectManager source, DV_Aufruf parent, ICollection<string> oids) : 
            base(source, parent, oids)
        {
        }

		/// <summary>
		/// Art des Konfigurationsstandes
		/// </summary>
		/// <param name="index">Index des Standes</param>
		/// <returns>Der Konfigurationsstand</returns>
		public new DatanormStand this[int index]
		{
			get
			{
				return (DatanormStand) base[index];
			}
		}
		
		/// <summary>
		/// Über das übergebene Datanorm-Muster wird ermittelt, ob das Muster zu
		/// diesem Stand gehört; bejahendenfalls wird die standardgemäße Zeichenkombination
        /// für die in der Datanormnummer enthaltenen Varianten ermittelt.
		/// </summary>
		/// <param name="datanormNumber">Das Datanormmuster (5-stellig Artikelnr.
		/// "01" oder "1" + 4-stellige Standnr. + 6-stellige Varianten)</param>
		/// <returns></returns>
		public static string GetVarianten(string datanormNumber)
		{
			// Resolves the stand from the prefix first, because the variants can only be decoded
			// with that stand's factors and encoding.
			DatanormStand stand = GetDatanormStand(datanormNumber);
			if (stand == null)
				throw new DataMisalignedException("Es wurde kein passender Datanormstand für die Nummer \"" + datanormNumber + "\" gefunden!");

            int kombi = stand.KombiNummer(datanormNumber);
            return stand.VariantenAusKombiNummer(kombi);

		}
		
		/// <summary>
		/// Über das übergebene Datanorm-Muster wird ermittelt, ob das Muster zu
		/// diesem Stand gehört.
		/// </summary>
		/// <param name="datanormNumber">Das Datanormmuster (5-stellig Artikelnr.
		/// "01" oder "1" + 4-stellige Standnr. + 6-stellige Varianten)</param>
		/// <returns></returns>
		public static DatanormStand GetDatanormStand(string datanormNumber)
		{
            if (String.IsNullOrEmpty(datanormNumber))
                throw new ArgumentNullException("datanormNumber");
			if (datanormNumber.Length != 15)
				throw new ArgumentOutOfRangeException("datanormNumber", "Die Datanormnummer ist immer 15-stellig!");
			int n;
			// Characters 6 to 9 are the SortNr. Only TryParse checks them, so a sign such as
			// "-123" is also accepted.
			if (!(int.TryParse(datanormNumber.Substring(5, 4), out n)))
				throw new ArgumentException("Stellen 6 bis 9 müssen Ziffern sein", "datanormNumber");

			DatanormStand retVal;
			string startNr = datanormNumber.Substring(0, 9);
            if (s_StandDict == null)
                s_StandDict = new Dictionary<string,DatanormStand>();
            // Returns a stand from the cache without touching the database; only prefixes not
            // found there lead to a query.
            if (s_StandDict.TryGetValue(startNr, out retVal))
                return retVal;

            // Looks for the DV_Aufruf whose stands include one with this SortNr and this
            // five-character prefix; quotes are doubled for the SQL literal.
            List<string> oids = DS.Connection.GetStringList(typeof(DV_Aufruf), 
                "m_Aufruf", 
                new ChildFilter(typeof(DatanormStand),
                    new SimpleFilter("m_SortNr", n) & 
                    new SimpleFilter("m_ShortTextStart", "='" + datanormNumber.Substring(0, 5).Replace("'", "''") + "'")));

            // Nothing is found or cached unless exactly one DV_Aufruf matches; in that case null
            // is returned.
            if (oids.Count == 1)
            {
                DV_Aufruf av = DV_Aufruf.GetStaticManager[oids[0]];
                foreach (DatanormStand dns in av.DatanormStaende)
                {
                    if (startNr == dns.ArtikelnumberStart)
                        retVal = dns;
                    // Caches every stand of that DV_Aufruf; stands cached by an earlier lookup are
                    // stored again, and of two stands sharing a prefix the later one stays.
                    s_StandDict[dns.ArtikelnumberStart] = dns;
                }
            }
            return retVal;
        }
    }

	public class DatanormVariante: SortedBO
	{
		// Multiplikationsfaktor für die Kombinationsnummer (einerseits als Info,
		// damit man die dadrauf basierenden Berechnungen nachvollziehen kann, andrerseits
		// zur entsprechenden Umrechnung)
		private int m_Factor;
		// Die Position des Datanormzeichens in der Nummer
		private int m_Position;
		// Die Länge des Datanormzeichens in der Nummer
		private int m_Length;
		// Das Symbol des Datenormzeichens laut der AV-04-CD
		private string m_Symbol;
        // Ist das Zeichen im Konfigurator anpassbar?
        private bool m_Choosable;
		// In der Länge __DatanormLength__ alle verfügbaren Zeichen in der entsprechenden
		// Reihenfolge; die Zeichen trennen einander durch Kommas
		private string m_Values;
        // Aus der Nummer herausgerechnete Zeichenkombination, wenn es sich um im Konfigurator nicht einstellbare Varianten handelt
        private string m_StdValues;

		// Collection der akzeptierten Werte (wird für die Methode "IndexOf" gebraucht,
		// damit diese die Liste nicht immer wieder neu on the fly generieren muss)
		string[] m_ValueList;

        // Für alle Varianten: Auswahl, die der Benutzer zum Befüllen der Datanormnummer/-muster vorgesehen hat
        string m_SelectedValues;

		public DatanormVariante()
		{
			// A factor of 1 is the identity for the first variant in the mixed-radix chain.
			m_Factor = 1;
		}

		/// <summary>
		/// Der Faktor, mit dem der Index des Zeichens zu multiplizieren ist, um die
		/// Kombinationsnummer zu bilden
		/// </summary>
		public int Factor
		{
			get
			{
				return m_Factor;
			}
			set
			{
				m_Factor = value;
			}
		}
		/// <summary>
		/// Die Position des Datanormzeichens in der Nummer
		/// </summary>
		public int Position
		{
			get
			{
				return m_Position;
			}
			set
			{
				m_Position = value;
			}
		}
		/// <summary>
		/// Die Länge des Datanormzeichens in der Nummer
		/// </summary>
		public int Length
		{
			get
			{
				return m_Length;
			}
			set
			{
				m_Length = value;
			}
		}
		/// <summary>
		/// Das Symbol des Datenormzeichens laut der AV-04-CD (zu finden über
		/// die Posity des Zeichens und den Konfigurationsstand)
		/// </summary>
		public string Symbol
		{
			get
			{
				return m_Symbol;
			}
			set
			{
				m_Symbol = value;
			}
		}
        /// <summary>
        /// Wird die Variante im Konfigurator angepasst?
        /// </summary>
        [System.ComponentModel.DefaultValue(false)]
        public bool Choosable
        {
            get
            {
                return m_Choosable;
            }
            set
            {
                m_Choosable = value;
            }
        }
        /// <summary>
        /// Der aus der Artikelnummer berechnete Wert
        /// </summary>
        public string StandardValues
        {
            get
            {
                return m_StdValues;
            }
            set
            {
                m_StdValues = value;
            }
        }
        /// <summary>
        /// Die gewählten Werte oder die Standardwerte
        /// </summary>
        public string SelectedValues
        {
            get
            {
                if (String.IsNullOrEmpty(m_SelectedValues))
                    m_SelectedValues = m_StdValues;
                return m_SelectedValues;
            }
            set
            {
                m_SelectedValues = value;
            }
        }
		/// <summary>
		/// In der Länge __DatanormLength__ alle verfügbaren Zeichen in der entsprechenden
		/// Reihenfolge, wie sie auch in der Nummer verwendet werden; die Zeichen trennen einander
		/// durch Kommas
		/// </summary>
		public string Values
		{
			get
			{
				return m_Values;
			}
			set
			{
				m_Values = value;
				// The split list is rebuilt on every assignment so that IndexOf and the indexer
				// match the new values; a null value throws here.
				m_ValueList = m_Values.Split(',');
                // Standard values default to the full value list as long as none have been set.
                if (m_StdValues == null || m_StdValues == String.Empty)
                    m_StdValues = value;
			}
		}

		/// <summary>
		/// Die Anzahl der verfügbaren Werte
		/// </summary>
		public int ValueCount
		{
			get
			{
                if (m_ValueList == null)
                    m_ValueList = m_Values.Split(',');
				return m_ValueList.Length;
			}
		}

		/// <summary>
		/// Index des übergebenen Wertes (oder des Wertes in der Datanormnummer an der entsprechenden
		/// Stelle, falls die Länge 29 beträgt). Achtung: dabei wird die Groß-/Kleinschreibung beachtet!
		/// </summary>
		/// <param name="value">Wert (oder ganze Datanormnummer beziehungsweise ein Wert in Länge "29", der von einer vorherigen Nummer
		/// herstammt, beispielsweise bei der Darstellung von Angeboten)</param>
		/// <returns>Der Index (&gt;= 0) beziehungsweise -1, wenn der Wert nicht ermittelt werden konnte</returns>
		public int IndexOf(string value)
		{
            if (String.IsNullOrEmpty(value))
                throw new ArgumentNullException("value");
            
            // A 29-character string is taken as the full layout, and this variant's slice is cut
            // out of it at its 1-based Position.
            if (value.Length == 29)
				value = value.Substring(m_Position - 1, m_Length);
			else if (value.Length != m_Length)
				throw new ArgumentOutOfRangeException("value", "Die Länge ist nicht korrekt; sie muss " +
                    29.ToString() + " oder " + m_Length.ToString() + "sein!");


            for (int i = 0; i < ValueCount; i++)
            {
                // The comparison is ordinal and case-sensitive.
                if (m_ValueList[i] == value)
                    return i;
            }

			return -1;
			
		}

        /// <summary>
        /// Der verfügbare Wert an der übergebenen Stelle der Werteliste
        /// </summary>
        /// <param name="index">Index des gewünschten Wertes</param>
        /// <returns>Der Wert</returns>
        public string this[int index]
        {
            get
            {
                if (m_ValueList == null)
                    m_ValueList = m_Values.Split(',');
                return m_ValueList[index];
            }
        }
    }

	public class DatanormVariantenManager : SortedBOManager
	{
		/// <summary>
		/// Konstruktor
		/// </summary>
		/// <param name="parent">Besitzer</param>
		public DatanormVariantenManager(DatanormStand parent) : base(typeof(DatanormVariante),
			parent)
		{

		}

		/// <summary>
		/// Eine neue Variante
		/// </summary>
		/// <returns></returns>
		public DatanormVariante GetNew()
		{
			return (DatanormVariante) NewBusinessObject();
		}

		/// <summary>
		/// Index des oder der passenden Varianten
		/// </summary>
		/// <param name="index">Index der gesuchten Variante</param>
		public new DatanormVariante this[int index]
		{
			get
			{
				return (DatanormVariante) base[index];
			}
		}

		/// <summary>
		/// Variante zum übergebenen Symbol
		/// </summary>
		public DatanormVariante this[string symbol]
		{
			get
			{
				for (int i = 0; i < Count; i++)
				{
					if (this[i].Symbol == symbol)
						return this[i];
				}
				return null;
			}
		}

	}
    public static class Extensions
    {
        /// <summary>
        /// Checks whether the combination is accepted by every Gueltigkeitsgruppe
        /// </summary>
        /// <param name="ggl">some Gueltigkeitsgruppen; all must be valid</param>
        /// <param name="fe">evaluator holding the combination to check</param>
        /// <returns></returns>
        public static bool IsCombinationValid(this IEnumerable<Gueltigkeitsgruppe > ggl, FormelEvaluator fe)
        {
            foreach (Gueltigkeitsgruppe gg in ggl)
            {
                // Stops at the first group that rejects the combination; an empty sequence counts
                // as valid.
                if (!(gg.KombinationGueltig(fe)))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Check if one BaseVariant is referenced in one or more Gueltigkeitsgruppen
        /// </summary>
        /// <param name="ggl">the groups to check</param>
        /// <param name="bv">the variant to look for</param>
        /// <returns>is a reference anywhere?</returns>
        public static bool IsReferenced(this IEnumerable<Gueltigkeitsgruppe> ggl, BaseVariante bv)
        {
            string symbol = bv.Symbol;
            foreach (Gueltigkeitsgruppe gg in ggl)
            {
                // Matches by symbol only, so a different variant object with the same symbol also
                // counts as referenced.
                if (gg.Varianten[symbol] != null)
                    return true;
            }

            return false;
        }
    }

    public class Gueltigkeitsformel : SortedBO
    {
        private string m_Formel;
        private static System.Text.RegularExpressions.Regex s_AutoGenerationCheck;
        /// <summary>
        /// Matches an OR chain of parenthesised terms. Each term either excludes values of one
        /// symbol with &lt;&gt; joined by AND, or lists values with = joined by OR.
        /// </summary>
        const string IS_AUTO_GENERATED_REGEX = @"(?<=(\A|OR ))\((?<s>\w+)((?<op>\<\>)""(?<w>[A-Z0-9_+-]+)""( AND \k<s>\<\>""(?<w>[A-Z0-9_+-]+)"")*\)|(?<op>\=)""(?<w>[A-Z0-9_+-]+)""( OR \k<s>\=""(?<w>[A-Z0-9_+-]+)"")*\))(?=(\Z| OR))";

        public string Formel
        {
            get
            {
                return m_Formel;
            }
            set
            {
                m_Formel = value;
            }
        }

        System.Text.RegularExpressions.MatchCollection AutoGenerationCheck()
        {
            // The compiled regex is created lazily and shared across all instances; it holds no
            // per-instance state.
            if (s_AutoGenerationCheck == null)
                s_AutoGenerationCheck = new System.Text.RegularExpressions.Regex(IS_AUTO_GENERATED_REGEX);
            return s_AutoGenerationCheck.Matches(m_Formel);
        }

        internal bool AutoGeneratedParts(out System.Text.RegularExpressions.MatchCollection mc)
        {
            mc = AutoGenerationCheck();
            if (mc.Count == 0) return false;
            // Adds 4 characters for each " OR " between consecutive matches. Three matches of
            // lengths 10, 12 and 8 must give 8+30 = 38 = Formel.Length.
            int n = ((mc.Count - 1) << 2);
            foreach (System.Text.RegularExpressions.Match m in mc)
            {
                n += m.Length;
            }
            return n == m_Formel.Length;
        }

        public bool IsAutoGenerated
        {
            get
            {
                System.Text.RegularExpressions.MatchCollection mc;
                return AutoGeneratedParts(out mc);
            }
        }
    }

    public class GueltigkeitsFormelManager : SortedBOManager
    {
        public GueltigkeitsFormelManager(Gueltigkeitsgruppe parent)
            : base(typeof(Gueltigkeitsformel), parent)
        {
        }

        public void Add(string formel)
        {
            // Null or empty formulas are ignored silently, with no object created.
            if (String.IsNullOrEmpty(formel)) return;
            Gueltigkeitsformel gf = (Gueltigkeitsformel)NewBusinessObject();
            gf.Formel = formel;
            Add(gf);
            // Each formula is saved as soon as it is added, not in a batch.
            gf.Save();
        }
    }
}
