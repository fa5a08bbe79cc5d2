using Dorvolia.BusinessLogic.Base;
using Dorvolia.BusinessLogic.Common;

namespace DalroTo.Sales
{
    /// <summary>
    /// Dieses Business Objekt repräsentiert eine Bedingung für Preisregeln, Produkte etc.
    /// Diese kann Teil eines produktspezifischen Filters sein.
    /// </summary>
    /// <seealso cref="DalroTo.Sales.PriceRule"/>
    public sealed class ProductCondition : SortedBO
	{
        private string m_Formula;

        /// <summary>
        /// Die Formel, welche die Bedingung beschreibt.
        /// </summary>
        /// <value>Eine Formel, welche zu true oder false ausgewertet wird und ob die Regel aktuell angewendet werden muss.</value>
        public string Formula
        {
            get { return m_Formula; }
            set { m_Formula = value; }
        }

        /// <summary>
        /// Den <see cref="SB_Stand"/> ermitteln, in dem diese Bedingung enthalten ist.
        /// </summary>
        public SB_Stand Stand
        {
            // Conditions are owned directly by a stand, so the parent is cast to SB_Stand; any
            // other parent type makes the cast throw.
            get { return (SB_Stand)Parent; }
        }
    }
}
