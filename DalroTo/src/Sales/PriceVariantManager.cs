/*
 * Holds the variants that a price rule prices by, in the order PriceRule uses to compute index
 * factors, and looks them up by Variante or by symbol.
 */
using System;
using System.Collections.Generic;
using Dorvolia.BusinessLogic.Common;
using Dorvolia.BusinessLogic.Base;

namespace DalroTo.Sales
{
    public class PriceVariantManager : SortedBOManager
    {
        public PriceVariantManager(PriceRule parent)
            :
            base(typeof(PriceVariant), parent)
        {
        }

        private PriceVariantManager(BusinessObjectManager source, PriceRule parent, ICollection<String> oids)
            :
            base(source, parent, oids)
        {
        }

        /// <summary>
        /// Searches the list linearly using Equals. It returns the first match, or null when the
        /// rule does not price by this variant.
        /// </summary>
        public PriceVariant this[Variante variante]
        {
            get
            {
                foreach (PriceVariant elem in this)
                {
                    if (elem.Variante.Equals(variante))
                        return elem;
                }
                return null;
            }
        }

        /// <summary>
        /// Compares symbols with ordinal string equality, so the case must match. It returns null
        /// when no symbol matches.
        /// </summary>
        public PriceVariant this[string symbol]
        {
            get
            {
                foreach (PriceVariant elem in this)
                {
                    if (elem.Variante.Symbol == symbol)
                        return elem;
                }
                return null;
            }
        }

        public new PriceVariant this[int index]
        {
            get
            {
                return (PriceVariant)base[index];
            }

            set
            {
                base[index] = value;
            }
        }

        /// <summary>
        /// Creates a new instance of <see cref="PriceVariant" />.
        /// </summary>
        internal PriceVariant GetNew()
        {
            // The as cast yields null rather than throwing if the created object is not a
            // PriceVariant.
            return NewBusinessObject() as PriceVariant;
        }
    }
}
