using System;

namespace DalroTo.Common
{
    /// <summary>
    /// Prüfungen von Argumenten.
    /// </summary>
    public static class Check
    {
        /// <summary>
        /// Gibt den Wert zurück, wenn er nicht null ist, sodass die Prüfung auch in Konstruktor-Aufrufen stehen kann.
        /// </summary>
        /// <exception cref="ArgumentNullException">Der Wert ist null.</exception>
        public static T NotNull<T>(T value) where T : class
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value), "Es wurde kein " + typeof(T).Name + " übergeben!");
            return value;
        }
    }
}
