using System;

namespace DalroTo.Common
{
    /// <summary>
    /// Informationen zu einem Parameter
    /// </summary>
    public class ParamInfo
    {
        #region Private Felder

        /// <summary>
        /// The comment may hold a '{0}' placeholder that FunctionInfo fills with a repetition
        /// number, or with "n" in the help text.
        /// </summary>
        private readonly string m_Name;
        private readonly string m_Comment;
        private readonly ParamUsage m_Usage;
        private readonly Type m_Type;

        #endregion

        #region Konstruktoren

        /// <summary>
        /// Erzeugt eine neue Instanz
        /// </summary>
        /// <param name="name">Name des Parameters</param>
        /// <param name="comment">Kommentar des Parameters. Falls eine Nummerierung des Parameters gewünscht ist muss statt der Nummer ein '{0}' eingesetzt werden.</param>
        public ParamInfo(string name, string comment)
            : this(name, comment, typeof(double), ParamUsage.In)
        {
        }

        /// <summary>
        /// Erzeugt eine neue Instanz
        /// </summary>
        /// <param name="name">Name des Parameters</param>
        /// <param name="comment">Kommentar des Parameters. Falls eine Nummerierung des Parameters gewünscht ist muss statt der Nummer ein '{0}' eingesetzt werden.</param>
        /// <param name="usage">Verwendung des Parameters</param>
        public ParamInfo(string name, string comment, ParamUsage usage)
            : this(name, comment, typeof(double), usage)
        {
        }

        /// <summary>
        /// Erzeugt eine neue Instanz
        /// </summary>
        /// <param name="name">Name des Parameters</param>
        /// <param name="comment">Kommentar des Parameters. Falls eine Nummerierung des Parameters gewünscht ist muss statt der Nummer ein '{0}' eingesetzt werden.</param>
        /// <param name="type">Typ welcher der Parameter haben soll</param>
        public ParamInfo(string name, string comment, Type type)
            : this(name, comment, type, ParamUsage.In)
        {
        }

        /// <summary>
        /// Erzeugt eine neue Instanz
        /// </summary>
        /// <param name="name">Name des Parameters</param>
        /// <param name="comment">Kommentar des Parameters. Falls eine Nummerierung des Parameters gewünscht ist muss statt der Nummer ein '{0}' eingesetzt werden.</param>
        /// <param name="type">Typ welcher der Parameter haben soll</param>
        /// <param name="usage">Verwendung des Parameters</param>
        public ParamInfo(string name, string comment, Type type, ParamUsage usage)
        {
            // Name and comment must be non-null; the type is stored as given, so a null type is
            // accepted and later read back as null.
            if (name == null)
                throw new ArgumentNullException("name", "Es wurde kein Name übergeben!");
            if (comment == null)
                throw new ArgumentNullException("comment", "Es wurde kein Kommentar übergeben!");
            // Fields are readonly, so a ParamInfo never changes after construction and may be
            // shared between several FunctionInfo parameter lists.
            m_Name = name;
            m_Comment = comment;
            m_Usage = usage;
            m_Type = type;
        }

        #endregion Konstruktoren

        /// <summary>
        /// Typ welcher der Parameter haben soll
        /// </summary>
        public Type Type => m_Type;

        /// <summary>
        /// Der Name des Parameters
        /// </summary>
        public string Name => m_Name;

        /// <summary>
        /// Kommentar des Parameters
        /// </summary>
        public string Comment => m_Comment;

        /// <summary>
        /// Verwendung des Parameters
        /// </summary>
        public ParamUsage Usage => m_Usage;
    }
}
