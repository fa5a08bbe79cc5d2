using System;
using System.Collections.Generic;
using System.Globalization;

namespace DalroTo.Common
{
    /// <summary>
    /// Eine Funktion des Formel-Auswerters; erhält die ausgewerteten Parameter.
    /// </summary>
    public delegate object Function(object[] parameters);

    /// <summary>
    /// Prüft die Parameter einer Funktion und löst bei ungültigen Werten eine Ausnahme aus.
    /// </summary>
    public delegate void ParamChecker(object[] parameters);

    /// <summary>
    /// Die dem Formel-Auswerter bekannten Funktionen und die Zahlumwandlung.
    /// </summary>
    public static class Functions
    {
        #region Funktionstabelle

        private static readonly Dictionary<string, FunctionInfo> s_Functions = BuildFunctions();

        private static Dictionary<string, FunctionInfo> BuildFunctions()
        {
            var list = new[]
            {
                new FunctionInfo("MIN", "Liefert den kleinsten der Werte.", Min,
                    new[] { new ParamInfo("Wert", "Wert {0}", ParamUsage.InLoop) }, typeof(double)),
                new FunctionInfo("MAX", "Liefert den größten der Werte.", Max,
                    new[] { new ParamInfo("Wert", "Wert {0}", ParamUsage.InLoop) }, typeof(double)),
                new FunctionInfo("ABS", "Liefert den Betrag des Wertes.", Abs,
                    new[] { new ParamInfo("Wert", "Wert") }, typeof(double)),
                new FunctionInfo("RUNDEN", "Rundet den Wert kaufmännisch auf die angegebenen Nachkommastellen (ohne Angabe auf eine ganze Zahl).", Runden,
                    new[]
                    {
                        new ParamInfo("Wert", "Wert"),
                        new ParamInfo("Stellen", "Anzahl der Nachkommastellen", typeof(int), ParamUsage.Optional)
                    }, typeof(double))
            };
            var functions = new Dictionary<string, FunctionInfo>();
            foreach (FunctionInfo fi in list)
                functions.Add(fi.Name, fi);
            return functions;
        }

        /// <summary>
        /// Liefert die Beschreibung der Funktion mit diesem Namen (Groß-/Kleinschreibung beachtet).
        /// </summary>
        /// <returns>Die Funktionsinformation oder null, wenn die Funktion unbekannt ist.</returns>
        public static FunctionInfo Function(string name)
        {
            return s_Functions.TryGetValue(name, out FunctionInfo fi) ? fi : null;
        }

        /// <summary>
        /// The argument itself is returned, so MIN(3;5) stays an int and MIN(2.5;3) a double.
        /// </summary>
        private static object Min(object[] parameters)
        {
            object result = parameters[0];
            for (int i = 1; i < parameters.Length; i++)
            {
                if (CDbl(parameters[i]) < CDbl(result)) result = parameters[i];
            }
            return result;
        }

        private static object Max(object[] parameters)
        {
            object result = parameters[0];
            for (int i = 1; i < parameters.Length; i++)
            {
                if (CDbl(parameters[i]) > CDbl(result)) result = parameters[i];
            }
            return result;
        }

        /// <summary>
        /// An int stays an int and a float a float; everything else is computed as double.
        /// </summary>
        private static object Abs(object[] parameters)
        {
            object value = parameters[0];
            if (value is int i) return Math.Abs(i);
            if (value is float f) return Math.Abs(f);
            return Math.Abs(CDbl(value));
        }

        /// <summary>
        /// Halves are rounded away from zero, so 2.5 gives 3 and -1.25 with one decimal gives -1.3.
        /// The value is rounded as a decimal, so 1.005 with two decimals gives 1.01 although the
        /// double lies just below 1.005.
        /// </summary>
        private static object Runden(object[] parameters)
        {
            int decimals = parameters.Length > 1 ? Convert.ToInt32(parameters[1], CultureInfo.InvariantCulture) : 0;
            return (double)Math.Round((decimal)CDbl(parameters[0]), decimals, MidpointRounding.AwayFromZero);
        }

        #endregion

        #region Zahlumwandlung

        /// <summary>
        /// Wandelt einen Wert in eine double-Zahl um; Text wird wie bei <see cref="TryParseDbl"/> gelesen.
        /// </summary>
        /// <exception cref="FormatException">Der Text ist keine Zahl.</exception>
        /// <exception cref="InvalidCastException">Der Wert lässt sich nicht umwandeln.</exception>
        public static double CDbl(object value)
        {
            if (value is string s)
            {
                if (TryParseDbl(s, out double d)) return d;
                throw new FormatException("\"" + s + "\" ist keine Zahl!");
            }
            return Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Liest eine Zahl aus einem Text; Punkt und Komma gelten beide als Dezimaltrennzeichen,
        /// Tausendertrennzeichen sind nicht erlaubt, Exponenten (1E-5) schon.
        /// </summary>
        public static bool TryParseDbl(string value, out double result)
        {
            return double.TryParse(value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out result);
        }

        #endregion
    }
}
