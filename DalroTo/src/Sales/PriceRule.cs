using System;
using System.Collections;
using System.ComponentModel;
using System.Text;
using System.Threading;
using Dorvolia.BusinessLogic.Base;
using Dorvolia.BusinessLogic.Common;
using DalroTo.Common;

namespace DalroTo.Sales
{
    [DefaultProperty("Bezeichnung")]
    public sealed class PriceRule : SortedBO
    {
        /// <summary>
        /// Template for the combination string; only the positions covered by this rule's variants
        /// are overwritten, every other position keeps the template character.
        /// </summary>
        private const string C_BLANK_COMBI = "_____________________________";
        /// <summary>
        /// Default amount factor expression, so a new rule applies once per ordered unit unless
        /// changed.
        /// </summary>
        private const string NEW_AMOUNT_FACTOR = "1";
        private string m_Bezeichnung;
        [SourceManager("Conditions")]
        private ProductCondition m_Condition;
        private PriceType m_Preistyp;
        private double m_Factor;
        private string m_AmountFactor;
        private bool m_OnlyOnce;
        private PriceVariantManager m_PreisVarianten;
        private PriceScaleManager m_PreisStaffel;
        private DateTime m_NextReload;
        private bool m_ColorCheckDone;
        private Variante m_ColorVariant;

        /// <summary>
        /// A new rule starts with an amount factor expression of "1" and a numeric factor of 1.
        /// </summary>
        public PriceRule()
        {
            m_AmountFactor = NEW_AMOUNT_FACTOR;
            m_Factor = 1;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the price rule should only once applied.
        /// </summary>
        /// <value><see langword="true"/> if the price rule should only once applied; otherwise, <see langword="false"/>.</value>
        public bool OnlyOnce
        {
            get { return m_OnlyOnce; }
            // Extra charges are never applied only once, so assigning true to a rule of type
            // ExtraCharge stores false. Setting Preistyp afterwards does not recheck this flag.
            set { m_OnlyOnce = value && !(m_Preistyp == PriceType.ExtraCharge); }
        }

        /// <summary>
        /// Gets or sets an expression providing a factor for the ordered amount.<para/>
        /// When this value evaluates to <c>0</c> the price rule will not be applied. Any other value will be multiplied by the ordered amount.<para/>
        /// Hence this value can be set to <c>1</c> if the price rule should always be applied, <c>[OLAge] / 6</c> if every six months, etc.
        /// </summary>
        /// <value>The expression providing a factor for the ordered amount.</value>
        [DefaultValue(NEW_AMOUNT_FACTOR)]
        public string AmountFactor
        {
            get { return m_AmountFactor; }
            set { m_AmountFactor = value; }
        }

        /// <summary>
        /// Gets the parent business object of type <see cref="SB_Stand"/>.
        /// </summary>
        public new SB_Stand Parent
        {
            get { return (SB_Stand)base.Parent; }
        }

        [DefaultValue(1d)]
        public double Factor
        {
            get { return m_Factor; }
            set { m_Factor = value; }
        }

        public string Bezeichnung
        {
            get { return m_Bezeichnung; }
            set { m_Bezeichnung = value; }
        }

        public ProductCondition Condition
        {
            get { return m_Condition; }
            set { m_Condition = value; }
        }

        /// <summary>
        /// Falls back to the stand's first condition when none is set and stores it in the rule.
        /// Returns an empty formula if the stand has no conditions.
        /// </summary>
        public string Auszuwerten
        {
            get
            {
                if (m_Condition == null)
                {
                    if (Parent.Conditions.Count == 0)
                        return string.Empty;

                    m_Condition = Parent.Conditions[0];
                }
                return m_Condition.Formula;
            }
        }

        /// <summary>
        /// Gets the manager containing all potential variances to be checked for each <see cref="PriceDetail"/>.
        /// </summary>
        public PriceVariantManager Varianten
        {
            get
            {
                // The manager is created and stored before BuildFactors runs, because BuildFactors
                // reads Varianten again and would otherwise recurse endlessly.
                if (m_PreisVarianten == null)
                {
                    m_PreisVarianten = new PriceVariantManager(this);
                    BuildFactors();
                }
                return m_PreisVarianten;
            }
        }

        /// <summary>
        /// Gets the price tiers for this rule.
        /// </summary>
        public PriceScaleManager MengenStaffel
        {
            get
            {
                // The lock on the stand serialises building and the daily reload. The busy wait
                // below covers readers that arrive while Loaded is false.
                lock (Parent)
                {
                    if (m_PreisStaffel == null)
                    {
                        // The tiers are stored before BuildArrays runs, because BuildArrays
                        // iterates m_PreisStaffel directly.
                        m_PreisStaffel = new PriceScaleManager(this);
                        BuildArrays();
                        m_NextReload = DateTime.Today.AddDays(1);
                        m_PreisStaffel.Loaded = true;
                    }
                    else
                    {
                        // The reload happens on the first access from the stored next-day date on,
                        // also after a reload that threw and left Loaded false.
                        if (DateTime.Today >= m_NextReload)
                        {
                            m_PreisStaffel.Loaded = false;
                            int count = m_PreisStaffel.Count;
                            m_PreisStaffel.RefreshData();
                            // Only scales appended by the refresh get arrays. The existing scales
                            // keep the arrays they were built with.
                            if (count < m_PreisStaffel.Count)
                                BuildArrays(count);
                            m_NextReload = DateTime.Today.AddDays(1);
                            m_PreisStaffel.Loaded = true;
                        }
                        else
                        {
                            while (!m_PreisStaffel.Loaded)
                                Thread.Sleep(50);
                        }
                    }
                }
                return m_PreisStaffel;
            }
        }

        /// <summary>
        /// Gets or sets the type of the price rule.
        /// </summary>
        /// <value>One of <see cref="PriceType"/> enumeration values.</value>
        [DefaultValue(PriceType.BasePrice)]
        public PriceType Preistyp
        {
            get { return m_Preistyp; }
            set { m_Preistyp = value; }
        }

        /// <summary>
        /// Gets the color variant or <see langword="null"/> if no color variant is available.
        /// </summary>
        public Variante ColorVariant
        {
            get
            {
                // Da es sehr oft geprüft wird, ob es sich um eine Farbvariante handelt, wird dies nun gecacht, um Leistung zu sparen.
                if (!m_ColorCheckDone)
                {
                    // The formula symbols are checked first, then the rule's own variants. The
                    // setter throws if two different RAL variants are found.
                    foreach (string s in FormelEvaluator.GetUsedSymbols(Auszuwerten))
                    {
                        Variante form = Parent.Varianten[s];
                        if (form != null && form.IsRALVariant())
                        {
                            ColorVariant = form;
                        }
                    }
                    foreach (PriceVariant v in Varianten)
                    {
                        if (v.Variante.IsRALVariant())
                        {
                            ColorVariant = v.Variante;
                        }
                    }
                    m_ColorCheckDone = true;
                }
                return m_ColorVariant;
            }
            private set
            {
                // Setting the same variant again is allowed. Setting a second, different variant
                // throws.
                if (m_ColorVariant != null && !m_ColorVariant.Equals(value))
                    throw new InvalidOperationException("Es gibt mehr als eine Farb-Variante!");
                m_ColorVariant = value;
            }
        }

        /// <summary>
        /// Returns <see langword="true" /> if at least one variant is size dependant.
        /// </summary>
        /// <value><see langword="true" />If at least one variant is size dependant; otherwise, <see langword="false" />.</value>
        public bool IsSizeDependant
        {
            get // Maßabhängig?
            {
                bool isSizeDependant = false;
                foreach (PriceVariant v in Varianten)
                {
                    // A rule counts as size dependent as soon as any of its variants uses the unit
                    // "mm".
                    isSizeDependant |= v.Variante.Unit == "mm";
                }
                return isSizeDependant;
            }
        }

        /// <summary>
        /// Calculates the index of the <see cref="PriceDetail"/> based on its variances.
        /// </summary>
        /// <param name="ht">The hashtable with the variances of the <see cref="PriceDetail"/>, e.g. <c>[sheet.B] = [60]</c>.</param>
        /// <returns>The array index of the <see cref="PriceDetail"/> or a negative value if a wrong variant is given <b>or</b> a wrong
        /// value for the variant is contained in the hashtable, e.g. <c>KleinePunkte = ausgeschlossen</c>.</returns>
        private int GetIndex(Hashtable ht)
        {
            int index = 0;
            foreach (PriceVariant variant in Varianten)
            {
                // Each variant symbol must have an ".INDEX" entry in the table; the unboxing cast
                // throws if it is missing. A negative entry is passed back unchanged as the
                // failure code.
                int idx = (int)ht[variant.Symbol + ".INDEX"];
                if (idx < 0) return idx;
                // Mixed-radix index. For example, with factors 1 and 3 and indexes 2 and 1, the
                // result is 2 + 3·1 = 5.
                index += variant.Factor * idx;
            }
            return index;
        }

        /// <summary>
        /// Calculates the factors needed to evaluate the array index based on the variants of this <see cref="PriceVariant"/>.
        /// </summary>
        /// <returns>The array size.</returns>
        private int BuildFactors()
        {
            // Each variant's factor is the product of the value counts of the variants before it.
            // For example, counts 3 and 4 give factors 1 and 3 and an array size of 12. If any
            // variant has zero values, the array size becomes 0.
            int factor = 1;
            foreach (PriceVariant variant in Varianten)
            {
                variant.Factor = factor;
                factor *= variant.Variante.VariantenWerte.Count;
            }
            return factor;
        }

        /// <summary>
        /// Builds the price arrays and calculates the needed variant factors.
        /// </summary>
        /// <param name="start">The first to be built.</param>
        private void BuildArrays(int start = 0)
        {
            int arraySize = BuildFactors();
            // Starting at start rebuilds only the scales from that position onwards, but the
            // factors are always recomputed for all variants.
            for (int i = start; i < m_PreisStaffel.Count; i++)
            {
                m_PreisStaffel[i].BuildArray(arraySize);
            }
        }

        /// <summary>
        /// Ermittelt das passende Preisdetail für die angegeben Kombination mit passendem Filter.
        /// </summary>
        /// <param name="amount">Menge.</param>
        /// <param name="varKombi">Konfigurationsstring bzw Varianten-Kombination.</param>
        /// <param name="filter">Filter.</param>
        /// <param name="fe">Formelauswerter.</param>
        /// <param name="date">Date to evaluate.</param>
        /// <returns>Preisdetail assoziert mit entsprechender Menge, Variantenkombination und Filter.</returns>
        public PriceDetail GetDetail(int amount, string varKombi, ValueCatalogEntry filter, FormelEvaluator fe, DateTime date)
        {
            if (!fe.Formelauswerten(m_Condition))
                return null;
            // The amount factor is truncated to an integer, so a result such as 0.5 becomes 0 and
            // the rule is skipped.
            var faktor = (int)fe.ParseRealValue(m_AmountFactor);
            if (faktor == 0)
                return null;
            return GetNeededDetail(amount, varKombi, filter, faktor, date);
        }

        /// <summary>
        /// Calculates the price detail by using amount and variance combiniation string to look up the price in the array.
        /// </summary>
        /// <param name="amount">Required amount.</param>
        /// <param name="varKombi">Variance combination.<para/>
        /// Transformed into requested formula results.</param>
        /// <param name="filter">Filter.</param>
        /// <param name="faktor">The integer factor the ordered amount is multiplied to.</param>
        /// <param name="date">Date to evaluate.</param>
        /// <returns>A price detail for the given amount and variance combination.</returns>
        private PriceDetail GetNeededDetail(int amount, string varKombi, ValueCatalogEntry filter, int faktor, DateTime date)
        {
            var st = new StringBuilder(C_BLANK_COMBI);

            foreach (PriceVariant variant in Varianten)
            {
                Variante v = variant.Variante;
                // Variant.Position is 1-based; each variant fills Laenge characters starting
                // there. varKombi must be at least as long as the furthest position, otherwise the
                // indexer throws.
                for (int i = v.Position - 1; i < v.Position + v.Laenge - 1; i++)
                {
                    char c = varKombi[i];
                    // An underscore in the input is stored as a space in the lookup key.
                    st[i] = c == '_' ? ' ' : c;
                }
            }
            PriceDetail detail = MengenStaffel[amount, st.ToString(), filter, date];
            if (faktor > 1 && detail != null)
            {
                // The detail is copied before it is scaled, so the shared cached detail keeps its
                // unit price. When the factor is 1, the cached instance itself is returned.
                detail = (PriceDetail)detail.Copy();
                detail.Preis *= faktor;
            }
            return detail;
        }

        /// <summary>
        /// Ermittelt das passende Preisdetail für die angegeben Kombination.
        /// </summary>
        /// <param name="amount">Menge.</param>
        /// <param name="filter">Filter.</param>
        /// <param name="fe">Formelauswerter.</param>
        /// <param name="date">Date to evaluate.</param>
        /// <returns>Preisdetail.</returns>
        public PriceDetail GetDetail(int amount, ValueCatalogEntry filter, FormelEvaluator fe, DateTime date)
        {
            if (!fe.Formelauswerten(m_Condition))
                return null;
            var faktor = (int)fe.ParseRealValue(m_AmountFactor);
            if (faktor == 0)
                return null;
            return GetNeededDetail(amount, filter, fe.Hashtable, faktor, date);
        }

        /// <summary>
        /// Calculates the price detail by using amount and variance combiniation string to look up the price in the array.
        /// </summary>
        /// <param name="amount">Required amount.</param>
        /// <param name="filter">Filter.</param>
        /// <param name="ht">Hashtable with variance symbol as key and answer as value.</param>
        /// <param name="faktor">The integer factor the ordered amount is multiplied to.</param>
        /// <param name="date">Date to evaluate.</param>
        /// <returns>A price detail for the given amount and variance combination.</returns>
        private PriceDetail GetNeededDetail(int amount, ValueCatalogEntry filter, Hashtable ht, int faktor, DateTime date)
        {
            int index = GetIndex(ht);
            if (index < 0)
                return null;
            PriceDetail d = MengenStaffel[amount, index, filter, date];
            if (faktor > 1 && d != null)
            {
                d = (PriceDetail)d.Copy();
                d.Preis *= faktor;
            }
            return d;
        }

    }
}
