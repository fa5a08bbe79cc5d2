/*
 * Manages the price rules of one SB_Stand within a price list, and blocks editing, adding and
 * removing while the stand is in its post state. GetChangeDates reads each rule's MengenStaffel,
 * which builds or reloads that rule's price tiers on access, and gathers the dates from which
 * prices change.
 */
using System;
using System.Collections.Generic;
using Dorvolia.BusinessLogic.Common;

namespace DalroTo.Sales
{
    public class PriceRuleManager : SortedBOManager
    {
        readonly SB_Stand m_Stand;
        readonly PriceList m_PriceList;

        public PriceRuleManager(SB_Stand stand, PriceList pricelist)
            :
            base(typeof(PriceRule), stand, pricelist)
        {
            m_Stand = stand;
            m_PriceList = pricelist;
        }

        /// <summary>
        /// The stored setting is kept, but the getter allows editing only while the parent stand is
        /// not in its post state. AllowNew and AllowRemove below follow the same rule.
        /// </summary>
        public override bool AllowEdit
        {
            get
            {
                return base.AllowEdit && !((SB_Stand)Parent).IsInPostState;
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
                return base.AllowNew && !((SB_Stand)Parent).IsInPostState;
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
                return base.AllowRemove && !((SB_Stand)Parent).IsInPostState;
            }
            set
            {
                base.AllowRemove = value;
            }
        }

        /// <summary>
        /// Gets the parent <see cref="PriceList"/>.
        /// </summary>
        public PriceList PriceList
        {
            get
            {
                return m_PriceList;
            }
        }

        /// <summary>
        /// Gets or sets the elements by index
        /// </summary>
        public new PriceRule this[int index]
        {
            get
            {
                return base[index] as PriceRule;
            }

            set
            {
                base[index] = value;
            }
        }

        /// <summary>
        /// Gets the dates the price would change from this date on.
        /// </summary>
        /// <param name="startDate">The date to start evaluating dates.</param>
        public List<DateTime> GetChangeDates(DateTime startDate)
        {
            // A SortedSet drops duplicate dates and keeps them in ascending order, so two rules
            // whose tiers start on the same day give one entry.
            var result = new SortedSet<DateTime>();
            foreach (PriceRule regel in this)
            {
                foreach (PriceScale scale in regel.MengenStaffel)
                {
                    // Only base tiers count: amount 1 with no filter. DateTime.MinValue means
                    // valid at any time, so it is not a change date. A date equal to startDate is
                    // included.
                    if (scale.Amount == 1 && scale.Filter == null && scale.ValidFrom > DateTime.MinValue && scale.ValidFrom >= startDate)
                        result.Add(scale.ValidFrom);
                }
            }
            return new List<DateTime>(result);
        }

        /// <summary>
        /// Creates a new instance of <see cref="PriceRule" />.
        /// </summary>
        public PriceRule GetNew()
        {
            return NewBusinessObject() as PriceRule;
        }
    }
}
