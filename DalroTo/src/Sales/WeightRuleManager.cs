/*
 * Holds the weight rules of one SB_Stand, which the base manager loads as that stand's children,
 * and returns each one by index cast to WeightRule.
 */
using Dorvolia.BusinessLogic.Base;

namespace DalroTo.Sales
{
    /// <summary>
    /// Die Gewichtsregeln eines Standes.
    /// </summary>
    public class WeightRuleManager : BusinessObjectManager
    {
        public WeightRuleManager(SB_Stand parent)
            : base(typeof(WeightRule), parent)
        {
        }

        public new WeightRule this[int index]
        {
            get { return (WeightRule)base[index]; }
        }
    }
}
