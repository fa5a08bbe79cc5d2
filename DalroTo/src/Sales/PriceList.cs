/*
 * Holds a price list with its state, year, currency units, decimal places and percentage factors
 * for special colour types, plus a manager that loads lists, optionally filtered by state.
 * ColorFactor maps a colour type to its stored percentage, and GetColorFactor looks up a RAL
 * number and scales that percentage to a decimal multiplier. StaticManager hands out one shared
 * manager, created on first use and again after it is disposed. The manager's lookups scan the
 * loaded lists in order and return the first match or null.
 */
using System;
using DalroTo.Common;
using System.ComponentModel;
using Dorvolia.BusinessLogic.Base;

namespace DalroTo.Sales
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    public sealed class PriceList : BusinessObject
    {
        #region Fields

        private string m_Bezeichnung;
        private PriceListStates m_Status;
        private int m_Jahr;
        private string m_UnitSymbol;
        private string m_SmallUnit;
        private string m_UnitLong;
        private string m_UnitShort;
        /// <summary>
        /// Decimal places of prices, 0 to 4; starts at 0, which gives a PeriodDivisor of 1.
        /// </summary>
        private int m_Decimals;
        private string m_DiscountSymbol;
        private string m_Comment;
        /// <summary>
        /// These factors are percentages, so 100 leaves a price unchanged.
        /// </summary>
        private int m_FaktorPerl;
        private int m_FaktorLeucht;
        private int m_FaktorAlu;
        private string m_AdditionalText;

        #endregion

        #region Static
        /// <summary>
        /// Shared instance behind StaticManager; null until first requested.
        /// </summary>
        static PriceListManager s_StaticManager;
        #endregion

        public PriceList()
        {
            // The default currency is euro, and the colour factors start at their default 100.
            PriceListState = PriceListStates.Neu;
            m_UnitSymbol = "€";
            m_SmallUnit = "ct";
            m_UnitLong = "Euro";
            m_UnitShort = "EUR";
            m_FaktorPerl = m_FaktorLeucht = m_FaktorAlu = 100;
        }

        public string AdditionalText
        {
            get { return m_AdditionalText; }
            set { m_AdditionalText = value; }
        }

        [DefaultValue(100)]
        public int FaktorAlu
        {
            get { return m_FaktorAlu; }
            set { m_FaktorAlu = value; }
        }

        [DefaultValue(100)]
        public int FaktorLeucht
        {
            get { return m_FaktorLeucht; }
            set { m_FaktorLeucht = value; }
        }

        [DefaultValue(100)]
        public int FaktorPerl
        {
            get { return m_FaktorPerl; }
            set { m_FaktorPerl = value; }
        }

        public string Bezeichnung
        {
            get { return m_Bezeichnung; }
            set { m_Bezeichnung = value; }
        }
        public int Decimals
        {
            get { return m_Decimals; }
            set 
            {
                if (value < 0 || value > 4) throw new ArgumentOutOfRangeException("value", "Es sind nur Werte von 0 bis 4 Nachkommastellen erlaubt!");
                m_Decimals = value; 
            }
        }
        public int Jahr
        {
            get { return m_Jahr; }
            set { m_Jahr = value; }
        }
        [DisplayName("Kommentar")]
        public string Comment
        {
            get { return m_Comment; }
            set { m_Comment = value; }
        }
        [DefaultValue(PriceListStates.Neu), DisplayName("Status")]
        public PriceListStates PriceListState
        {
            get { return m_Status; }
            set { m_Status = value; }
        }
        public int PeriodDivisor
        {
            // Ten to the power of Decimals: 2 decimals give 100, and the allowed maximum of 4
            // gives 10000, so the integer cast cannot overflow.
            get { return (int)Math.Pow(10, m_Decimals); }
        }

        [DefaultValue("€")]
        public string UnitSymbol
        {
            // Any '¿' in the stored symbol is returned as '€'; the setter stores the value
            // unchanged.
            get { return m_UnitSymbol.Replace('¿', '€'); }
            set { m_UnitSymbol = value; }
        }

        [DefaultValue("ct")]
        public string SmallUnit
        {
            get { return m_SmallUnit; }
            set { m_SmallUnit = value; }
        }

        [DefaultValue("Euro")]
        public string UnitLong
        {
            get { return m_UnitLong; }
            set { m_UnitLong = value; }
        }

        [DefaultValue("EUR")]
        public string UnitShort
        {
            get { return m_UnitShort; }
            set { m_UnitShort = value; }
        }

        public string DiscountSymbol
        {
            get { return m_DiscountSymbol; }
            set { m_DiscountSymbol = value; }
        }

        public bool IsActive
        {
            // Both Freigegeben and KeineNeuenKondits count as active, whereas the manager's
            // ActivePriceList matches only Freigegeben.
            get { return m_Status == PriceListStates.Freigegeben || m_Status == PriceListStates.KeineNeuenKondits; }
        }

        public bool IsOld
        {
            get { return m_Status == PriceListStates.Alt; }
        }

        public bool IsNew
        {
            get { return m_Status == PriceListStates.Neu; }
        }

        public override string ToString()
        {
            // Gives null when no Bezeichnung has been set.
            return m_Bezeichnung;
        }

        public decimal GetColorFactor(int ralNr)
        {
            // If FindColor gives null, ColorFactor treats it as Normal and the factor is 100.
            int iFac = ColorFactor(RALColor.GetStaticManager.FindColor(ralNr));
            // A non-negative percentage is scaled, e.g. 150 becomes 1.5 and 100 becomes 1; a
            // negative factor is returned unscaled, e.g. -1 stays -1 rather than -0.01.
            return (iFac < 0) ? iFac : (decimal)iFac / 100;
        }

        public int ColorFactor(RALColor color)
        {
            // A null colour is treated as ColorType.Normal.
            return ColorFactor(color==null ? ColorType.Normal : color.ColorType);
        }

        public int ColorFactor(ColorType colorType)
        {
            switch (colorType)
            {
                case ColorType.Leucht:
                    return m_FaktorLeucht;
                case ColorType.Perl:
                    return m_FaktorPerl;
                case ColorType.Alu:
                    return m_FaktorAlu;
                default:
                    // Normal, and any type without its own field, uses the neutral 100.
                    return 100;
            }
        }

        public static PriceListManager StaticManager()
        {
            // A disposed instance is replaced by a new one rather than returned.
            if (s_StaticManager == null || s_StaticManager.IsDisposed) s_StaticManager = new PriceListManager();
            return s_StaticManager;
        }

        public static Filter GetStateFilter(PriceListStates state)
        {
            // Filters by the field name m_Status and the integer value of the state.
            return new SimpleFilter("m_Status", (int)state);
        }
    }

    public class PriceListManager : BusinessObjectManager
    {
		public PriceListManager() : base(typeof(PriceList)) {}

        /// <summary>
        /// Negates the Neu filter, so it selects every list whose state is not Neu.
        /// </summary>
        public static Filter WithoutNewOnes { get { return !PriceList.GetStateFilter(PriceListStates.Neu); } }

        public PriceListManager(Filter filter)
            : base(typeof(PriceList), filter)
        {
        }

        public PriceListManager(PriceListStates state)
            : base(typeof(PriceList), PriceList.GetStateFilter(state))
        {
        }
        
        public PriceList GetListFromYear(int year)
        {
            // Returns the first list in collection order with that year, or null; later lists of
            // the same year are never reached.
            for(int i=0; i < Count; i++)
            {
                PriceList pl = this[i];
                if(pl.Jahr == year) return pl;
            }
            return null;
        }

        public PriceList ActivePriceList
        {
            get
            {
                // Only the first Freigegeben list in collection order is returned, or null if
                // there is none.
                foreach (PriceList pl in this)
                    if (pl.PriceListState == PriceListStates.Freigegeben) return pl;
                return null;
            }
        }

        public PriceList NewPriceList
        {
            get
            {
                // Only the first list in state Neu is returned, or null if there is none.
                foreach (PriceList pl in this)
                    if (pl.PriceListState == PriceListStates.Neu) return pl;
                return null;
            }
        }

        public new PriceList this[int index]
        {
            // Typed view over the base indexer; the cast throws for an item that is not a
            // PriceList.
            get { return (PriceList) base[index]; }
            set { base[index] = value; }
        }
    }
}
