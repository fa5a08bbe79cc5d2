/*
 * Models a discount group with main and sub group numbers, a symbol, price-list texts, an active
 * flag and two wholesale flags. It also keeps one shared DiscountGroupManager per discount-set
 * symbol in a static dictionary. GetStaticManager hands out the cached manager and replaces it
 * once it has been disposed. WholesaleState folds the two wholesale booleans into three states.
 * Ordering compares group numbers only, and ToString and Bezeichnung build display texts from
 * those numbers.
 */
using System;
using System.Collections.Generic;

using Dorvolia.BusinessLogic.Base;
using Dorvolia.Common;
using Dorvolia.DataAccess.Base;

using DS = Dorvolia.DataAccess.Base.DataStorage;

namespace DalroTo.Sales
{
    /// <summary>
    /// Rabattgruppe
    /// </summary>
    public class DiscountGroup : BusinessObject
    {
        /// <summary>
        /// Bezeichnung der Rabattgruppe
        /// </summary>
        [Translateable]
        private string m_Bezeichnung;
        /// <summary>
        /// Nummer der Hauptgruppe
        /// </summary>
        private int m_Hauptgruppe;
        /// <summary>
        /// Nummer der Untergruppe
        /// </summary>
        private int m_Untergruppe;
        /// <summary>
        /// Symbol der Rabattgruppe
        /// </summary>
        private string m_Symbol;
        /// <summary>
        /// Langtext für die Preislisten
        /// </summary>
        [Translateable]
        private string m_LongText;
        /// <summary>
        /// Kurztext für die Preislisten
        /// </summary>
        [Translateable]
        private string m_ShortText;
        /// <summary>
        /// Ist der Rabattgruppe aktiv?
        /// </summary>
        private bool m_Active;
        /// <summary>
        /// These two flags are only meaningful together: WholesaleState reads and writes them as
        /// one value, and the restricted flag wins on reading.
        /// </summary>
        private bool m_ForWholesaler;
        private bool m_ForWholesalerRestricted;

        // Zwischenspeicher der Rabattgruppenmanager je Rabattset-Symbol
        static Dictionary<string,DiscountGroupManager> s_DiscountGroups;

        /// <summary>
        /// Holt sich den Manager, über den die Rabattgruppen zu diesem Rabattsetsymbol geladen werden;
        /// vermeidet unnötige Datenbankzugriffe.
        /// </summary>
        /// <param name="symbol">Rabattset-Symbol</param>
        /// <returns>Rabattgruppenmanager</returns>
        public static DiscountGroupManager GetStaticManager(string symbol)
        {
            DiscountGroupManager retVal = null;
            // Every read and write of s_DiscountGroups in this method happens under this one
            // type-wide lock, so concurrent callers cannot create two managers for the same
            // symbol.
            lock (typeof(DiscountGroupManager))
            {
                if (s_DiscountGroups == null)
                    s_DiscountGroups = new Dictionary<string, DiscountGroupManager>();
                // A null symbol makes Dictionary.ContainsKey throw ArgumentNullException, so
                // callers must pass a real symbol.
                if (s_DiscountGroups.ContainsKey(symbol))
                {
                    retVal = s_DiscountGroups[symbol];
                    // A disposed manager is dropped here and rebuilt below, so this method never
                    // returns a disposed instance.
                    if (retVal.IsDisposed)
                    {
                        s_DiscountGroups.Remove(symbol);
                        retVal = null;
                    }
                }
                if (retVal == null)
                {
                    // Reached both on first use of a symbol and after eviction; the new manager is
                    // cached under the same key for later calls.
                    retVal = new DiscountGroupManager(symbol);
                    s_DiscountGroups.Add(symbol, retVal);
                }
            }
            return retVal;
        }


        /// <summary>
        /// Hauptgruppennummer der Rabattgruppe
        /// </summary>
        public int Hauptgruppe
        {
            get
            {
                return m_Hauptgruppe;
            }
            set
            {
                m_Hauptgruppe = value;
            }
        }
        /// <summary>
        /// Untergruppennummer der Rabattgruppe
        /// </summary>
        public int Untergruppe
        {
            get
            {
                return m_Untergruppe;
            }
            set
            {
                m_Untergruppe = value;
            }
        }
        /// <summary>
        /// Bezeichnung der Rabattgruppe
        /// </summary>
        public string Text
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
        /// Die Bezeichnung mit der Gruppennummer
        /// </summary>
        public string Bezeichnung
        {
            get
            {
                // The sub group appears only when it is greater than zero. With Hauptgruppe 3 and
                // text "Foo", Untergruppe 0 gives "3 Foo" and Untergruppe 2 gives "3.2 Foo".
                return m_Hauptgruppe.ToString() + (m_Untergruppe > 0 ? "." + m_Untergruppe.ToString() : "") + " " + m_Bezeichnung;
            }
        }
        /// <summary>
        /// Kurztext für die Preislisten
        /// </summary>
        [Caption("Kurztext")]
        public string ShortText
        {
            get
            {
                return m_ShortText;
            }
            set
            {
                m_ShortText = value;
            }
        }
        /// <summary>
        /// Langtext für die Preislisten
        /// </summary>
        [Caption("Langtext")]
        public string LongText
        {
            get
            {
                return m_LongText;
            }
            set
            {
                m_LongText = value;
            }
        }

        [Caption("für GH"), Hidden]
        public bool ForWholesaler
        {
            get
            {
                return m_ForWholesaler;
            }
            set
            {
                m_ForWholesaler = value;
            }
        }
        [Caption("an GH nur mit Ausnahme"), Hidden]
        public bool ForWholesalerRestricted
        {
            get
            {
                return m_ForWholesalerRestricted;
            }
            set
            {
                m_ForWholesalerRestricted = value;
            }
        }

        /// <summary>
        /// Wie wird die Rabattgruppe an GH/weiterverkauft?
        /// </summary>
        [Caption("GH-Angebote/Verkauf")]
        public WholesaleState WholesaleState
        {
            get
            {
                // The restricted flag takes precedence, so the stored pair (false, true) also
                // reads as OnlyWithPermission, even though the setter never writes that pair.
                if (m_ForWholesalerRestricted)
                    return WholesaleState.OnlyWithPermission;
                else
                    return m_ForWholesaler ? WholesaleState.Allowed : WholesaleState.Denied;
            }
            set
            {
                // Each case sets both flags, so reading the getter returns exactly the state that
                // was set. An integer cast to an undefined WholesaleState ends in the default
                // branch and throws.
                switch (value)
                {
                    case WholesaleState.Allowed:
                        m_ForWholesaler = true;
                        m_ForWholesalerRestricted = false;
                        break;
                    case WholesaleState.Denied:
                        m_ForWholesaler = false;
                        m_ForWholesalerRestricted = false;
                        break;
                    case WholesaleState.OnlyWithPermission:
                        m_ForWholesaler = true;
                        m_ForWholesalerRestricted = true;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("value", value, "Ungültiger Wert übergeben!");
                }
            }
        }

        /// <summary>
        /// "Aktiv"
        /// </summary>
        [Caption("aktiv")]
        public bool Active
        {
            get
            {
                return m_Active;
            }
            set
            {
                m_Active = value;
            }
        }

        /// <summary>
        /// OID
        /// </summary>
        public string OID
        {
            get
            {
                return base.OID;
            }
        }
        /// <summary>
        /// Das Symbol: AV/DN-Rabattgruppensymbol
        /// </summary>
        public string Symbol
        {
            get
            {
                return m_Symbol;
            }
            set
            {
                m_Symbol = value;
            }
        }

        private string Gruppe()
        {
            // Unlike Bezeichnung, this always shows the sub group: Hauptgruppe 3 with Untergruppe
            // 0 gives "3.0".
            return String.Format("{0}.{1}", m_Hauptgruppe, m_Untergruppe);
        }

        /// <summary>
        /// Beschreibung im Format "(H.U) BEZEICHNUNG"
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Example: Hauptgruppe 3, Untergruppe 0 and text "Foo" give "(3.0) Foo".
            return "(" + Gruppe() + ") " + m_Bezeichnung;
        }

        /// <summary>
        /// Vergleicht diese Rabattgruppe mit einer anderen
        /// </summary>
        /// <param name="obj">Die andere Rabattgruppe</param>
        /// <returns>Ergebnis des Vergleichs</returns>
        public override int CompareTo(object obj)
        {
            // The argument must be a non-null DiscountGroup. Any other type throws
            // InvalidCastException here, and null throws NullReferenceException on the next line.
            DiscountGroup dg = (DiscountGroup)obj;
            // Orders by main group first and by sub group only on a tie, so (2,5) sorts before
            // (3,0) and (3,1) before (3,2). Texts and symbols are ignored, so two groups with the
            // same numbers compare as 0.
            int retVal = m_Hauptgruppe.CompareTo(dg.m_Hauptgruppe);
            if (retVal == 0)
                retVal = m_Untergruppe.CompareTo(dg.m_Untergruppe);
            return retVal;
        }
    }
}
