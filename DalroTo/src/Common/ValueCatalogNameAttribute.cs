using System;

namespace DalroTo.Common
{
    /// <summary>
    /// Nennt den Wertekatalog, aus dem die Einträge einer Eigenschaft vom Typ <see cref="ValueCatalogEntry"/> stammen.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class ValueCatalogNameAttribute : Attribute
    {
        private readonly string m_CatalogName;

        public ValueCatalogNameAttribute(string catalogName)
        {
            m_CatalogName = catalogName;
        }

        public string CatalogName => m_CatalogName;
    }
}
