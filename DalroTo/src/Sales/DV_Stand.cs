using System;
using System.ComponentModel;
using Dorvolia.BusinessLogic.Base;
using Dorvolia.BusinessLogic.Common;
using System.Data;

namespace DalroTo.Sales
{
    /// <summary>
    /// Beschreibung eines Aufrufs; dementsprechend hängen an diesen Parent SB-Stände
    /// </summary>
    [DefaultProperty("Bezeichnung")]
    public sealed class DV_Aufruf : BusinessObject
    {
        /// <summary>
        /// Aufrufbezeichnung
        /// </summary>
        [Translateable]
        private string m_Bezeichnung;
        /// <summary>
        /// Kurzbezeichnung des Aufrufs
        /// </summary>
        private string m_Aufruf;
        /// <summary>
        /// node-Nr. laut AUR; 0, wenn nicht gebraucht 
        /// </summary>
        private int m_SbNummer;
        /// <summary>
        /// Stände, zu denen es gehört
        /// </summary>
        private SB_StandManager m_Staende;
        private DatanormStandManager m_DatanormStaende;

        /// <summary>
        /// Ein statischer Zugriff auf den Manager (und dann auf die Objekte)
        /// der Aufrufe; hiermit ist geregelt, dass von Prozess zu Prozess nur ein einziges
        /// Objekt von der DB abgeholt wird.
        /// </summary>
        /// <value>statisches Zugriffsobjekt</value>
        public static AufrufManager GetStaticManager
        {
            get
            {
                // The manager is created again after disposal, so one cached manager serves the
                // whole process.
                if (s_StaticManager == null || s_StaticManager.IsDisposed)
                    s_StaticManager = new AufrufManager();
                return s_StaticManager;
            }	
        }
        static AufrufManager s_StaticManager;

        /// <summary>
        /// Eine Methode zur bequemeren Abfrage der <see cref="DV_Aufruf"/>-Manager
        /// </summary>
        /// <param name="aufruf"></param>
        /// <returns></returns>
        public static DV_Aufruf GetByAufruf(string aufruf)
        {
            return GetStaticManager[aufruf];
        }
		
        /// <summary>
        /// Zugriff auf die Stände
        /// </summary>
        public SB_StandManager Staende
        {
            get
            {
                if (m_Staende == null)
                    m_Staende = new SB_StandManager(this);
                return m_Staende;
            }
        }
		
        /// <summary>
		/// Zugriff auf die Datanormstände für diesen Aufruf
		/// </summary>
        public DatanormStandManager DatanormStaende
		{
			get
			{
				if (m_DatanormStaende == null)
					m_DatanormStaende = new DatanormStandManager(this);
				return m_DatanormStaende;
			}
		}
        /// <summary>
        /// Aufrufbezeichnung
        /// </summary>
        public string Bezeichnung
        {
            get
            {
                return m_Bezeichnung;
            }
            set
            {
                m_Bezeichnung = value;
            }
        }
        /// <summary>
        /// Kurzbezeichnung des Aufrufs
        /// </summary>
        public string Aufruf
        {
            get
            {
                return m_Aufruf;
            }
            set
            {
                m_Aufruf = value;
            }
        }
        /// <summary>
        /// node-Nr. laut AUR; 0, wenn nicht gebraucht 
        /// </summary>
        public int SBnummer
        {
            get
            {
                return m_SbNummer;
            }
            set
            {
                if (value < 0)
                    throw new ConstraintException("Der Wert darf nicht negativ sein!");
                // Limited to 0..255 because that is the most products the AV can manage, as the
                // error message states.
                if (value > 255)
                    throw new ConstraintException("Die AV kann nicht mehr als 255 verschiedene Produkte verwalten!");
                m_SbNummer = value;
            }
        }
        /// <summary>
        /// Ermittelt den zuletzt angelegten Stand, der für Aufträge gelten soll.
        /// </summary>
        /// <returns></returns>
        public SB_Stand Akt_Stand()
        {
            SB_Stand retVal = null;
            foreach (SB_Stand sbs in Staende)
                if (sbs.IsForOrders) retVal = sbs;
            return retVal;
        }
        /// <summary>
        /// Ermittelt den zuletzt angelegten Stand, der für Angebote gelten soll.
        /// (Grund: Die Konfigurationen für Angebote müssen sehr lange verwendet 
        /// werden können, auch wenn neue Stände für Aufträge wegen neuer Systeme umsortiert
        /// werden!)
        /// </summary>
        /// <returns></returns>
        public SB_Stand Akt_AngStand()
        {
            SB_Stand retVal = null;
            foreach (SB_Stand sbs in Staende)
                if (sbs.IsForOffers) retVal = sbs;
            return retVal;
        }
        /// <summary>
        /// Ausgabe als String
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return Aufruf + " " + Bezeichnung;
        }

        /// <summary>
        /// Leert die untergeordneten Manager (Stände und Datanormstände).
        /// </summary>
        public void ClearSubManagers()
        {
            m_Staende = null;
            // Nulling the managers makes the lazy getters load fresh ones from the database on
            // their next access.
            m_DatanormStaende = null;
        }
        /// <summary>
        /// Vergleicht diesen Aufruf mit einem anderen nach Aufruf-Kurznamen
        /// </summary>
        /// <param name="obj">Der andere Aufruf</param>
        /// <returns>Ergebnis des Vergleichs</returns>
        public override int CompareTo(object obj)
        {
            DV_Aufruf dva = obj as DV_Aufruf;
            // A new aufruf, or a null or foreign object, always compares as greater, which pushes
            // it to the end when sorting.
            if (dva == null || IsNew)
                return 1;
            else
            return m_Aufruf.CompareTo(dva.m_Aufruf);
        }
    }
    /// <summary>
    /// Verwalter der <see cref="DV_Aufruf"/>-Objekte
    /// </summary>
    public class AufrufManager : BusinessObjectManager
    {
        /// <summary>
        /// Default-Konstruktor
        /// </summary>
        public AufrufManager() : this(null)
        {
        }
        /// <summary>
        /// Konstruktor mit Filter
        /// </summary>
        /// <param name="filter">Die Aufrufe mussen diesem Filter genügen</param>
        public AufrufManager(Filter filter) : base(typeof(DV_Aufruf), filter)
        {
            // Sorted once when loaded; objects added later by ReloadObject are appended without
            // sorting.
            Sort();
        }

        /// <summary>
        /// Den Aufruf über die Kurzbezeichnung holen.
        /// </summary>
        public DV_Aufruf this[string aufruf]
        {
            get
            {
                for (int i = 0; i < Count; i++)
                {
                    if (this[i].Aufruf == aufruf)
                        return this[i];
                }
                // Not found in memory, so a single row is loaded from the database; the appended
                // row is expected at the last index.
                if (ReloadObject("WHERE m_Aufruf = '" + (aufruf ?? "").Replace("'", "''") + "'") == 1)
                    return this[Count - 1];
                return null;
            }
        }

        /// <summary>
        /// Art des Aufrufs
        /// </summary>
        /// <param name="index">Index des Aufrufs</param>
        /// <returns>Der Aufruf</returns>
        public new DV_Aufruf this[int index]
        {
            get
            {
                return (DV_Aufruf)base[index];
            }
            set
            {
                base[index] = value;
            }
        }
    }
}
