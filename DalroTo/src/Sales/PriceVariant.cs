/*
 * Links a price rule to one Variante and holds that variant's multiplier for the rule's flat price
 * array index.
 */
using Dorvolia.BusinessLogic.Base;
using Dorvolia.BusinessLogic.Common;

namespace DalroTo.Sales
{
    public class PriceVariant : SortedBO
    {
        [SourceManager("Parent.Varianten")]
        private Variante m_Variante;
        private int m_Factor;

        public Variante Variante
        {
            get { return m_Variante; }
            set { m_Variante = value; }
        }

        /// <summary>
        /// PriceRule.BuildFactors sets this value. For example, variants with 3 and 4 values get
        /// factors 1 and 3.
        /// </summary>
        internal int Factor
        {
            get { return m_Factor; }
            set { m_Factor = value; }
        }

        internal string Symbol
        {
            get { return m_Variante.Symbol; }
        }
    }
}
