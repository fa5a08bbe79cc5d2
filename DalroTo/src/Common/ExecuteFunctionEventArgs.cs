using System;

namespace DalroTo.Common
{
    /// <summary>
    /// Behandelt eine dem Formel-Auswerter unbekannte Funktion.
    /// </summary>
    public delegate void ExecuteFunctionEventHandler(object sender, ExecuteFunctionEventArgs e);

    /// <summary>
    /// Daten zu einer dem Formel-Auswerter unbekannten Funktion; der Behandler legt das Ergebnis in <see cref="Result"/> ab.
    /// </summary>
    public class ExecuteFunctionEventArgs : EventArgs
    {
        private readonly string m_Name;
        private readonly object[] m_Parameters;
        private object m_Result;

        public ExecuteFunctionEventArgs(string name, object[] parameters)
        {
            m_Name = name;
            m_Parameters = parameters;
        }

        /// <summary>
        /// Name der Funktion, wie er in der Formel steht.
        /// </summary>
        public string Name => m_Name;

        /// <summary>
        /// Die bereits ausgewerteten Parameter.
        /// </summary>
        public object[] Parameters => m_Parameters;

        /// <summary>
        /// Ergebnis der Funktion.
        /// </summary>
        public object Result
        {
            get { return m_Result; }
            set { m_Result = value; }
        }
    }
}
