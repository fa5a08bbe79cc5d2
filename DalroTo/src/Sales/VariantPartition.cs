using System;
using System.Collections;

using Dorvolia.BusinessLogic.Common;

using DalroTo.Common;

namespace DalroTo.Sales
{
    /// <summary>
    /// Die Teilung des Maßes einer Variante in gleiche Teile, keiner größer als MaxTeil; die Teile
    /// stehen als int[] unter [Symbol.WERTE] in der Formeltabelle.
    /// </summary>
    public class VariantPartition : SortedBO
    {
        #region Membervariablen
        private string m_MaxTeil;
        private string m_PartsLike;
        #endregion

        #region Eigenschaften
        /// <summary>
        /// Die geteilte Variante.
        /// </summary>
        public Variante Variante
        {
            get { return (Variante)Parent; }
        }

        /// <summary>
        /// Die Variante, deren Teilezahl diese Teilung übernimmt, oder null.
        /// </summary>
        public Variante PartsLike
        {
            get { return string.IsNullOrEmpty(m_PartsLike) ? null : Variante.Parent.Varianten[m_PartsLike]; }
        }
        #endregion

        #region Methoden
        /// <summary>
        /// Teilt das Maß in gleiche Teile (die ersten um eins größer, wo es nicht aufgeht), z.B.
        /// 3100 bei MaxTeil 1500 in 1034, 1033 und 1033; mit PartsLike in so viele Teile wie jene
        /// Variante.
        /// </summary>
        public int[] GetParts(int wert, FormelEvaluator fe)
        {
            int anzahl;
            Variante like = PartsLike;
            if (like != null)
            {
                anzahl = like.Partition.GetParts((int)fe.Hashtable[like.Symbol + ".WERT"], fe).Length;
            }
            else
            {
                int max = Convert.ToInt32(Functions.CDbl(fe.ParseRealValue(m_MaxTeil)));
                anzahl = max > 0 ? (wert + max - 1) / max : 1;
            }
            if (anzahl < 1)
                anzahl = 1;

            var teile = new int[anzahl];
            for (int i = 0; i < anzahl; i++)
                teile[i] = wert / anzahl + (i < wert % anzahl ? 1 : 0);
            return teile;
        }

        /// <summary>
        /// Legt die Teile des aktuellen Maßes [Symbol.WERT] als [Symbol.WERTE] in die Tabelle.
        /// </summary>
        public void AddSymbols(FormelEvaluator fe)
        {
            Hashtable ht = fe.Hashtable;
            object wert = ht[Variante.Symbol + ".WERT"];
            if (wert is int)
                ht[Variante.Symbol + ".WERTE"] = GetParts((int)wert, fe);
        }
        #endregion
    }
}
