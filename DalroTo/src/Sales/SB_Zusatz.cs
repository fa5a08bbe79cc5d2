/*
 * Holds one addon value definition: a Symbol, a condition formula in Auszuwerten that defaults to
 * "1=1" and is therefore true unless changed, and a Formel whose value SB_Stand stores under the
 * symbol when the condition holds. For the symbol EXT, the indexer splits Formel at '|' and caches
 * the parts until Formel is set again.
 */
using System;
using System.ComponentModel;

using Dorvolia.BusinessLogic.Base;
using Dorvolia.BusinessLogic.Common;

namespace DalroTo.Sales
{
	/// <summary>
	/// Zusammenfassung für SB_Zusatz.
	/// </summary>
	public class SB_Zusatz : SortedBO
    {
        #region Membervariablen
        private string m_Symbol;
        private string m_Auszuwerten;
        [Translateable]private string m_Formel;

		private string[] m_Formelteile;
		#endregion

        #region Konstruktoren
        public SB_Zusatz()
		{
            m_Auszuwerten = "1=1";
		}
        #endregion

        #region Eigenschaften
        public string Symbol
        {
            get
            {
                return m_Symbol;
            }
            set
            {
                m_Symbol = value;
            }
        }

		[DefaultValue("1=1")]
        public string Auszuwerten
        {
            get
            {
                return m_Auszuwerten;
            }
            set
            {
                m_Auszuwerten = value;
            }
        }

        public string Formel
        {
            get
            {
                return m_Formel;
            }
            set
            {
                m_Formel = value;
				// Clears the cached parts so the indexer splits the new formula.
				m_Formelteile = null;
			}
        }

		/// <summary>
		/// Liefert einen Indexer für die drei durch '|' getrennten Formeln beim
		/// EXT
		/// </summary>
		[Hidden]
		public string this[int index]
		{
			get
			{
				if (m_Symbol != "EXT")
					throw new InvalidOperationException("Nur für externe Anbindungssätze!");
				if (index < 0 || index > 2)
					throw new ArgumentOutOfRangeException(nameof(index), "Nur index-Werte von 0 bis 2!");
				if (m_Formelteile == null)
				{
					// A formula with fewer than three parts makes higher indexes throw
					// IndexOutOfRangeException from the array.
					m_Formelteile = m_Formel.Split('|');
				}
				return m_Formelteile[index];
			}
		}
		#endregion
	}
}
