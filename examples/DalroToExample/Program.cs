using System;
using System.Collections;
using DalroTo.Address;
using DalroTo.Common;
using DalroTo.Sales;
using Dorvolia.BusinessLogic.Base;
using Dorvolia.DataAccess.XML;

namespace DalroToExample
{
    /// <summary>
    /// Die Verkaufsposition des Aufrufers, wie sie der Bibliothek übergeben wird.
    /// </summary>
    class Position : SalesPosition
    {
    }

    static class Program
    {
        /// <summary>
        /// Öffnet DATENRSA.XML und zeigt für den Stand der Fensterbänke Preis, Texte, Gewicht,
        /// Artikelnummer und die Position zu einem Bestellkürzel.
        /// </summary>
        static void Main()
        {
            new XmlStorage("DATENRSA.XML");

            // Der Stand für Aufträge des Aufrufs "FB" und sein erster Datanorm-Stand
            DV_Aufruf aufruf = DV_Aufruf.GetByAufruf("FB");
            SB_Stand stand = aufruf.Akt_Stand();
            DatanormStand dnStand = aufruf.DatanormStaende[0];
            Console.WriteLine("Stand:         " + stand.Bezeichnung);

            // Aluminium, Ausladung 200 mm, Länge 1500 mm, RAL 7016, mit Endkappen
            string kombination = "AL20015007016E".PadRight(29, '_');
            Hashtable ht = stand.GetFormelWerte(kombination);
            Console.WriteLine("Kombination:   " + kombination);

            // Preis
            PriceList preisliste = PriceList.StaticManager()[0];
            decimal preis = stand.GetSinglePriceForDate(1, new FormelEvaluator(ht), preisliste, DateTime.Today);
            Console.WriteLine("Preis:         " + preis + " " + preisliste.UnitShort + " (" + preisliste.Bezeichnung + ")");

            // Kurz- und Langtext in Deutsch
            Language deutsch = (Language)new BusinessObjectManager(typeof(Language), new SimpleFilter("CultureName", "de"))[0];
            TextManager texte = new TextManager();
            Text kurztext = texte[deutsch, stand, TextTyp.GetTextTyp("Kurztext")];
            Text langtext = texte[deutsch, stand, TextTyp.GetTextTyp(TextTyp.LANGTEXT)];
            Console.WriteLine("Kurztext:");
            Console.WriteLine(kurztext.GetText(ht, 40));
            Console.WriteLine("Langtext:");
            Console.WriteLine(langtext.GetText(ht, 40));

            // Gewicht
            Console.WriteLine("Gewicht:       " + stand.GetWeight(ht));

            // Datanorm-Artikelnummer und die Kombination, die aus ihr zurückgelesen wird
            int kombiNummer = dnStand.VariantenZurKombiNummer(kombination);
            string artikelNummer = dnStand.ArtikelNummer(kombiNummer);
            Console.WriteLine("Artikelnummer: " + artikelNummer + " (Kombinummer " + kombiNummer + ")");
            Console.WriteLine("zurückgelesen: " + DatanormStandManager.GetVarianten(artikelNummer));

            // Die Position zu einem Bestellkürzel
            string bestellkuerzel = "FBAL-250-2000-9016-E";
            Position position = new Position();
            if (texte.ParseOrderKey(bestellkuerzel, position))
            {
                Console.WriteLine("Bestellkürzel: " + bestellkuerzel);
                Console.WriteLine("  Stand:       " + position.SB_Stand.Bezeichnung + " (Aufruf " + position.DV_Aufruf + ")");
                Console.WriteLine("  Varianten:   " + position.Varianten);
                Console.WriteLine("  Werte 1, 2:  " + position.GetValue(1) + ", " + position.GetValue(2));
            }
            else
                Console.WriteLine("Bestellkürzel: " + bestellkuerzel + " passt zu keinem Stand");
        }
    }
}
