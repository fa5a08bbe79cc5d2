/*
 * Keeps price details, each a price for one variant key with a fixed flag, and gives fast lookup
 * by that key. The manager mirrors its collection in a hashtable keyed by Varianten. Add enters a
 * detail and rejects a second one with the same non-empty key, OnItemRemoved takes the key out,
 * and DetailChanged moves an entry when a key is renamed. The string indexer rebuilds the table
 * whenever its count differs from the collection's.
 */
using System;
using System.Collections.Generic;
using Dorvolia.BusinessLogic.Base;
using System.Collections;

namespace DalroTo.Sales
{
    public class PriceDetail : BusinessObject
    {
        private string m_Varianten;
        private int m_Preis;
        private bool m_IsFix;

        #region Properties
        public string Varianten
        {
            get { return m_Varianten; }
            set { m_Varianten = value; }
        }

        public int Preis
        {
            get { return m_Preis; }
            set { m_Preis = value; }
        }

        public bool IsFix
        {
            get { return m_IsFix; }
            set { m_IsFix = value; }
        }
        #endregion

        #region Constructor
        public PriceDetail()
		{
        }
        #endregion
    }

    public class PriceDetailManager : BusinessObjectManager
    {
        /// <summary>
        /// Maps each non-empty Varianten to its detail; empty-keyed details are never entered, so
        /// its count can be below Count.
        /// </summary>
        private readonly Hashtable m_Details;

        #region Constructor

        public PriceDetailManager(PriceScale parent)
			: base(typeof(PriceDetail), parent)
		{
            m_Details = new Hashtable();
            BuildHashTable();
        }
        #endregion

        #region Methods
        private void BuildHashTable()
        {
            m_Details.Clear();
            // On duplicate keys the first detail in collection order is kept.
            foreach (PriceDetail pd in this)
                if (!string.IsNullOrEmpty(pd.Varianten) && !m_Details.Contains(pd.Varianten)) m_Details.Add(pd.Varianten, pd);
        }

        internal void ClearHashTable()
        {
            m_Details.Clear();
        }
        #endregion

        #region Indexers

        public PriceDetail this[string sVarKombi]
        {
            get 
            {
                lock (this)
                {
                    // A count mismatch is the only rebuild trigger, and any empty-keyed detail
                    // keeps the counts unequal, so each lookup then rebuilds.
                    if (m_Details.Count != Count) BuildHashTable();
                }
				if (m_Details.Contains(sVarKombi))
					return (PriceDetail)m_Details[sVarKombi];
				else
					return null;
            }
        }
        #endregion		

		public override int Add(object value)
		{
            PriceDetail pd = value as PriceDetail;
            if (pd == null) throw new ArgumentNullException("value", "Es können nur Preisdetails hinzugefügt werden!");
 			
            // m_Details is null until this class's constructor body runs, so an Add reached before
            // then skips the index and leaves it to BuildHashTable.
            if (m_Details != null && !string.IsNullOrEmpty(pd.Varianten))
			{
				if (m_Details.Contains(pd.Varianten))
				{
					throw new ArgumentException("Es gibt bereits ein solches Preisdetail (" +
						pd.Varianten + ")\nin der Gruppe \"" +
						"" + "\"!");				
				}
				m_Details.Add(pd.Varianten, pd);
			}

			return base.Add(value);
		}

		protected override void OnItemRemoved(BusinessObject bo)
		{
            PriceDetail pd = (PriceDetail)bo;
            if (m_Details != null && !string.IsNullOrEmpty(pd.Varianten))
			{
				// A non-empty key that is not indexed makes removal throw before the base class is
				// told.
				if (!m_Details.Contains(pd.Varianten))
				{
					throw new ArgumentException("Es gibt ein solches Preisdetail (" +
						pd.Varianten + ")\nin der Gruppe \"" +
						"" + "\" nicht!");				
				}
				m_Details.Remove(pd.Varianten);
			}
			base.OnItemRemoved (bo);
		}

		internal void DetailChanged(string sOld, PriceDetail pd)
		{
            // The detail is re-indexed under its new key only when it had an old key and no other
            // detail holds the new one. A detail whose key was empty until now is left to the
            // rebuild in the indexer.
            if (!string.IsNullOrEmpty(sOld) && m_Details != null)
			{
				if (m_Details.Contains(sOld)) m_Details.Remove(sOld);
                if (!string.IsNullOrEmpty(pd.Varianten) && !m_Details.Contains(pd.Varianten)) m_Details.Add(pd.Varianten, pd);
			}
		}

    }
}
