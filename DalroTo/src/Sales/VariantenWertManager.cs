using Dorvolia.BusinessLogic.Common;

namespace DalroTo.Sales
{
    /// <summary>
    /// Die Werte einer Variante in der Reihenfolge ihrer SortNr.
    /// </summary>
    public class VariantenWertManager : SortedBOManager, IVariantValueManager
    {
        public VariantenWertManager(Variante parent) : base(typeof(VariantenWert), parent)
        {
        }

        public new VariantenWert this[int index]
        {
            get { return (VariantenWert)base[index]; }
        }

        /// <summary>
        /// Der Wert zu einer Variantenkombination (29 Zeichen) oder zu seinem Code, oder null.
        /// </summary>
        public VariantenWert this[string variante]
        {
            get { return ((Variante)Parent).FindeVariantenWert(variante); }
        }
    }
}
