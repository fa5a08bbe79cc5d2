using Dorvolia.BusinessLogic.Common;

namespace DalroTo.Sales
{
    /// <summary>
    /// Die Varianten eines SB_Standes in der Reihenfolge ihrer SortNr.
    /// </summary>
    public class VariantenManager : SortedBOManager
    {
        public VariantenManager(SB_Stand parent) : base(typeof(Variante), parent)
        {
        }

        public new Variante this[int index]
        {
            get { return (Variante)base[index]; }
        }

        /// <summary>
        /// Die Variante mit dem Symbol, oder null, wenn der Stand keine solche hat.
        /// </summary>
        public Variante this[string symbol]
        {
            get
            {
                foreach (Variante variante in this)
                {
                    if (variante.Symbol == symbol)
                        return variante;
                }
                return null;
            }
        }
    }
}
