using System;
using System.Collections.Generic;

using Dorvolia.BusinessLogic.Base;

namespace DalroTo.Sales
{
    /// <summary>
    /// Zusammenfassung für SB_StandManager.
    /// </summary>
    public class SB_StandManager : BusinessObjectManager
    {
        #region Konstruktoren
        /// <summary>
        /// Erzeugt einen <see cref="SB_StandManager"/> ohne Filter.
        /// </summary>
        /// <param name="parent"></param>
        public SB_StandManager(DV_Aufruf parent) : base(typeof(SB_Stand), parent)
        {
            // The stands are sorted once on creation.
            Sort();
        }

        /// <summary>
        /// Erzeugt einen <see cref="SB_StandManager"/>, der sich auf die über den Filter angegebenen OIDs beschränkt.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="parent"></param>
        /// <param name="oids"></param>
        private SB_StandManager(BusinessObjectManager source, DV_Aufruf parent, ICollection<string> oids) : base(source, parent, oids)
        {
        }
        #endregion

        #region Indexer
        /// <summary>
        /// Liefert das <see cref="SB_Stand"/> am gew. Index.
        /// </summary>
        public new SB_Stand this[int index]
        {
            get
            {
                // The cast assumes the manager holds only SB_Stand objects.
                return (SB_Stand)base[index];
            }
            set
            {
                base[index] = value;
            }
        }
        #endregion
    }
}
