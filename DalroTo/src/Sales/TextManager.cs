/*
 * Manages Text objects: either all of them, those below one SB_Stand through a ParentFilter, or
 * those matching any given filter. The lookup by language, stand and type fills a type-to-text
 * dictionary for the last language and stand asked for, and loads texts from storage when none are
 * in memory. ParseOrderKey tries the order-abbreviation texts of offer or order stands until one
 * of them parses the key.
 */
using System;
using System.Collections.Generic;
using Dorvolia.DataAccess.Base;
using Dorvolia.BusinessLogic.Base;
using DalroTo.Address;

namespace DalroTo.Sales
{
    /// <summary>
    /// TextManager
    /// </summary>
    public class TextManager : BusinessObjectManager
    {
        /// <summary>
        /// TextManager
        /// </summary>
        public TextManager()
            : base(typeof(Text))
        {
            // Every constructor runs Initialize, because the lookup reads m_TextFromType; the
            // stand constructor gets it through the filter constructor.
            Initialize();
        }

        public TextManager(SB_Stand stand)
            : this(new ParentFilter(stand)) { }

        public TextManager(Filter filter)
            : base(typeof(Text), filter)
        { Initialize(); }

        private void Initialize()
        {
            m_TextFromType = new Dictionary<TextTyp, Text>();
        }

        private Language m_LastLanguage;
        private SB_Stand m_LastSbStand;
        private Dictionary<TextTyp, Text> m_TextFromType;

        public new Text this[int index]
        {
            get { return (Text)base[index]; }
        }

        /// <summary>
        /// Holt anhand der angegebenen Werte (die alle nicht null sein dürfen) einen der Manager-Texte.
        /// </summary>
        public Text this[Language lng, SB_Stand sb, TextTyp tt]
        {
            get
            {
                if (lng == null) throw new ArgumentNullException("lng");
                if (sb == null) throw new ArgumentNullException("sb");
                if (tt == null) throw new ArgumentNullException("tt");
                // The dictionary is rebuilt only when the language or stand differs (by Equals)
                // from the previous call, and it then holds all text types at once. A missing type
                // gives null.
                if (!lng.Equals(m_LastLanguage) || !sb.Equals(m_LastSbStand))
                    FillTextTypes(lng, sb, tt);
                Text text;
                return m_TextFromType.TryGetValue(tt, out text) ? text : null;
            }
        }

        /// <summary>
        /// Texts match by CultureNumber rather than by Language equality, and with several texts of
        /// one type the last one in the list wins. If none are in memory, it reloads with both
        /// parent filters and scans only from the former count on.
        /// </summary>
        private void FillTextTypes(Language lng, SB_Stand sb, TextTyp tt)
        {
            m_LastLanguage = lng;
            m_LastSbStand = sb;
            m_TextFromType.Clear();

            for (int i = 0; i < Count; i++)
            {
                Text txt = this[i];
                if (txt.Language.CultureNumber == lng.CultureNumber
                    && txt.SB_Stand.Equals(sb))
                {
                    m_TextFromType[txt.TextTyp] = txt;
                }
            }
            if (m_TextFromType.Count == 0)
            {
                int actual = this.Count;
                if (ReloadObject(new ParentFilter(sb) & new ParentFilter(lng)) > 0)
                {
                    for (int i = actual; i < Count; i++)
                    {
                        Text txt = this[i];
                        if (txt.Language.CultureNumber == lng.CultureNumber
                            && txt.SB_Stand.Equals(sb))
                        {
                            m_TextFromType[txt.TextTyp] = txt;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// SB_Stand is cleared first, so the result reflects only this call. Only Bestellkürzel
        /// texts of stands that are not in post state and serve offers or orders are tried. A text
        /// that throws clears the stand again and the search goes on; the first success ends it.
        /// </summary>
        public bool ParseOrderKey(string orderKey, SalesPosition sp)
        {
            sp.SB_Stand = null;
            foreach (Text txt in this)
            {
                if (txt.TextTyp.Bezeichnung != TextTyp.BESTELLKUERZEL || txt.SB_Stand.IsInPostState)
                    continue; // Nur Bestellkürzel-Texte prüfen

                Text relatedText = null;
                if (txt.SB_Stand.IsForOffers || txt.SB_Stand.IsForOrders)
                {
                    relatedText = txt;
                }
                
                if (relatedText == null)
                    continue;
                try
                {
                    if (relatedText.ParseOrderKey(orderKey, sp)) 
                        break;
                }
                catch
                {
                    sp.SB_Stand = null;
                }
            }
            return sp.SB_Stand != null;            
        }

        /// <summary>
        /// Loads the details of all texts in one call; "m_TextDetails" names the field in Text that
        /// receives them.
        /// </summary>
        public int LoadAllChildren()
        {
            return DataStorage.Connection.LoadAllChildren( this, typeof(TextDetail), "m_TextDetails");
        }
    }
}
