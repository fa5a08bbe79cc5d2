using System.Runtime;
using Dorvolia.DataAccess.Base;
using Dorvolia.BusinessLogic.Base;
using Dorvolia.BusinessLogic.Common;

namespace DalroTo.Sales
{
    /// <summary>
    /// Bildet ein Detail eines Textes ab.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{TextdetailTyp} {Bezeichnung}")]
    public class TextDetail : SortedBO
    {
        /// <summary>
        /// The meaning depends on TextdetailTyp, e.g. literal text for Textpart, a variable name
        /// for Select, a detail number for Gosub.
        /// </summary>
        private string m_Bezeichnung;
        /// <summary>
        /// For a Select this is the detail after the block. For a Case or Default it is the next
        /// alternative, with the body starting at the following index.
        /// </summary>
        private int m_FolgeZeile;
        private TextDetailTyp m_TextdetailTyp;

        /// <summary>
        /// Gibt einen textuellen Wert für das Textdetail an.
        /// </summary>
        public string Bezeichnung
        {
            get { return m_Bezeichnung; }
            set { m_Bezeichnung = value; }
        }

        /// <summary>
        /// Gibt an, mit welchem Textdetail dieser Text fortzusetzen ist (0: Ende der Textdetails).
        /// </summary>
        public int FolgeZeile
        {
            get { return m_FolgeZeile; }
            set { m_FolgeZeile = value; }
        }

        /// <summary>
        /// Gibt an, um welchen Typ des Textdetails es sich handelt.
        /// </summary>
        public TextDetailTyp TextdetailTyp
        {
            get { return m_TextdetailTyp; }
            set { m_TextdetailTyp = value; }
        }
    }
}
