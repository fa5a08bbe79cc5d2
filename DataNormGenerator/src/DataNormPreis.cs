/*
 * Holds one article price with its discount group and the date it takes effect. It cannot change
 * after construction. It orders by that date, then by article number.
 */
using System;
using DalroTo.Sales;

namespace DataNormGenerator
{
    class DataNormPreis : IComparable
    {
        private readonly DateTime m_ValidFrom;
        private readonly string m_ArticleNumber;
        private readonly int m_Price;
        private readonly DiscountGroup m_DiscountGroup;

        public DataNormPreis(string articleNumber, int price, DiscountGroup discountGroup, DateTime validFrom)
        {
            m_ArticleNumber = articleNumber;
            m_Price = price;
            m_DiscountGroup = discountGroup;
            m_ValidFrom = validFrom;
        }

        #region Properties

        public DiscountGroup DiscountGroup
        {
            get { return m_DiscountGroup; }
        }

        public int Price
        {
            get { return m_Price; }
        }

        public string ArticleNumber
        {
            get { return m_ArticleNumber; }
        }

        public DateTime ValidFrom
        {
            get { return m_ValidFrom; }
        }

        #endregion

        #region IComparable Members

        /// <summary>
        /// Ordering: earlier dates first, then article numbers compared as strings; null or other
        /// types make this instance compare greater.
        /// </summary>
        public int CompareTo(object obj)
        {
            var other = obj as DataNormPreis;
            if (other == null) return 1;
            int retVal = m_ValidFrom.CompareTo(other.m_ValidFrom);
            if (retVal == 0) retVal = m_ArticleNumber.CompareTo(other.m_ArticleNumber);
            return retVal;
        }

        #endregion
    }
}
