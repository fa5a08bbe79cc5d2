// Stand-in for the maker's business-object framework (Dorvolia.dll): the connection to the
// stored data and the mapping of business-object types to tables.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dorvolia.BusinessLogic.Base;

namespace Dorvolia.DataAccess.Base
{
    [Flags]
    public enum TableRights
    {
        None = 0,
        READ = 1,
        ReadOnly = READ,
        INSERT = 2,
        UPDATE = 4,
        DELETE = 8,
        ALL = READ | INSERT | UPDATE | DELETE
    }

    /// <summary>
    /// One table: the business objects of the type with the same name.
    /// </summary>
    public class TableMapping
    {
        public TableMapping(string tableName)
        {
            TableName = tableName;
            Rights = TableRights.ALL;
        }

        public string TableName { get; }

        public TableRights Rights { get; set; }

        public string AutoIDSequenceName { get; set; }
    }

    public class TableMappingCollection : IEnumerable<TableMapping>
    {
        private readonly List<TableMapping> m_Mappings;

        public TableMappingCollection(IEnumerable<string> tableNames)
        {
            m_Mappings = tableNames.Select(name => new TableMapping(name)).ToList();
        }

        public TableMapping GetMappingFromType(Type boType)
        {
            return m_Mappings.FirstOrDefault(tm => tm.TableName == boType.Name);
        }

        public IEnumerator<TableMapping> GetEnumerator()
        {
            return m_Mappings.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public abstract class DataStorage
    {
        private static DataStorage s_Connection;

        public static bool Connected
        {
            get { return s_Connection != null; }
        }

        public static DataStorage Connection
        {
            get { return s_Connection; }
            set { s_Connection = value; }
        }

        public abstract TableMappingCollection TableMappings { get; }

        /// <summary>
        /// The values of one column for the rows of the type's table that match the filter.
        /// </summary>
        public abstract List<string> GetStringList(Type boType, string column, Filter filter);

        /// <summary>
        /// Gives every object of the manager its manager of children in the named field;
        /// returns the number of children loaded.
        /// </summary>
        public abstract int LoadAllChildren(BusinessObjectManager manager, Type childType, string fieldName);

        internal abstract IEnumerable<BusinessObject> Load(Type boType, Filter filter, BusinessObject[] parents);

        internal abstract void Save(BusinessObject bo);
    }
}
