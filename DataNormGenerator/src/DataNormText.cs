/*
 * Holds a named Datanorm text and checks on construction that it fits the format. The name must
 * have 1 to 8 characters. The text must have at most 99 non-empty lines of at most 40 characters
 * each.
 */
using System;

namespace DataNormGenerator
{
    public class DataNormText
    {
        private readonly string m_Name;
        private readonly string m_Text;
        private readonly Datanormtexttypen m_Typ;

        public DataNormText(string name, string text, Datanormtexttypen typ)
        {
            if(String.IsNullOrEmpty(name))throw new ArgumentNullException("name");
            if(String.IsNullOrEmpty(text))throw new ArgumentNullException("text");
            if(name.Length>8) throw new ArgumentOutOfRangeException("name","Die maximale Länge für den Textnamen ist 8 Zeichen!");
            // Splitting on both '\r' and '\n' and dropping empty entries means a "\r\n" pair
            // counts as one break and blank lines are not counted; the stored text keeps its
            // original line breaks.
            string[] lines = text.Split(new[]{'\r', '\n'},StringSplitOptions.RemoveEmptyEntries);
            if(lines.Length>99)throw new ArgumentOutOfRangeException("text","Es dürfen maximal 99 Zeilen in einem Text sein!");
            foreach (string s in lines)
            {
                if (s.Length > 40) throw new ArgumentOutOfRangeException("text", "Die maximale Länge für die Textzeilen ist 40 Zeichen!");
            }

            m_Name = name;
            m_Text = text;
            m_Typ = typ;
        }

        #region Properties

        public string Name
        {
            get { return m_Name; }
        }

        public string Text
        {
            get { return m_Text; }
        }

        public Datanormtexttypen Typ
        {
            get { return m_Typ; }
        }

        #endregion
    }
}
