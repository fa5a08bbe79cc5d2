using System.ComponentModel;
using Dorvolia.BusinessLogic.Common;

namespace DalroTo.Common
{
    /// <summary>
    /// Ein Eintrag eines Wertekatalogs, z.B. eine Datanorm-Warengruppe.
    /// </summary>
    [DefaultProperty("Description")]
    public class ValueCatalogEntry : SortedBO
    {
        #region Felder
        private string m_CatalogName;
        private string m_Description;
        #endregion

        #region Eigenschaften
        /// <summary>
        /// Name des Katalogs, zu dem der Eintrag gehört.
        /// </summary>
        public string CatalogName
        {
            get { return m_CatalogName; }
            set { m_CatalogName = value; }
        }

        /// <summary>
        /// Der angezeigte Text des Eintrags.
        /// </summary>
        public string Description
        {
            get { return m_Description; }
            set { m_Description = value; }
        }

        /// <summary>
        /// Der Eintrag ohne Beschreibung steht für "kein Wert" und zählt wie null.
        /// </summary>
        public bool IsNullBo
        {
            get { return string.IsNullOrEmpty(m_Description); }
        }
        #endregion
    }
}
