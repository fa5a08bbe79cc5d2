using System.Text;

using Dorvolia.BusinessLogic.Common;

using DalroTo.Common;

namespace DalroTo.Sales
{
    /// <summary>
    /// Ein Wert einer Variante: sein Code in der Variantenkombination, seine Bezeichnung und seine
    /// Zahl (Maß, RAL-Nummer).
    /// </summary>
    public class VariantenWert : SortedBO, IVariantenWert
    {
        #region Membervariablen
        private string m_Variante;
        private string m_Bezeichnung;
        private int m_Wert;
        private bool m_IstStandard;
        private bool m_FuerRaster;
        #endregion

        #region Eigenschaften
        internal new Variante Parent
        {
            get { return (Variante)base.Parent; }
        }

        /// <summary>
        /// Der Code des Wertes, so lang wie seine Variante, '_' für ein Leerzeichen.
        /// </summary>
        public string Variante
        {
            get { return m_Variante; }
        }

        public int Wert
        {
            get { return m_Wert; }
        }

        /// <summary>
        /// Der Standardwert der Variante (Startwert einer neuen Position).
        /// </summary>
        public bool IstStandard
        {
            get { return m_IstStandard; }
        }

        /// <summary>
        /// Der Wert steht für ein freies Maß (eine freie RAL-Farbe) in einem Raster der Variante;
        /// Wert ist dann sein Vorgabemaß.
        /// </summary>
        public bool FuerRaster
        {
            get { return m_FuerRaster; }
        }
        #endregion

        #region Methoden
        /// <summary>
        /// Lässt der Wert die Zahl zu? Ein Rasterwert jede, ein fester Wert nur seine eigene.
        /// </summary>
        public bool Matches(int wert)
        {
            return m_FuerRaster || m_Wert == wert;
        }

        /// <summary>
        /// Schreibt den Code an die Stelle seiner Variante in die Variantenkombination.
        /// </summary>
        public void SetVariantSubString(StringBuilder varianten)
        {
            Conversion.Overwrite(varianten, Parent.Position - 1, m_Variante);
        }

        /// <summary>
        /// Gibt die Variantenkombination mit dem Code an der Stelle seiner Variante zurück.
        /// </summary>
        public string SetVariantSubString(string varianten)
        {
            var sb = new StringBuilder(varianten);
            SetVariantSubString(sb);
            return sb.ToString();
        }

        /// <summary>
        /// Code und Bezeichnung, durch einen Tabulator getrennt (wie BaseVariante.SymbolUndBezeichnung).
        /// </summary>
        public override string ToString()
        {
            return m_Variante + "\t" + m_Bezeichnung;
        }
        #endregion
    }
}
