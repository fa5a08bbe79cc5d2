using Dorvolia.BusinessLogic.Base;
using Dorvolia.BusinessLogic.Common;

namespace DalroTo.Common
{
    /// <summary>
    /// Die Einträge eines Wertekatalogs, nach SortNr geordnet.
    /// </summary>
    public class ValueCatalog : SortedBOManager
    {
        /// <summary>
        /// Lädt die Einträge des Katalogs mit diesem Namen.
        /// </summary>
        /// <param name="catalogName">Name des Katalogs, z.B. "Datanormgruppen".</param>
        public ValueCatalog(string catalogName)
            : base(typeof(ValueCatalogEntry), new SimpleFilter("m_CatalogName", catalogName))
        {
        }

        public new ValueCatalogEntry this[int index]
        {
            get { return (ValueCatalogEntry)base[index]; }
        }
    }
}
