/*
 * Holds the data of one article for a Datanorm export: a short text kept as exactly two lines,
 * price, discount and product group, stock flag, variant and reference data, and an optional
 * dimension text with its values. The file writer reads these through ShortTextLine and the other
 * getters when it formats an article record.
 */
using System;
using DalroTo.Sales;
using DalroTo.Common;

namespace DataNormGenerator
{
    public class DataNormArticle
    {
        #region Constructor
        /// <summary>
        /// The short text goes through the ShortDescription setter, so a null, empty or too long
        /// text makes the constructor throw.
        /// </summary>
        public DataNormArticle(string shortDescription)
        {
            ShortDescription = shortDescription;
        }
        #endregion

        #region Properties
        private string[] m_ShortDescription;
        public string ShortDescription
        {
            get { return string.Join("\r\n", m_ShortDescription); }
            // Blank lines are dropped before counting. One or two lines of at most 40 characters
            // each are accepted; a text made only of line breaks gives two empty lines.
            set
            {
                if (string.IsNullOrEmpty(value)) throw new ArgumentNullException("value");
                string[] l = value.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                if (l.Length > 2) throw new ArgumentOutOfRangeException("value", "Es dürfen maximal 2 Zeilen im Kurztext sein!");
                foreach (string s in l)
                {
                    if (s.Length > 40) throw new ArgumentOutOfRangeException("value", "Die maximale Länge für die Textzeilen ist 40 Zeichen!");
                }
                // Fewer lines are padded with empty ones, so ShortTextLine(0) and (1) still return a
                // value. For example, "Bolt M8" is stored as {"Bolt M8", ""}.
                m_ShortDescription = l.Length < 2 ? new string[] { l.Length == 1 ? l[0] : string.Empty, string.Empty } : l;
            }
        }

        private DataNormReference m_Reference;
        public DataNormReference Reference
        {
            get { return m_Reference; }
            set { m_Reference = value; }
        }
        /// <summary>
        /// Gives the empty string when no reference is set, so the record field stays empty instead
        /// of failing on null.
        /// </summary>
        public string ReferenceName
        {
            get { return m_Reference == null ? string.Empty : m_Reference.ReferenceNumber; }
        }

        private string m_LongText;
        public string LongTextName
        {
            get { return m_LongText; }
            set { m_LongText = value; }
        }

        private DataNormText m_DimText;
        public DataNormText DimText
        {
            get { return m_DimText; }
            // Null is allowed and clears the dimension text; any other text must be of type
            // Dimtext.
            set
            {
                if (value != null && value.Typ != Datanormtexttypen.Dimtext)
                    throw new ArgumentException("Dem Dimtext können nur Texte mit dem\r\nTyp \"Dimtext\" zugewiesen werden!");
                m_DimText = value;
            }
        }

        /// <summary>
        /// The index is taken modulo 2, so 2 maps to the first line and 3 to the second; the setter
        /// guarantees that two lines are stored.
        /// </summary>
        public string ShortTextLine(int index)
        {
            return m_ShortDescription[index % 2];
        }

        private string m_VariantCombi;
        public string VariantCombi
        {
            get { return m_VariantCombi; }
            set { m_VariantCombi = value; }
        }

        private string m_ArticleNumber;
        public string ArticleNumber
        {
            get { return m_ArticleNumber; }
            set { m_ArticleNumber = value; }
        }

        /// <summary>
        /// An integer that the writer puts into the article and price records unchanged.
        /// </summary>
        private int m_Price;
        public int Price
        {
            get { return m_Price; }
            set { m_Price = value; }
        }

        private DiscountGroup m_DiscountGroup;
        public DiscountGroup DiscountGroup
        {
            get { return m_DiscountGroup; }
            set { m_DiscountGroup = value; }
        }

        private ValueCatalogEntry  m_ProductGroup;
        public ValueCatalogEntry ProductGroup
        {
            get { return m_ProductGroup; }
            set { m_ProductGroup = value; }
        }

        /// <summary>
        /// True is written as 1 and false as 2 in the version 5 stock field.
        /// </summary>
        private bool m_IsStock;
        public bool IsStock
        {
            get { return m_IsStock; }
            set { m_IsStock = value; }
        }
        #endregion

        #region dim- and plantypes
        /// <summary>
        /// Read by the writer only when DimText is set; the values go out in chunks of at most 40
        /// characters, split after a '$' where possible.
        /// </summary>
        private string m_DimValues;
        public string DimValues
        {
            get { return m_DimValues; }
            set { m_DimValues = value; }
        }
        #endregion
    }
}
