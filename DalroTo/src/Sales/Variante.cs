using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

using Dorvolia.BusinessLogic.Base;

using DalroTo.Common;

namespace DalroTo.Sales
{
    /// <summary>
    /// Eine Variante eines SB_Standes: sie belegt Laenge Zeichen ab der (1-basierten) Position der
    /// 29-stelligen Variantenkombination; ihre Werte stehen in VariantenWerte.
    /// </summary>
    [DefaultProperty("Bezeichnung")]
    public class Variante : BaseVariante
    {
        #region Membervariablen
        private string m_Symbol;
        private string m_Bezeichnung;
        private int m_Position;
        private int m_Laenge;
        private bool m_Numerisch;
        private int m_Sondermass;
        private string m_Unit;

        // Nicht gespeichert: die Kinder der Variante, beim ersten Zugriff geladen.
        private VariantenWertManager m_VariantenWerte;
        private VariantenRasterManager m_Raster;
        private VariantPartition m_Partition;
        private bool m_PartitionGeladen;
        #endregion

        #region Eigenschaften
        internal new SB_Stand Parent
        {
            get { return (SB_Stand)base.Parent; }
        }

        public override string Bezeichnung
        {
            get { return m_Bezeichnung; }
            set { m_Bezeichnung = value; }
        }

        public override string Symbol
        {
            get { return m_Symbol; }
            set { m_Symbol = value; }
        }

        public override int Laenge
        {
            get { return m_Laenge; }
            set { m_Laenge = value; }
        }

        public override bool Numerisch
        {
            get { return m_Numerisch; }
            set { m_Numerisch = value; }
        }

        /// <summary>
        /// 0: kein Sondermaß; 1 bis 4: der Wert der Position (SalesPosition.GetValue), der das Maß
        /// dieser Variante hält.
        /// </summary>
        public override int Sondermass
        {
            get { return m_Sondermass; }
            set { m_Sondermass = value; }
        }

        /// <summary>
        /// Die 1-basierte Stelle der Variante in der Variantenkombination.
        /// </summary>
        public int Position
        {
            get { return m_Position; }
        }

        /// <summary>
        /// Die Einheit der Werte: "mm" bei Maßen, "RAL" bei einer RAL-Farbvariante.
        /// </summary>
        public string Unit
        {
            get { return m_Unit; }
        }

        public VariantenWertManager VariantenWerte
        {
            get
            {
                if (m_VariantenWerte == null)
                    m_VariantenWerte = new VariantenWertManager(this);
                return m_VariantenWerte;
            }
        }

        public override IVariantValueManager Werte
        {
            get { return VariantenWerte; }
        }

        /// <summary>
        /// Die Raster der Sondermaße, in der Reihenfolge ihrer Prüfung.
        /// </summary>
        public VariantenRasterManager Raster
        {
            get
            {
                if (m_Raster == null)
                    m_Raster = new VariantenRasterManager(this);
                return m_Raster;
            }
        }

        /// <summary>
        /// Die Aufteilung des Maßes in Teile, oder null, wenn die Variante nicht geteilt wird.
        /// </summary>
        public VariantPartition Partition
        {
            get
            {
                if (!m_PartitionGeladen)
                {
                    var partitions = new BusinessObjectManager(typeof(VariantPartition), this);
                    m_Partition = partitions.Count > 0 ? (VariantPartition)partitions[0] : null;
                    m_PartitionGeladen = true;
                }
                return m_Partition;
            }
        }

        /// <summary>
        /// Die Anzahl der Werte, die in die Zahl der Datanorm-Kombinationen des Standes eingeht.
        /// </summary>
        public int DatanormCount
        {
            get { return VariantenWerte.Count; }
        }
        #endregion

        #region Methoden
        public bool IsRALVariant()
        {
            return m_Unit == "RAL";
        }

        /// <summary>
        /// Schneidet die Zeichen dieser Variante aus einer 29-stelligen Variantenkombination aus.
        /// </summary>
        public string GetVariantenSubstring(string varianten)
        {
            return varianten.Substring(m_Position - 1, m_Laenge);
        }

        /// <summary>
        /// Sucht den Wert zu einer ganzen Variantenkombination (29 Zeichen) oder zum Code allein;
        /// ein Leerzeichen gilt wie '_'. Null, wenn kein Wert passt.
        /// </summary>
        public VariantenWert FindeVariantenWert(string variante)
        {
            if (variante.Length == 29)
                variante = GetVariantenSubstring(variante);
            variante = variante.Replace(' ', '_');

            foreach (VariantenWert vw in VariantenWerte)
            {
                if (vw.Variante == variante)
                    return vw;
            }
            return null;
        }

        /// <summary>
        /// Sucht den Wert, dessen Code unter dem Symbol der Variante in der Tabelle steht; null,
        /// wenn das Symbol fehlt.
        /// </summary>
        public VariantenWert FindeVariantenWert(Hashtable ht)
        {
            object code = ht[m_Symbol];
            return code == null ? null : FindeVariantenWert(code.ToString());
        }

        /// <summary>
        /// Sucht den Wert zu einer Zahl (Maß, RAL-Nummer): den festen Wert mit dieser Zahl, sonst
        /// den ersten Rasterwert.
        /// </summary>
        public VariantenWert FindeVariantenWert(int wert)
        {
            return FindeVariantenWert(wert, false, null);
        }

        /// <summary>
        /// Sucht den Wert zu einer Zahl: den festen Wert mit genau dieser Zahl, sonst den ersten
        /// Rasterwert; mit <paramref name="rasterPruefen"/> nur einen Rasterwert, in dessen Raster
        /// die Zahl passt (im aktiven Raster der Tabelle, ohne Tabelle in einem der Raster).
        /// </summary>
        public VariantenWert FindeVariantenWert(int wert, bool rasterPruefen, Hashtable ht)
        {
            foreach (VariantenWert vw in VariantenWerte)
            {
                if (!vw.FuerRaster && vw.Wert == wert)
                    return vw;
            }

            VariantenRaster raster = rasterPruefen && ht != null ? AktivesRaster(ht) : null;
            foreach (VariantenWert vw in VariantenWerte)
            {
                if (vw.FuerRaster && (!rasterPruefen || GueltigeKombination(wert, vw, raster)))
                    return vw;
            }
            return null;
        }

        public override IVariantenWert FindeWert(Hashtable ht)
        {
            return FindeVariantenWert(ht);
        }

        public override IVariantenWert FindeWert(string sign)
        {
            return FindeVariantenWert(sign);
        }

        /// <summary>
        /// Schreibt den Wert in die Formeltabelle: [Symbol] = Code, [Symbol.INDEX] = Stelle in
        /// VariantenWerte (SortNr - 1) und bei numerischen Varianten [Symbol.WERT] = seine Zahl.
        /// </summary>
        public override void AddFormelWerte(IVariantenWert vWert, Hashtable ht)
        {
            ht[m_Symbol] = vWert.Variante;
            ht[m_Symbol + ".INDEX"] = vWert.SortNr - 1;
            if (m_Numerisch)
                ht[m_Symbol + ".WERT"] = vWert.Wert;
        }

        /// <summary>
        /// Wie AddFormelWerte(vWert, ht), aber mit dem übergebenen Maß als [Symbol.WERT].
        /// </summary>
        public void AddFormelWerte(IVariantenWert vWert, int wert, Hashtable ht)
        {
            AddFormelWerte(vWert, ht);
            ht[m_Symbol + ".WERT"] = wert;
        }

        /// <summary>
        /// Das Symbol, [Symbol.INDEX], bei numerischen Varianten [Symbol.WERT] und bei geteilten
        /// Varianten [Symbol.WERTE].
        /// </summary>
        public override List<string> GetSymbole()
        {
            List<string> result = base.GetSymbole();
            if (m_Numerisch)
                result.Add(m_Symbol + ".WERT");
            if (Partition != null)
                result.Add(m_Symbol + ".WERTE");
            return result;
        }

        /// <summary>
        /// Das erste Raster, dessen Bedingung mit den Werten der Tabelle erfüllt ist, oder null.
        /// </summary>
        public VariantenRaster AktivesRaster(Hashtable ht)
        {
            if (Raster.Count == 0)
                return null;
            var fe = new FormelEvaluator(ht);
            foreach (VariantenRaster raster in Raster)
            {
                if (fe.Formelauswerten(raster.Auszuwerten))
                    return raster;
            }
            return null;
        }

        /// <summary>
        /// Passt das Maß zum Wert? Ein fester Wert verlangt genau seine Zahl, ein Rasterwert ein
        /// Maß im übergebenen Raster (ohne Raster: in einem der Raster der Variante, ohne Raster
        /// überhaupt: jedes Maß).
        /// </summary>
        public bool GueltigeKombination(int wert, VariantenWert vWert, VariantenRaster raster)
        {
            if (!vWert.Matches(wert))
                return false;
            if (!vWert.FuerRaster)
                return true;
            if (raster != null)
                return raster.Matches(wert);
            if (Raster.Count == 0)
                return true;
            foreach (VariantenRaster r in Raster)
            {
                if (r.Matches(wert))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Die Werte, die die aktiven Gültigkeitsgruppen des Standes zu den Werten der Tabelle noch
        /// zulassen; <paramref name="variantenRaster"/> ist das aktive Raster.
        /// </summary>
        public override List<IVariantenWert> FindPossibleVariantValues(Hashtable ht, int department,
            out VariantenRaster variantenRaster)
        {
            variantenRaster = AktivesRaster(ht);

            var result = new List<IVariantenWert>();
            foreach (VariantenWert vw in VariantenWerte)
            {
                var fe = new FormelEvaluator(new Hashtable(ht));
                AddFormelWerte(vw, fe.Hashtable);

                bool gueltig = true;
                foreach (Gueltigkeitsgruppe gg in Parent.Gueltigkeiten)
                {
                    if (!gg.IsActiveFor((SalesDepartment)department) || !gg.Beeinflusst(this))
                        continue;
                    if (!gg.KombinationGueltig(fe))
                    {
                        gueltig = false;
                        break;
                    }
                }
                if (gueltig)
                    result.Add(vw);
            }
            return result;
        }
        #endregion
    }
}
