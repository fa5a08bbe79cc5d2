/*
 * Keeps the AddOnDescription objects, with no parent object, and adds two lookups on top of the
 * typed index: a search by symbol and a flat list of the symbols of all descriptions. GetSymbols
 * builds its list once from each description's own GetSymbols and returns that same list on every
 * later call.
 */
using System.Collections.Generic;
using Dorvolia.DataAccess.Base;
using Dorvolia.BusinessLogic.Base;
using Dorvolia.BusinessLogic.Common;

namespace DalroTo.Sales
{
    /// <summary>
    /// AddOnDescriptionManager
    /// </summary>
    public class AddOnDescriptionManager : SortedBOManager
    {
        /// <summary>
        /// AddOnDescriptionManager
        /// </summary>
        public AddOnDescriptionManager()
            : base( typeof(AddOnDescription), (BusinessObject)null )
        { }

        public new AddOnDescription this[int index]
        {
            get { return (AddOnDescription)base[index]; }
            set { base[index] = value; }
        }

        /// <summary>
        /// Compares with == against the raw Symbol, so the match is ordinal and case-sensitive and
        /// a symbol holding %s must be given with the placeholder. The first match wins, and null
        /// means no match.
        /// </summary>
        public AddOnDescription this[string symbol]
        {
            get
            {
                foreach (AddOnDescription zdb in this)
                {
                    if (zdb.Symbol == symbol) return zdb;
                }
                return null;
            }
        }
        List<string> m_Symbols;
        /// <summary>
        /// Gibt alle der definierten Einheit entsprechenden Symbole an.
        /// </summary>
        public List<string> GetSymbols()
        {
            // The list is built on the first call only.
            if (m_Symbols == null)
            {
                List<string> symbols = new List<string>();
                foreach (AddOnDescription zdb in this)
                {
                    symbols.AddRange(zdb.GetSymbols());
                }
                m_Symbols = symbols;
            }
            return m_Symbols;
        }
    }
}
