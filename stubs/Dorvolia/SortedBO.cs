// Stand-in for the maker's business-object framework (Dorvolia.dll): sorted business objects.
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvolia.BusinessLogic.Base;

namespace Dorvolia.BusinessLogic.Common
{
    /// <summary>
    /// A business object with a position (column m_SortNr) among its siblings.
    /// </summary>
    public abstract class SortedBO : BusinessObject
    {
        private int m_SortNr;

        public int SortNr
        {
            get { return m_SortNr; }
            set { m_SortNr = value; }
        }

        public override int CompareTo(object obj)
        {
            var bo = obj as SortedBO;
            return bo == null ? 1 : m_SortNr.CompareTo(bo.m_SortNr);
        }
    }

    /// <summary>
    /// Keeps its objects in SortNr order.
    /// </summary>
    public class SortedBOManager : BusinessObjectManager
    {
        public SortedBOManager(Type boType) : this(boType, null, (Filter)null) { }

        public SortedBOManager(Type boType, Filter filter) : this(boType, null, filter) { }

        public SortedBOManager(Type boType, BusinessObject parent) : this(boType, parent, (Filter)null) { }

        public SortedBOManager(Type boType, BusinessObject parent, Filter filter) : base(boType, parent, filter)
        {
            Sort();
        }

        public SortedBOManager(Type boType, BusinessObject parent, BusinessObject parent2) : base(boType, parent, parent2)
        {
            Sort();
        }

        public SortedBOManager(BusinessObjectManager source, BusinessObject parent, ICollection<string> oids)
            : base(source, parent, oids)
        {
            Sort();
        }

        /// <summary>
        /// Stable order by SortNr, so equal numbers keep the order of the data.
        /// </summary>
        public override void Sort()
        {
            var sorted = Items.OrderBy(bo => ((SortedBO)bo).SortNr).ToList();
            Items.Clear();
            Items.AddRange(sorted);
        }
    }

    /// <summary>
    /// Marks a reference field whose object is looked up in the manager that the path names,
    /// starting at the object's Parent ("Parent.Varianten", "Conditions").
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SourceManagerAttribute : Attribute
    {
        public SourceManagerAttribute(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }
}
