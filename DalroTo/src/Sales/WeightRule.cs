using System;
using DalroTo.Common;
using Dorvolia.BusinessLogic.Base;

namespace DalroTo.Sales
{
    /// <summary>
    /// Eine Gewichtsregel eines Standes: Gilt die Bedingung, trägt die Formel ihr Gewicht in Gramm bei.
    /// </summary>
    public class WeightRule : BusinessObject
    {
        #region Felder
        private string m_Condition;
        private string m_Formula;
        private bool m_OnlyOnce;
        #endregion

        #region Eigenschaften
        /// <summary>
        /// Bedingung, unter der die Regel gilt; leer gilt sie immer.
        /// </summary>
        public string Condition
        {
            get { return m_Condition; }
            set { m_Condition = value; }
        }

        /// <summary>
        /// Formel für das Gewicht in Gramm.
        /// </summary>
        public string Formula
        {
            get { return m_Formula; }
            set { m_Formula = value; }
        }

        /// <summary>
        /// Bei geteilten Positionen nur für das erste Teil zählen.
        /// </summary>
        public bool OnlyOnce
        {
            get { return m_OnlyOnce; }
            set { m_OnlyOnce = value; }
        }
        #endregion

        /// <summary>
        /// Ermittelt das Gewicht in Gramm für die Werte des Formel-Auswerters.
        /// </summary>
        /// <returns>Das Gewicht in Gramm, 0 wenn die Bedingung nicht erfüllt ist.</returns>
        public int GetWeight(FormelEvaluator fe)
        {
            // The condition is evaluated as text, without the evaluator's condition cache, because
            // SB_Stand.GetWeight reuses one evaluator for all parts of a partition.
            if (!fe.Formelauswerten(m_Condition))
                return 0;
            return Convert.ToInt32(fe.ParseRealValue(m_Formula));
        }
    }
}
