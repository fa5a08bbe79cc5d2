using System;
using Dorvolia.BusinessLogic.Common;
using Dorvolia.BusinessLogic.Base;
using DalroTo.Common;

namespace DalroTo.Sales
{
    /// <summary>
    /// Dieses Business Objekt verwaltet alle verfügbaren Bedingungen eines Standes.
    /// </summary>
    /// <seealso cref="DalroTo.Sales.ProductCondition"/>
    public sealed class ProductConditionManager : SortedBOManager
    {
        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="ProductConditionManager"/> Klasse.
        /// </summary>
        /// <param name="keySheet">Der übergeordnete <see cref="DalroTo.Sales.SB_Stand"/>.</param>
        public ProductConditionManager(SB_Stand keySheet)
            :
            base(typeof(ProductCondition), Check.NotNull(keySheet))
        {
        }

        /// <summary>
        /// Ruft das Element am angegebenen Index ab bzw. legt dieses Element fest.
        /// </summary>
        /// <value>Der <see cref="DalroTo.Sales.ProductCondition"/> am angegebenen Index.</value>
        public new ProductCondition this[int index]
        {
            // The cast throws if the element at that index is not a ProductCondition.
            get { return (ProductCondition)base[index]; }
            set { base[index] = value; }
        }
    }
}
