using Dorvolia.DataAccess.Base;
using Dorvolia.DataAccess.XML;

namespace DataNormGenerator.Tests
{
    /// <summary>
    /// The shipped DATENRSA.XML, opened once as the program opens it.
    /// </summary>
    internal static class Data
    {
        public static DataStorage Open()
        {
            if (!DataStorage.Connected) new XmlStorage("DATENRSA.XML");
            return DataStorage.Connection;
        }
    }
}
