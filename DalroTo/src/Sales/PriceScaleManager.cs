using System;
using System.Collections;
using System.Collections.Generic;
using DalroTo.Common;
using Dorvolia.BusinessLogic.Common;
using Dorvolia.BusinessLogic.Base;

namespace DalroTo.Sales
{
    public class PriceScaleManager : SortedBOManager
    {
        private bool m_Loaded = false;

        public PriceScaleManager(PriceRule parent)
            :
            base(typeof(PriceScale), parent)
        {
        }

        private PriceScaleManager(BusinessObjectManager source, PriceRule parent, ICollection<string> oids)
            :
            base(source, parent, oids)
        {
        }

        private bool Editable
        {
            get { return Parent == null || !((PriceRule)Parent).Parent.IsInPostState; }
        }

        public override bool AllowEdit
        {
            get
            {
                return base.AllowEdit && Editable;
            }
            set
            {
                base.AllowEdit = value;
            }
        }

        public override bool AllowNew
        {
            get
            {
                // A rule's first scale may be added even when the stand is in post state.
                return base.AllowNew && (Editable || Count == 0);
            }
            set
            {
                base.AllowNew = value;
            }
        }

        public override bool AllowRemove
        {
            get
            {
                return base.AllowRemove && Editable;
            }
            set
            {
                base.AllowRemove = value;
            }
        }

        /// <summary>
        /// Gets <see cref="PriceDetail"/> by amount and variances combination.
        /// </summary>
        /// <param name="amount">The ordered amount.</param>
        /// <param name="varianten">The variance combination, e.g. <c>AAAB_Q_M_0025</c>.</param>
        /// <param name="evaluationDate">Date for validity-check.</param>
        public PriceDetail this[int amount, string varianten, DateTime evaluationDate]
        {
            get
            {
                return this[amount, varianten, null, evaluationDate];
            }
        }

        public bool Loaded
        {
            get { return m_Loaded; }
            set { m_Loaded = value; }
        }

        /// <summary>
        /// Gets <see cref="PriceDetail"/> by amount and variances combination and filter.
        /// </summary>
        /// <param name="amount">The ordered amount.</param>
        /// <param name="varianten">The variance combination, e.g. <c>AAAB_Q_M_0025</c>.</param>
        /// <param name="filter">The filter.</param>
        /// <param name="evaluationDate">Date for validity-check.</param>
        public PriceDetail this[int amount, string varianten, ValueCatalogEntry filter, DateTime evaluationDate]
        {
            get
            {
                // A filtered tier is preferred; if none matches, the lookup falls back to the
                // unfiltered tiers.
                PriceScale Staffel = ForAmount(amount, filter, evaluationDate);

                if (Staffel == null)
                    Staffel = ForAmount(amount, evaluationDate);
                PriceDetail detail = null;
                if (Staffel != null)
                    detail = Staffel.PriceDetails[varianten];
                return detail;
            }
        }

        /// <summary>
        /// Gets <see cref="PriceDetail"/> by amount and variances combination.<para/>
        /// Possibly if ht is incomplete <c>null</c> is returned.
        /// </summary>
        /// <param name="amount">The ordered amount.</param>
        /// <param name="ht">The hashtable.</param>
        /// <param name="evaluationDate">Date for validity-check.</param>
        public PriceDetail this[int amount, Hashtable ht, DateTime evaluationDate]
        {
            get
            {
                return this[amount, ht, null, evaluationDate];
            }
        }

        /// <summary>
        /// Gets <see cref="PriceDetail"/> by amount and variances combination matching the filter.<para/>
        /// Possibly if ht is incomplete <c>null</c> is returned.
        /// </summary>
        /// <param name="amount">The ordered amount.</param>
        /// <param name="ht">The hashtable.</param>
        /// <param name="filter">The filter.</param>
        /// <param name="evaluationDate">Date for validity-check.</param>
        public PriceDetail this[int amount, Hashtable ht, ValueCatalogEntry filter, DateTime evaluationDate]
        {
            get
            {
                PriceScale pt = ForAmount(amount, filter, evaluationDate);

                if (pt == null)
                    pt = ForAmount(amount, evaluationDate);
                if (pt == null)
                    return null;
                return pt.GetPriceDetail(ht);
            }
        }

        /// <summary>
        /// Gets <see cref="PriceDetail"/> by index.
        /// </summary>
        /// <param name="amount">The ordered amount.</param>
        /// <param name="index">The index.</param>
        /// <param name="filter">The filter.</param>
        /// <param name="evaluationDate">Date to evaluate by.</param>
        internal PriceDetail this[int amount, int index, ValueCatalogEntry filter, DateTime evaluationDate]
        {
            get
            {
                PriceScale pt = ForAmount(amount, filter, evaluationDate);

                if (pt == null)
                    pt = ForAmount(amount, evaluationDate);
                if (pt == null)
                    return null;
                return pt.GetPriceDetail(index);
            }
        }

        /// <summary>
        /// Gets or sets the elements by index
        /// </summary>
        public new PriceScale this[int index]
        {
            get
            {
                return (PriceScale)base[index];
            }

            set
            {
                base[index] = value;
            }
        }

        /// <summary>
        /// Ermittelt die sachlich und zeitlich übereinstimmende &lt;PriceScale&gt;.
        /// </summary>
        /// <param name="other">Zu vergleichende Staffel.</param>
        /// <param name="dateMaybeEmpty">Gibt an, ob auch Datum=[empty] akzeptiert werden soll, d.h. "jederzeit verfügbar"!</param>
        /// <returns>Gefundene &lt;PriceScale&gt;.</returns>
        public PriceScale Matching(PriceScale other, bool dateMaybeEmpty = false)
        {
            foreach (PriceScale scale in this)
            {
                if (scale.Amount == other.Amount)
                {
                    // Null and the null business object both count as "no filter".
                    if ((scale.Filter == null || scale.Filter.IsNullBo) && (other.Filter == null || other.Filter.IsNullBo) || Equals(scale.Filter, other.Filter))
                    {
                        // With dateMaybeEmpty, a scale with no start date also matches any other
                        // date.
                        if (scale.ValidFrom == other.ValidFrom || dateMaybeEmpty && scale.ValidFrom == DateTime.MinValue)
                            return scale;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Ermittelt, ob die angegebene &lt;PriceScale&gt; aufgrund der für den angegebenen Übernahmezeitpunkt,
        /// geplanten &lt;PriceScale&gt; nicht überflüssig wird.
        /// </summary>
        /// <param name="value">Zu überprüfende <see cref="PriceScale"/>.</param>
        /// <param name="plannedActivation">Geplanter Übernahmezeitpunkt.</param>
        /// <returns>True, wenn die <see cref="PriceScale"/> nicht überflüssig wird.</returns>
        public bool StillNeeded(PriceScale value, DateTime plannedActivation)
        {
            if (value == null)
                return false;
            foreach (PriceScale scale in this)
            {
                if (Equals(scale, value))
                    continue;
                // A scale becomes unnecessary once another scale with the same amount and filter
                // starts at or after it and no later than plannedActivation.
                if (value.Amount == scale.Amount && Equals(value.Filter, scale.Filter))
                {
                    if (scale.ValidFrom < value.ValidFrom)
                        continue;
                    if (scale.ValidFrom > plannedActivation)
                        continue;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Gets the matching price scale for a given amount.
        /// </summary>
        /// <param name="amount">The ordered amount.</param>
        /// <returns>The interval matching the <paramref name="amount" />.</returns>
        public PriceScale ForAmount(int amount, DateTime evaluationDate)
        {
            // Amounts below 1 throw, and no scale is returned for them.
            if (amount < 1)
                throw new ArgumentOutOfRangeException("amount", "Die Menge muss mindestens 1 sein!");

            PriceScale Staffel = null;
            foreach (PriceScale scale in this)
            {
                if (scale.Amount <= amount && scale.ValidFrom <= evaluationDate && (scale.Filter == null || scale.Filter.IsNullBo))
                {
                    // Takes the highest tier amount that does not exceed the ordered amount; for
                    // equal amounts, the latest start not after evaluationDate wins. For example,
                    // with tiers 1, 10 and 50 and an amount of 30, tier 10 is chosen.
                    if (!(Staffel != null && Staffel.Amount >= scale.Amount) || Staffel.Amount == scale.Amount && Staffel.ValidFrom < scale.ValidFrom)
                        Staffel = scale;
                }
            }

            return Staffel;
        }

        /// <summary>
        /// Gets the matching price scale for a given amount and filter.
        /// </summary>
        /// <param name="amount">The ordered amount.</param>
        /// <param name="filter">The filter.</param>
        /// <returns>The interval matching the <paramref name="amount" />.</returns>
        public PriceScale ForAmount(int amount, ValueCatalogEntry filter, DateTime evaluationDate)
        {
            // An empty filter means the unfiltered lookup. Filtered scales are only chosen when
            // the filter is set explicitly.
            if (filter == null || filter.IsNullBo)
                return ForAmount(amount, evaluationDate);

            if (amount < 1)
                throw new ArgumentOutOfRangeException("amount", "Die Menge muss mindestens 1 sein!");

            PriceScale Staffel = null;
            foreach (PriceScale scale in this)
            {
                if (scale.Amount <= amount && scale.ValidFrom <= evaluationDate && filter.Equals(scale.Filter))
                {
                    if (!(Staffel != null && Staffel.Amount >= scale.Amount) || Staffel.Amount == scale.Amount && Staffel.ValidFrom < scale.ValidFrom)
                        Staffel = scale;
                }
            }
            return Staffel;
        }

        /// <summary>
        /// Creates a new instance of <see cref="PriceScale" />.
        /// </summary>
        public PriceScale GetNew()
        {
            return (PriceScale)NewBusinessObject();
        }
    }
}
