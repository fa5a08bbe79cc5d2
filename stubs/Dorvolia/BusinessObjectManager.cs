// Stand-in for the maker's business-object framework (Dorvolia.dll): the list of the business
// objects of one type, loaded from the connected storage.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dorvolia.DataAccess.Base;

namespace Dorvolia.BusinessLogic.Base
{
    public class BusinessObjectManager : IEnumerable, IDisposable
    {
        private readonly Type m_Type;
        private readonly BusinessObject[] m_Parents;
        private readonly Filter m_Filter;
        private bool m_AllowEdit = true, m_AllowNew = true, m_AllowRemove = true;
        private bool m_IsDisposed;

        protected readonly List<BusinessObject> Items = new List<BusinessObject>();

        public BusinessObjectManager(Type boType) : this(boType, null, (Filter)null) { }

        public BusinessObjectManager(Type boType, Filter filter) : this(boType, null, filter) { }

        public BusinessObjectManager(Type boType, BusinessObject parent) : this(boType, parent, (Filter)null) { }

        public BusinessObjectManager(Type boType, BusinessObject parent, Filter filter)
            : this(boType, filter, parent == null ? new BusinessObject[0] : new[] { parent })
        {
        }

        /// <summary>
        /// The children of both parents, e.g. the price rules of a stand for one price list.
        /// </summary>
        public BusinessObjectManager(Type boType, BusinessObject parent, BusinessObject parent2)
            : this(boType, null, new[] { parent, parent2 })
        {
        }

        private BusinessObjectManager(Type boType, Filter filter, BusinessObject[] parents)
        {
            m_Type = boType;
            m_Filter = filter;
            m_Parents = parents;
            Load(filter);
        }

        /// <summary>
        /// The objects of the source whose OIDs are given.
        /// </summary>
        public BusinessObjectManager(BusinessObjectManager source, BusinessObject parent, ICollection<string> oids)
        {
            m_Type = source.m_Type;
            m_Parents = parent == null ? new BusinessObject[0] : new[] { parent };
            Items.AddRange(source.Items.Where(bo => oids.Contains(bo.OID)));
        }

        public BusinessObject Parent
        {
            get { return m_Parents.Length == 0 ? null : m_Parents[0]; }
        }

        public int Count
        {
            get { return Items.Count; }
        }

        /// <summary>
        /// Null for an index that has no object.
        /// </summary>
        public BusinessObject this[int index]
        {
            get { return index >= 0 && index < Items.Count ? Items[index] : null; }
            set { Items[index] = value; }
        }

        public virtual bool AllowEdit
        {
            get { return m_AllowEdit; }
            set { m_AllowEdit = value; }
        }

        public virtual bool AllowNew
        {
            get { return m_AllowNew; }
            set { m_AllowNew = value; }
        }

        public virtual bool AllowRemove
        {
            get { return m_AllowRemove; }
            set { m_AllowRemove = value; }
        }

        public bool IsDisposed
        {
            get { return m_IsDisposed; }
        }

        /// <summary>
        /// Appends the matching children of the manager's parents not yet in the list; returns
        /// how many.
        /// </summary>
        private int Load(Filter filter)
        {
            if (!DataStorage.Connected) return 0;
            int added = 0;
            foreach (BusinessObject bo in DataStorage.Connection.Load(m_Type, filter, m_Parents))
            {
                if (Items.Contains(bo)) continue;
                Items.Add(bo);
                added++;
            }
            return added;
        }

        public int ReloadObject(Filter filter)
        {
            return Load(filter);
        }

        /// <summary>
        /// Takes a condition in the form "WHERE m_Column = 'value'".
        /// </summary>
        public int ReloadObject(string whereText)
        {
            return Load(new WhereFilter(whereText));
        }

        public void RefreshData()
        {
            Items.Clear();
            Load(m_Filter);
            Sort();
        }

        protected BusinessObject NewBusinessObject()
        {
            var bo = (BusinessObject)Activator.CreateInstance(m_Type, true);
            bo.Parent = Parent;
            return bo;
        }

        public BusinessObject GetNew()
        {
            return NewBusinessObject();
        }

        public virtual int Add(object value)
        {
            Items.Add((BusinessObject)value);
            return Items.Count - 1;
        }

        public virtual void Remove(object value)
        {
            var bo = (BusinessObject)value;
            if (Items.Remove(bo)) OnItemRemoved(bo);
        }

        public void RemoveAt(int index)
        {
            BusinessObject bo = Items[index];
            Items.RemoveAt(index);
            OnItemRemoved(bo);
        }

        protected virtual void OnItemRemoved(BusinessObject bo)
        {
        }

        public bool Contains(object value)
        {
            return Items.Contains(value as BusinessObject);
        }

        public virtual void Sort()
        {
            Items.Sort((a, b) => a.CompareTo(b));
        }

        public void Sort(IComparer comparer)
        {
            Items.Sort((a, b) => comparer.Compare(a, b));
        }

        public bool TrueForAll<T>(Predicate<T> match)
        {
            return Items.Cast<T>().All(bo => match(bo));
        }

        public void Dispose()
        {
            m_IsDisposed = true;
        }

        public IEnumerator GetEnumerator()
        {
            return Items.GetEnumerator();
        }
    }
}
