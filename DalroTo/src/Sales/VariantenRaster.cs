using System;

using Dorvolia.BusinessLogic.Common;

namespace DalroTo.Sales
{
    /// <summary>
    /// Ein Raster der Sondermaße einer Variante: die Maße Min, Min + Schritt, ... bis Max, gültig,
    /// wenn die Bedingung Auszuwerten erfüllt ist.
    /// </summary>
    public class VariantenRaster : SortedBO
    {
        #region Membervariablen
        private string m_Auszuwerten;
        private int m_Min;
        private int m_Max;
        private int m_Schritt;
        #endregion

        #region Konstruktoren
        public VariantenRaster()
        {
            // The default condition "1=1" makes the raster always active.
            m_Auszuwerten = "1=1";
        }
        #endregion

        #region Eigenschaften
        public string Auszuwerten
        {
            get { return m_Auszuwerten; }
        }

        public int Max
        {
            get { return m_Max; }
        }
        #endregion

        #region Methoden
        /// <summary>
        /// Liegt das Maß im Raster?
        /// </summary>
        public bool Matches(int wert)
        {
            return wert >= m_Min && wert <= m_Max && (m_Schritt <= 1 || (wert - m_Min) % m_Schritt == 0);
        }

        /// <summary>
        /// Das nächste Maß im Raster: auf Min bis Max begrenzt und auf den nächsten Schritt
        /// aufgerundet (abgerundet, wo das über Max hinausginge).
        /// </summary>
        public int Correct(int wert)
        {
            int korrekt = Math.Min(Math.Max(wert, m_Min), m_Max);
            if (m_Schritt > 1)
            {
                int rest = (korrekt - m_Min) % m_Schritt;
                if (rest != 0)
                    korrekt += m_Schritt - rest;
                if (korrekt > m_Max)
                    korrekt -= m_Schritt;
            }
            return korrekt;
        }
        #endregion
    }

    public class VariantenRasterManager : SortedBOManager
    {
        public VariantenRasterManager(Variante parent) : base(typeof(VariantenRaster), parent)
        {
        }
    }
}
