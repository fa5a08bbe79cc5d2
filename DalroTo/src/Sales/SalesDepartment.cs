using System;

namespace DalroTo.Sales
{
    /// <summary>
    /// Bereiche, für die eine Gültigkeitsgruppe gilt.
    /// </summary>
    [Flags]
    public enum SalesDepartment
    {
        Verkauf = 1,
        /// <summary>
        /// Alle Bereiche (alle Bits gesetzt).
        /// </summary>
        All = ~0
    }
}
