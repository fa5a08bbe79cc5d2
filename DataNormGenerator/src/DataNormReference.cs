/*
 * Collects the references of one article, each as type, file name and description, under a shared
 * reference number. FileNames joins the names into the key by which the generator shares identical
 * references. GetEntry formats one numbered record per reference.
 */
using System;
using System.Collections.Generic;

namespace DataNormGenerator
{
    public class DataNormReference
    {
        private string m_ReferenceNumber;
        private readonly List<string> m_Types;
        private readonly List<string> m_Names;
        private readonly List<string> m_Descriptions;

        public DataNormReference()
        {
            m_Types = new List<string>();
            m_Names = new List<string>();
            m_Descriptions = new List<string>();
        }

        /// <summary>
        /// Expects exactly three '|'-separated parts; empty parts are accepted, but a '|' inside
        /// the description makes the count wrong and throws. An empty or null string throws
        /// ArgumentNullException.
        /// </summary>
        public void AddReference(string zusatzWert)
        {
            if (String.IsNullOrEmpty(zusatzWert)) throw new ArgumentNullException("zusatzWert", "Es wurde kein ZusatzWert übergeben!");
            string[] verweisTeile = zusatzWert.Split('|');
            if(verweisTeile.Length!=3) throw new ArgumentException("Es wird eine Zeichenkette der Form \"1A|name.ext|Beschreibung\" erwartet!");
            m_Types.Add(verweisTeile[0]);
            m_Names.Add(verweisTeile[1]);
            m_Descriptions.Add(verweisTeile[2]);
        }

        /// <summary>
        /// Joined names only, in the order added, so types and descriptions do not affect the key.
        /// </summary>
        public string FileNames
        {
            get { return String.Join("|", m_Names.ToArray()); }
        }

        public int Count
        {
            get { return m_Names.Count; }
        }

        public string ReferenceNumber
        {
            get { return m_ReferenceNumber; }
            set { m_ReferenceNumber = value; }
        }

        public string GetEntry(int i)
        {
            // The name is upper-cased, split at its last dot and cut to eight characters; a name
            // without a dot has an empty extension.
            string name = m_Names[i].ToUpper();
            int dot = name.LastIndexOf('.');
            string[] nameteile = dot < 0 ? new[] { name, string.Empty } : new[] { name.Substring(0, dot), name.Substring(dot + 1) };
            if (nameteile[0].Length > 8) nameteile[0] = nameteile[0].Substring(0, 8);

            // The position i+1 is written with two digits, e.g. index 0 gives "01"; e.g.
            // "drawing.pdf" yields the fields DRAWING and PDF.
            return String.Format("G;N;{0};{1:00};{2};{3};{4};{5};", m_ReferenceNumber, i + 1, m_Types[i], nameteile[0], nameteile[1], m_Descriptions[i]);
        }
    }
}
