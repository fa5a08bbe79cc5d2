// Stand-in for the maker's business-object framework (Dorvolia.dll), which is not available:
// business objects, their attributes and helpers, loaded by DataStorage from the XML data file.
using System;
using System.Collections;
using System.ComponentModel;
using Dorvolia.DataAccess.Base;

namespace Dorvolia.BusinessLogic.Base
{
    /// <summary>
    /// A persisted object: its m_ fields are filled by the storage from the columns of the same
    /// name in the table of its class.
    /// </summary>
    public abstract class BusinessObject : IComparable, IDisposable
    {
        private string oid = Guid.NewGuid().ToString("N");
        private bool isNew = true;

        public string OID
        {
            get { return oid; }
        }

        public BusinessObject Parent { get; set; }

        public bool IsNew
        {
            get { return isNew; }
        }

        /// <summary>
        /// Called by the storage when the object was read from or written to a table.
        /// </summary>
        internal void SetStored(string storedOid)
        {
            oid = storedOid;
            isNew = false;
        }

        /// <summary>
        /// A shallow copy that counts as new and has an OID of its own.
        /// </summary>
        public virtual BusinessObject Copy()
        {
            var copy = (BusinessObject)MemberwiseClone();
            copy.oid = Guid.NewGuid().ToString("N");
            copy.isNew = true;
            return copy;
        }

        public virtual void Save()
        {
            DataStorage.Connection.Save(this);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public virtual int CompareTo(object obj)
        {
            var bo = obj as BusinessObject;
            return bo == null ? 1 : string.CompareOrdinal(OID, bo.OID);
        }

        public override string ToString()
        {
            return OID;
        }
    }

    public enum E_Boolean
    {
        False = 0,
        True = 1
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class TranslateableAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class HiddenAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class CaptionAttribute : Attribute
    {
        public CaptionAttribute(string caption)
        {
            Caption = caption;
        }

        public string Caption { get; }
    }

    /// <summary>
    /// Compares objects by the value of one property.
    /// </summary>
    public class BindableListComparer : IComparer
    {
        private readonly string m_Property;
        private readonly ListSortDirection m_Direction;

        public BindableListComparer(string property, ListSortDirection direction)
        {
            m_Property = property;
            m_Direction = direction;
        }

        public int Compare(object x, object y)
        {
            int result = Comparer.Default.Compare(Value(x), Value(y));
            return m_Direction == ListSortDirection.Ascending ? result : -result;
        }

        private object Value(object obj)
        {
            return obj == null ? null : TypeDescriptor.GetProperties(obj)[m_Property].GetValue(obj);
        }
    }
}
