using System;
using System.Collections;
using System.ComponentModel;
using DalroTo.Common;
using Dorvolia.BusinessLogic.Common;
using Dorvolia.BusinessLogic.Base;

namespace DalroTo.Sales
{
    [DefaultProperty("Amount")]
    public class PriceScale : SortedBO
    {
        private int m_Amount;
        private ValueCatalogEntry m_Filter;
        private DateTime m_ValidFrom;
        private PriceDetailManager m_PriceDetails;
        private PriceDetail[] m_Details;
        public const string PRICESCALE_FILTER_CATALOG = "PreisstaffelFilter";

        /// <summary>
        /// Gets or sets the date of validity for the <see cref="PriceScale"/>.
        /// </summary>
        /// <value>The date the <see cref="PriceScale"/> becomes valid.<para/>
        /// This must be <c>DateTime.Now</c> or any date in the future. <c>DateTime.MinValue</c> indicates the prices are valid at any time.</value>
        public DateTime ValidFrom
        {
            get { return m_ValidFrom; }
            set
            {
                // Start dates are stored without the time of day. Assigning the same date again
                // does nothing, even when the checks below would reject it.
                if (m_ValidFrom == value.Date)
                    return;
                // Existing scales, and new scales whose stand is not in pre state, may not start
                // in the past or move a start that has already passed once details exist.
                if (!IsNew || (PriceRule != null && !PriceRule.Parent.IsInPreState))
                {
                    // This compares against DateTime.Now, so a start of today at midnight counts
                    // as already past.
                    if (m_ValidFrom < DateTime.Now && PriceDetails.Count > 0)
                        throw new InvalidOperationException("Der Start bereits gültiger Preisskalen darf nicht mehr verändert werden!");
                    if (value.Date < DateTime.Today)
                        throw new InvalidOperationException("Der Start darf nicht auf vergangene Daten gesetzt werden!");
                }
                m_ValidFrom = value.Date;
            }
        }

        /// <summary>
        /// Gets or sets the filter to be used for the actual <see cref="PriceScale" /> tier.
        /// </summary>
        /// <value>The filter to be used for this <see cref="PriceScale" /> tier.</value>
        [ValueCatalogName(PRICESCALE_FILTER_CATALOG)]
        public ValueCatalogEntry Filter
        {
            get { return m_Filter; }
            set
            {
                // Only entries from the PreisstaffelFilter catalog are accepted. Null clears the
                // filter.
                if (value != null && value.CatalogName != PRICESCALE_FILTER_CATALOG)
                    throw new ArgumentException("Der übergebene Wert ist nicht im Wertekatalog \"PreisstaffelFilter\"!");
                m_Filter = value;
            }
        }

        /// <summary>
        /// Gets the amount and filter split by a blank to easy display them.<para/>
        /// If no filter is set the amount is returned, <c>Amount (Filter)</c> otherwise,<br/>
        /// e.g. <c>74 (ungepackt)</c>.
        /// </summary>
        public string AmountAndFilter
        {
            get
            {
                if (m_Filter == null || m_Filter.IsNullBo)
                    return m_Amount.ToString();
                return string.Format("{0} ({1})", m_Amount, m_Filter.Description);
            }
        }

        /// <summary>
        /// Gets the amount, the filter and the start date to format the value to be displayed at the user interface.
        /// </summary>
        /// <value>Returns the Amount and the Filter:
        /// <code>
        /// 74 (ungepackt)
        /// </code>
        /// or with the start date if this value is not empty:
        /// <code>
        /// 74 (ungepackt) ab 20.12.2011
        /// </code></value>
        public string AmountFilterAndDate
        {
            get
            {
                if (m_ValidFrom.Equals(DateTime.MinValue))
                    return AmountAndFilter;
                return string.Format("{0} ab {1:d}", AmountAndFilter, m_ValidFrom);
            }
        }

        /// <summary>
        /// Gets or sets the break point for this price data.
        /// </summary>
        /// <value>The quantity of products which constitute the start of the new cost unit (as opposed to the original cost unit).</value>
        [DefaultValue(1)]
        public int Amount
        {
            get { return m_Amount; }
            set { m_Amount = value; }
        }

        /// <summary>
        /// Gets the managed <see cref="PriceDetail"/>s of this <see cref="PriceScale"/> tier.
        /// </summary>
        public PriceDetailManager PriceDetails
        {
            get
            {
                lock (this)
                {
                    if (m_PriceDetails == null)
                        m_PriceDetails = new PriceDetailManager(this);
                }
                return m_PriceDetails;
            }
        }

        /// <summary>
        /// Gets the <see cref="PriceRule"/> parent.
        /// </summary>
        internal PriceRule PriceRule
        {
            get { return (PriceRule)Parent; }
        }

        /// <summary>
        /// Builds the price array holding the <see cref="PriceDetail"/>s.
        /// </summary>
        /// <param name="arraySize">The size the array has to be.</param>
        internal void BuildArray(int arraySize)
        {
            m_Details = new PriceDetail[arraySize];
            foreach (PriceDetail d in PriceDetails)
            {
                int idx = GetIndex(d);
                if (idx < 0)
                    continue;
                // Two details with the same variant combination would share one slot, so this
                // throws instead of silently replacing one of them.
                if (m_Details[idx] != null)
                {
                    throw new IndexOutOfRangeException("Es sollten mehrere Preisdetails auf einem Index (" + idx + ") hinterlegt werden:\n"
                                                        + m_Details[idx].Varianten + " " + m_Details[idx].Preis + "\n" + d.Varianten + " " + d.Preis);
                }
                m_Details[idx] = d;
            }
        }

        public bool MayChangeDetails
        {
            get
            {
                PriceRule p = (PriceRule)Parent;
                if (p == null || p.Parent.IsInPostState)
                    return false;
                // Details may change if the scale starts in the future. A scale with no start date
                // may change only if it is the rule's only scale.
                return (DateTime.Now < m_ValidFrom) || ((m_ValidFrom.Year == 1) && (p.MengenStaffel.Count == 1));
            }
        }

        /// <summary>
        /// Evaluates the index for a given price detail.
        /// </summary>
        /// <param name="detail">The price detail of target to evaluate the insert position.</param>
        /// <returns>The index in the price array.<para/>
        /// Returns <c>-1</c> when a variant does not have a corresponding variant value.</returns>
        private int GetIndex(PriceDetail detail)
        {
            int ret = 0;

            foreach (PriceVariant zul in PriceRule.Varianten)
            {
                VariantenWert val = zul.Variante.FindeVariantenWert(detail.Varianten);
                if (val == null)
                    return -1;
                // SortNr is 1-based, so it is shifted to start at 0 to match the factors from
                // BuildFactors.
                ret += zul.Factor * (val.SortNr - 1);
            }
            return ret;
        }

        /// <summary>
        /// Gets the price detail using a hashtable with variant symbol as key and the answer as value.<para/>
        /// If at least one variance is missing, <c>null</c> is returned.
        /// </summary>
        /// <param name="ht">The hashtable with e.g. { <c>[sheet.D]</c>  <c>=</c> <c>[66]</c> } and so on.<para/>
        /// Depending on the subject one variant is not contained, if that variance is not needed for this calculation.</param>
        /// <returns>The matching price detail.</returns>
        internal PriceDetail GetPriceDetail(Hashtable ht)
        {
            int index = 0;
            foreach (PriceVariant v in PriceRule.Varianten)
            {
                string s;
                // A precomputed ".INDEX" entry overrides the lookup. Its value is not range
                // checked here.
                if (ht.ContainsKey(s = v.Symbol + ".INDEX")) // forced answer
                {
                    index += v.Factor * (int)ht[s];
                }
                else
                {
                    VariantenWert val = v.Variante.FindeVariantenWert(ht);
                    if (val == null)
                        return null;
                    index += v.Factor * (val.SortNr - 1);
                }
            }

            // The index is not range checked here; an out-of-range combination throws instead of
            // returning null.
            return m_Details[index];
        }

        internal PriceDetail GetPriceDetail(int index)
        {
            return m_Details[index];
        }
    }
}
