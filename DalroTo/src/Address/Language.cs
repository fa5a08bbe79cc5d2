using System.ComponentModel;
using Dorvolia.BusinessLogic.Base;

namespace DalroTo.Address
{
    /// <summary>
    /// Eine Sprache, in der Texte vorliegen.
    /// </summary>
    [DefaultProperty("CultureName")]
    public class Language : BusinessObject
    {
        #region Felder
        private string m_CultureName;
        private int m_CultureNumber;
        #endregion

        #region Eigenschaften
        /// <summary>
        /// Kulturname, z.B. "de".
        /// </summary>
        public string CultureName
        {
            get { return m_CultureName; }
            set { m_CultureName = value; }
        }

        /// <summary>
        /// Kulturnummer (LCID), z.B. 7 für "de"; Sprachen gleicher Nummer gelten als gleich.
        /// </summary>
        public int CultureNumber
        {
            get { return m_CultureNumber; }
            set { m_CultureNumber = value; }
        }
        #endregion
    }
}
