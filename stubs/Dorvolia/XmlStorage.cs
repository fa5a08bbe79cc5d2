// Stand-in for the maker's business-object framework (Dorvolia.dll): the storage on an XML data
// file (an ADO.NET DataSet with its schema beside it, DATENRSA.XML and DATENRSA.XSD).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Dorvolia.BusinessLogic.Base;
using Dorvolia.BusinessLogic.Common;
using Dorvolia.DataAccess.Base;

namespace Dorvolia.DataAccess.XML
{
    public class XmlStorage : DataStorage
    {
        private const BindingFlags FIELDS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private DataSet m_Data;
        private TableMappingCollection m_Mappings;
        // The same row gives the same object wherever it is loaded.
        private readonly Dictionary<string, BusinessObject> m_Objects = new Dictionary<string, BusinessObject>();

        /// <summary>
        /// Opens the data file and becomes the connection.
        /// </summary>
        public XmlStorage(string fileName)
        {
            LoadFile(fileName);
            Connection = this;
        }

        /// <summary>
        /// Reads the schema (the file name with the extension .XSD) and then the data.
        /// </summary>
        public void LoadFile(string fileName)
        {
            var data = new DataSet();
            data.ReadXmlSchema(Path.ChangeExtension(fileName, ".XSD"));
            data.ReadXml(fileName, XmlReadMode.IgnoreSchema);
            m_Data = data;
            m_Mappings = new TableMappingCollection(data.Tables.Cast<DataTable>().Select(t => t.TableName));
        }

        public override TableMappingCollection TableMappings
        {
            get { return m_Mappings; }
        }

        private DataRow[] Select(Type boType, Filter filter, out DataTable table)
        {
            table = m_Data.Tables[boType.Name];
            if (table == null) throw new DataException("Die Tabelle " + boType.Name + " fehlt in den Daten!");
            return table.Select(filter == null ? null : filter.ToExpression(boType, table));
        }

        public override List<string> GetStringList(Type boType, string column, Filter filter)
        {
            DataTable table;
            return Select(boType, filter, out table).Select(row => Convert.ToString(row[column], CultureInfo.InvariantCulture)).ToList();
        }

        public override int LoadAllChildren(BusinessObjectManager manager, Type childType, string fieldName)
        {
            int count = 0;
            foreach (BusinessObject bo in manager)
            {
                FieldInfo field = FindField(bo.GetType(), fieldName);
                var children = (BusinessObjectManager)Activator.CreateInstance(field.FieldType,
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { bo }, null);
                field.SetValue(bo, children);
                count += children.Count;
            }
            return count;
        }

        internal override IEnumerable<BusinessObject> Load(Type boType, Filter filter, BusinessObject[] parents)
        {
            foreach (BusinessObject parent in parents)
            {
                var parentFilter = new ParentFilter(parent);
                filter = filter == null ? parentFilter : parentFilter & filter;
            }
            DataTable table;
            DataRow[] rows = Select(boType, filter, out table);
            return rows.Select(row => GetObject(boType, row, parents.FirstOrDefault())).ToList();
        }

        private BusinessObject GetObject(Type boType, DataRow row, BusinessObject parent)
        {
            string oid = Convert.ToString(row["OID"], CultureInfo.InvariantCulture);
            string key = boType.Name + "|" + oid;
            BusinessObject bo;
            if (m_Objects.TryGetValue(key, out bo))
            {
                if (bo.Parent == null) bo.Parent = parent;
                return bo;
            }
            bo = (BusinessObject)Activator.CreateInstance(boType, true);
            bo.SetStored(oid);
            bo.Parent = parent;
            m_Objects.Add(key, bo);
            for (Type t = boType; t != typeof(BusinessObject); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(FIELDS))
                {
                    if (!field.Name.StartsWith("m_") || !row.Table.Columns.Contains(field.Name) || row.IsNull(field.Name)) continue;
                    field.SetValue(bo, ReadValue(bo, field, row[field.Name]));
                }
            }
            return bo;
        }

        private object ReadValue(BusinessObject bo, FieldInfo field, object value)
        {
            Type type = field.FieldType;
            if (typeof(BusinessObject).IsAssignableFrom(type))
            {
                string oid = Convert.ToString(value, CultureInfo.InvariantCulture);
                var source = (SourceManagerAttribute)Attribute.GetCustomAttribute(field, typeof(SourceManagerAttribute));
                if (source != null)
                {
                    var manager = FollowPath(bo.Parent, source.Path) as IEnumerable;
                    return manager?.Cast<BusinessObject>().FirstOrDefault(o => o.OID == oid);
                }
                DataTable table = m_Data.Tables[type.Name];
                DataRow row = table?.Select("[OID] = " + Filter.Literal(oid)).FirstOrDefault();
                return row == null ? null : GetObject(type, row, null);
            }
            if (type.IsEnum) return Enum.ToObject(type, Convert.ToInt32(value, CultureInfo.InvariantCulture));
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        private static object FollowPath(object start, string path)
        {
            object current = start;
            foreach (string part in path.Split('.'))
            {
                if (current == null) return null;
                // Subclasses hide Parent with a typed one; the framework's own is meant.
                current = part == "Parent" && current is BusinessObject bo
                    ? bo.Parent
                    : current.GetType().GetProperty(part, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(current, null);
            }
            return current;
        }

        private static FieldInfo FindField(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                FieldInfo field = t.GetField(name, FIELDS);
                if (field != null) return field;
            }
            throw new MissingFieldException(type.Name, name);
        }

        /// <summary>
        /// Writes the persisted fields back into the object's row, if the table allows it.
        /// </summary>
        internal override void Save(BusinessObject bo)
        {
            Type boType = bo.GetType();
            DataTable table = m_Data.Tables[boType.Name];
            TableRights needed = bo.IsNew ? TableRights.INSERT : TableRights.UPDATE;
            if (table == null || (m_Mappings.GetMappingFromType(boType).Rights & needed) != needed)
                throw new InvalidOperationException("Die Tabelle " + boType.Name + " darf nicht geändert werden!");
            DataRow row = table.Select("[OID] = " + Filter.Literal(bo.OID)).FirstOrDefault();
            if (row == null)
            {
                row = table.NewRow();
                row["OID"] = bo.OID;
                if (bo.Parent != null)
                    row[Filter.ReferenceColumn(boType, table, bo.Parent.GetType())] = bo.Parent.OID;
                table.Rows.Add(row);
            }
            for (Type t = boType; t != typeof(BusinessObject); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(FIELDS))
                {
                    if (!field.Name.StartsWith("m_") || !table.Columns.Contains(field.Name)) continue;
                    object value = field.GetValue(bo);
                    if (value is BusinessObject reference) value = reference.OID;
                    else if (value is Enum) value = Convert.ToInt32(value);
                    row[field.Name] = value ?? DBNull.Value;
                }
            }
            bo.SetStored(bo.OID);
            m_Objects[boType.Name + "|" + bo.OID] = bo;
        }
    }
}
