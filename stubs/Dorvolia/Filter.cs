// Stand-in for the maker's business-object framework (Dorvolia.dll): filters, turned into
// DataTable.Select conditions on the table of a business-object type.
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Dorvolia.BusinessLogic.Base
{
    public abstract class Filter
    {
        internal abstract string ToExpression(Type boType, DataTable table);

        public static Filter operator &(Filter left, Filter right)
        {
            return new AndFilter(left, right);
        }

        public static Filter operator !(Filter filter)
        {
            return new NotFilter(filter);
        }

        /// <summary>
        /// The column of a child table that refers to a parent of the given type: the m_ field of
        /// that type, else a column named after the type (or one of its base types).
        /// </summary>
        internal static string ReferenceColumn(Type childType, DataTable childTable, Type parentType)
        {
            for (Type t = childType; t != null && t != typeof(BusinessObject); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.FieldType.IsAssignableFrom(parentType) && typeof(BusinessObject).IsAssignableFrom(f.FieldType) && childTable.Columns.Contains(f.Name))
                        return f.Name;
                }
            }
            for (Type t = parentType; t != null; t = t.BaseType)
            {
                if (childTable.Columns.Contains(t.Name)) return t.Name;
            }
            throw new InvalidOperationException("Die Tabelle " + childTable.TableName + " hat keinen Verweis auf " + parentType.Name + "!");
        }

        internal static string Literal(object value)
        {
            if (value == null || value is DBNull) return "NULL";
            if (value is string s) return "'" + s.Replace("'", "''") + "'";
            if (value is bool b) return b ? "true" : "false";
            if (value is DateTime d) return "#" + d.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture) + "#";
            if (value is Enum) return Convert.ToInt32(value).ToString(CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// One column, by its name ("m_Status") or the name of its property ("Status"): a condition
    /// text such as "='X'", or a value that must be equal.
    /// </summary>
    public class SimpleFilter : Filter
    {
        private static readonly string[] Operators = { "=", "<", ">", "LIKE ", "IN ", "NOT ", "IS " };
        private readonly string m_Name;
        private readonly object m_Value;

        public SimpleFilter(string name, object value)
        {
            m_Name = name;
            m_Value = value;
        }

        internal override string ToExpression(Type boType, DataTable table)
        {
            string column = table.Columns.Contains(m_Name) || !table.Columns.Contains("m_" + m_Name) ? m_Name : "m_" + m_Name;
            if (m_Value is string text && Operators.Any(op => text.TrimStart().StartsWith(op, StringComparison.OrdinalIgnoreCase)))
                return "[" + column + "] " + text;
            object value = m_Value;
            Type columnType = table.Columns.Contains(column) ? table.Columns[column].DataType : null;
            if (value != null && columnType != null && !(value is Enum) && value.GetType() != columnType)
                value = Convert.ChangeType(value, columnType, CultureInfo.InvariantCulture);
            return value == null ? "[" + column + "] IS NULL" : "[" + column + "] = " + Literal(value);
        }
    }

    /// <summary>
    /// The rows whose reference of the object's type holds the object's OID.
    /// </summary>
    public class ParentFilter : Filter
    {
        private readonly BusinessObject m_Parent;

        public ParentFilter(BusinessObject parent)
        {
            m_Parent = parent;
        }

        internal override string ToExpression(Type boType, DataTable table)
        {
            return "[" + ReferenceColumn(boType, table, m_Parent.GetType()) + "] = " + Literal(m_Parent.OID);
        }
    }

    /// <summary>
    /// The rows that have a child of the given type matching the filter.
    /// </summary>
    public class ChildFilter : Filter
    {
        private readonly Type m_ChildType;
        private readonly Filter m_ChildFilter;

        public ChildFilter(Type childType, Filter childFilter)
        {
            m_ChildType = childType;
            m_ChildFilter = childFilter;
        }

        internal override string ToExpression(Type boType, DataTable table)
        {
            DataTable childTable = table.DataSet.Tables[m_ChildType.Name];
            string column = ReferenceColumn(m_ChildType, childTable, boType);
            string[] oids = childTable.Select(m_ChildFilter == null ? null : m_ChildFilter.ToExpression(m_ChildType, childTable))
                .Select(row => Literal(Convert.ToString(row[column], CultureInfo.InvariantCulture))).Distinct().ToArray();
            return oids.Length == 0 ? "[OID] IS NULL AND [OID] IS NOT NULL" : "[OID] IN (" + string.Join(",", oids) + ")";
        }
    }

    internal class AndFilter : Filter
    {
        private readonly Filter m_Left, m_Right;

        public AndFilter(Filter left, Filter right)
        {
            m_Left = left;
            m_Right = right;
        }

        internal override string ToExpression(Type boType, DataTable table)
        {
            return "(" + m_Left.ToExpression(boType, table) + ") AND (" + m_Right.ToExpression(boType, table) + ")";
        }
    }

    internal class NotFilter : Filter
    {
        private readonly Filter m_Filter;

        public NotFilter(Filter filter)
        {
            m_Filter = filter;
        }

        internal override string ToExpression(Type boType, DataTable table)
        {
            return "NOT (" + m_Filter.ToExpression(boType, table) + ")";
        }
    }

    /// <summary>
    /// A condition given as text, "WHERE m_Aufruf = 'X'", read as it stands.
    /// </summary>
    internal class WhereFilter : Filter
    {
        private readonly string m_Where;

        public WhereFilter(string where)
        {
            m_Where = where.Trim();
            if (m_Where.StartsWith("WHERE ", StringComparison.OrdinalIgnoreCase)) m_Where = m_Where.Substring(6);
        }

        internal override string ToExpression(Type boType, DataTable table)
        {
            return m_Where;
        }
    }
}
