using DalroTo.Sales;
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

        /// <summary>
        /// The current stand for orders of a call.
        /// </summary>
        public static SB_Stand Stand(string aufruf)
        {
            Open();
            return DV_Aufruf.GetByAufruf(aufruf).Akt_Stand();
        }

        public static PriceList List
        {
            get
            {
                Open();
                return PriceList.StaticManager().ActivePriceList;
            }
        }
    }
}
