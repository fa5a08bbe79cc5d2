using System;
using System.Collections.Generic;
using System.Runtime;
using System.ComponentModel;
using System.Reflection;
using Dorvolia.DataAccess.Base;
using Dorvolia.BusinessLogic.Base;
using Dorvolia.BusinessLogic.Common;

namespace DalroTo.Sales
{
    /// <summary>
    /// Beschreibt einen anhängbaren AddOn.
    /// Im Symbol steht %s als Platzhalter für einen Listenwert.
    /// </summary>
    public class AddOnDescription : SortedBO
    {
        private string m_Symbol, m_Description, m_Name;
        private EditTypes m_EditType;
        private string m_ManagerType, m_ManagerParams, m_DisplayProperty;
        private bool m_Multiple;
        private AddOnGroup m_Group;
        private string m_DbFunctionName, m_SchemeName;
        private bool m_IsMandatory;
        private string m_DefaultValue;
        private bool m_Obsolete;

        public bool Obsolete
        {
            get { return m_Obsolete; }
            set { m_Obsolete = value; }
        }

        /// <summary>
        /// Gibt den Vorgabewert dieses Zusatzes an.
        /// </summary>
        public string DefaultValue
        {
            get { return m_DefaultValue; }
            set { m_DefaultValue = value; }
        }

        /// <summary>
        /// Gibt an, ob dieser Zusatz verpflichtend ist.
        /// </summary>
        public bool IsMandatory
        {
            get { return m_IsMandatory; }
            set { m_IsMandatory = value; }
        }

        /// <summary>
        /// Gibt den Namen des Schemas an.
        /// </summary>
        public string SchemeName
        {
            get { return m_SchemeName; }
            set { m_SchemeName = value; }
        }

        /// <summary>
        /// Gibt den Namen der Datenbankfunktion an.
        /// </summary>
        public string DbFunctionName
        {
            get { return m_DbFunctionName; }
            set { m_DbFunctionName = value; }
        }

        public AddOnGroup Group
        {
            get { return m_Group; }
            set { m_Group = value; }
        }

        /// <summary>
        /// Gibt bei einer Ergebnisliste die anzuzeigende Eigenschaft der Elemente an.
        /// </summary>
        public string DisplayProperty
        {
            get { return m_DisplayProperty; }
            set { m_DisplayProperty = value; }
        }

        public string ManagerParams
        {
            get { return m_ManagerParams; }
            set { m_ManagerParams = value; }
        }

        public string ManagerType
        {
            get { return m_ManagerType; }
            set { m_ManagerType = value; }
        }

        public EditTypes EditType
        {
            get { return m_EditType; }
            set { m_EditType = value; }
        }

        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }


        public string Description
        {
            get { return m_Description; }
            set { m_Description = value; }
        }

        /// <summary>
        /// Einheit mit Platzhaltern.
        /// </summary>
        public string Symbol
        {
            get { return m_Symbol; }
            set { m_Symbol = value; }
        }

        /// <summary>
        /// Gibt an, ob mehere Einträge möglich sind, oder nur ein einzelner.
        /// </summary>
		[DefaultValue(false)]
        public bool Multiple
        {
            get { return m_Multiple; }
            set { m_Multiple = value; }
        }

        /// <summary>
        /// Gibt alle der definierten Einheit entsprechenden Symbole an.
        /// </summary>
        public List<string> GetSymbols()
        {
            List<string> symbols = new List<string>();
            // Only a ManagerParams value starting with "LIST" expands the symbol. It is split at
            // single spaces into the keyword, a full type name (the text before its first dot is
            // loaded as the assembly) and the argument for GetStringList. Otherwise the list holds
            // just Symbol as it is, placeholder included.
            if (!string.IsNullOrEmpty(m_ManagerParams) && m_ManagerParams.StartsWith("LIST"))
            {
                string[] prm = m_ManagerParams.Split(' ');
                // Assembly and type are loaded outside the try block, so a missing assembly or too
                // few parameters throws to the caller.
                Type t = Assembly.Load(prm[1].Split('.')[0]).GetType(prm[1]);
                try
                {
                    foreach (string value in DataStorage.Connection.GetStringList(t, prm[2], null))
                    {
                        // Each list value replaces every %s, e.g. symbol "%s mm" with values 10
                        // and 20 gives "10 mm" and "20 mm".
                        symbols.Add(m_Symbol.Replace("%s", value));
                    }
                }
                catch (Exception)
                {
                    // If reading the list fails, the SB_Zusatz mapping rights are combined with
                    // ReadOnly and the symbols gathered so far are returned.
                    DataStorage.Connection.TableMappings.GetMappingFromType(typeof(SB_Zusatz)).Rights &= TableRights.ReadOnly;
                }
            }
            else { symbols.Add(m_Symbol); }
            return symbols;
        }

        private static AddOnDescriptionManager s_AddOnDescriptions;

        /// <summary>
        /// Statischer Zugriff auf den <see cref="AddOnDescriptionManager" />.
        /// </summary>
        /// <value>Ein AddOnDescriptionManager-Objekt, das statisch ist.</value>
        public static AddOnDescriptionManager GetStaticManager
        {
            get
            {
                // A new manager is built on first use and again after the previous one was
                // disposed; references kept to the old one stay disposed.
                if (s_AddOnDescriptions == null || s_AddOnDescriptions.IsDisposed) s_AddOnDescriptions = new AddOnDescriptionManager();
                return s_AddOnDescriptions;
            }
        }
    }
}
