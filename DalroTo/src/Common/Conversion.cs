using System;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace DalroTo.Common
{
    /// <summary>
    /// Umwandlungen von Zahlen und Zeichenketten.
    /// </summary>
    public static class Conversion
    {
        #region Datanorm-Nummern

        /// <summary>
        /// Schreibt eine Zahl mit den Ziffern des angegebenen Zeichensatzes.
        /// </summary>
        /// <param name="number">Nicht negative Zahl.</param>
        /// <param name="chars">Ziffernzeichen; ihre Anzahl ist die Basis, das erste Zeichen steht für 0.</param>
        /// <returns>Die Zahl ohne führende Nullen, z.B. 36 mit "0-9A-Z" als "10", 0 als "0".</returns>
        public static string IntToDatanorm(this int number, string chars)
        {
            int numberBase = chars.Length;
            var sb = new StringBuilder();
            // The lowest digit is taken first and put in front, so 0 still gives one digit.
            do
            {
                sb.Insert(0, chars[number % numberBase]);
                number /= numberBase;
            }
            while (number > 0);
            return sb.ToString();
        }

        /// <summary>
        /// Liest eine mit <see cref="IntToDatanorm"/> geschriebene Zahl zurück.
        /// </summary>
        /// <param name="text">Ziffern aus dem Zeichensatz; führende Zeichen für 0 zählen nicht.</param>
        /// <param name="chars">Ziffernzeichen; ihre Anzahl ist die Basis.</param>
        /// <returns>Die Zahl, z.B. "00000Z" mit "0-9A-Z" als 35.</returns>
        public static int DatanormToInt(string text, string chars)
        {
            int numberBase = chars.Length;
            int number = 0;
            foreach (char c in text)
            {
                int digit = chars.IndexOf(c);
                if (digit < 0)
                    throw new ArgumentException(string.Format("Das Zeichen '{0}' ist keine Ziffer aus \"{1}\"!", c, chars), nameof(text));
                number = number * numberBase + digit;
            }
            return number;
        }

        #endregion

        #region Zeichenketten

        /// <summary>
        /// Prüft, ob der Text eine ganze Zahl ist, wie Convert.ToInt32 sie liest.
        /// </summary>
        public static bool IsNumeric(string value)
        {
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.CurrentCulture, out _);
        }

        /// <summary>
        /// Prüft, ob der Text keine Kleinbuchstaben enthält; Ziffern und '_' sind erlaubt, ein leerer Text nicht.
        /// </summary>
        public static bool IsUpper(string value)
        {
            if (string.IsNullOrEmpty(value)) return false;
            foreach (char c in value)
            {
                if (char.IsLower(c)) return false;
            }
            return true;
        }

        /// <summary>
        /// Überschreibt die Zeichen ab <paramref name="index"/> mit <paramref name="text"/>; die Länge bleibt gleich.
        /// </summary>
        public static void Overwrite(StringBuilder sb, int index, string text)
        {
            for (int i = 0; i < text.Length; i++)
                sb[index + i] = text[i];
        }

        /// <summary>
        /// Ersetzt jedes Zeichen aus <paramref name="fromChars"/> durch das Zeichen an gleicher Stelle in
        /// <paramref name="toChars"/>, z.B. Translate("A_ B", "_ ", "..") ergibt "A..B".
        /// </summary>
        public static string Translate(string text, string fromChars, string toChars)
        {
            char[] result = text.ToCharArray();
            for (int i = 0; i < result.Length; i++)
            {
                int pos = fromChars.IndexOf(result[i]);
                if (pos >= 0) result[i] = toChars[pos];
            }
            return new string(result);
        }

        #endregion

        #region Objektpfade

        /// <summary>
        /// Geht einen Schritt eines Pfades der Formel, z.B. "X.Laenge" oder "X[1;2]": eine öffentliche
        /// Eigenschaft oder ein öffentliches Feld namens <paramref name="part"/>, oder, wenn
        /// <paramref name="part"/> die Form "[a;b]" hat, einen Indexer mit diesen Argumenten.
        /// </summary>
        /// <param name="obj">Objekt, von dem gelesen wird.</param>
        /// <param name="part">Name oder Index in eckigen Klammern, Argumente durch ';' getrennt.</param>
        /// <returns>Der gelesene Wert, oder null, wenn das Objekt null ist oder den Namen nicht kennt.</returns>
        public static object GetValue(object obj, string part)
        {
            if (obj == null) return null;
            if (part.StartsWith("[") && part.EndsWith("]"))
                return GetIndexedValue(obj, part.Substring(1, part.Length - 2).Split(';'));

            // The most derived declaration wins, so a property hidden with 'new' is not ambiguous.
            for (Type type = obj.GetType(); type != null; type = type.BaseType)
            {
                const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly;
                foreach (PropertyInfo pi in type.GetProperties(flags))
                {
                    if (pi.Name == part && pi.CanRead && pi.GetIndexParameters().Length == 0)
                        return pi.GetValue(obj, null);
                }
                FieldInfo fi = type.GetField(part, flags);
                if (fi != null)
                    return fi.GetValue(obj);
            }
            return null;
        }

        private static object GetIndexedValue(object obj, string[] args)
        {
            if (obj is Array array)
            {
                int[] indices = new int[args.Length];
                for (int i = 0; i < args.Length; i++)
                    indices[i] = Convert.ToInt32(args[i], CultureInfo.CurrentCulture);
                return array.GetValue(indices);
            }

            // Among indexers with the right number of parameters one whose arguments convert to a
            // typed parameter (int, enum ...) is preferred to one taking text, so "[0]" reads by
            // position and "[B]" by name where a class offers both.
            PropertyInfo best = null;
            object[] bestValues = null;
            bool bestTyped = false;
            foreach (PropertyInfo pi in obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                ParameterInfo[] parameters = pi.GetIndexParameters();
                if (parameters.Length != args.Length || !pi.CanRead) continue;
                object[] values = new object[args.Length];
                bool typed = false;
                bool converted = true;
                for (int i = 0; i < args.Length && converted; i++)
                {
                    Type t = parameters[i].ParameterType;
                    converted = TryConvert(args[i], t, out values[i]);
                    typed |= t != typeof(string) && t != typeof(object);
                }
                if (!converted || (best != null && (bestTyped || !typed))) continue;
                best = pi;
                bestValues = values;
                bestTyped = typed;
            }
            return best?.GetValue(obj, bestValues);
        }

        private static bool TryConvert(string text, Type type, out object value)
        {
            value = text;
            if (type == typeof(string) || type == typeof(object)) return true;
            try
            {
                // The evaluator writes the index arguments with ToString(), so they are read back
                // in the current culture.
                value = type.IsEnum ? Enum.Parse(type, text) : Convert.ChangeType(text, type, CultureInfo.CurrentCulture);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
            {
                return false;
            }
        }

        #endregion
    }
}
