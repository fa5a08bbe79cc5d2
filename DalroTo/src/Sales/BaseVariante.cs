/*
 * Describes a sorted business object for a variant as an abstract base. Concrete subclasses supply
 * the symbol, description, length, numeric flag, special-size threshold and value store, and they
 * implement value lookup from a hashtable or a sign. The base class itself only combines Symbol
 * and Bezeichnung into two display strings and builds the default symbol list.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Dorvolia.BusinessLogic.Common;

namespace DalroTo.Sales
{
	#region
	///<summary>
	///Die Beschreibung für die Klasse BaseVariante
	///</summary>
    public abstract class BaseVariante : SortedBO
    {
        #region Properties
        #region Properties
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public string SymbolUndBezeichnung
        {
            get
            {
                // Joins symbol and description with a tab, so "AB" and "Text" give "AB\tText".
                return Symbol + "\t" + Bezeichnung;
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public string SymbolMitBezeichnung
        {
            get
            {
                // Right-aligns the symbol in a field of at least five characters, so "AB" and
                // "Text" give "   AB Text"; longer symbols are not cut.
                return string.Format("{0,5} {1}", Symbol, Bezeichnung);
            }
        }
        #endregion
        #endregion
        #region abstract Properties
        public abstract string Bezeichnung { get; set; }
        public abstract int Laenge { get; set; } //  die max. Länge der Eintäge
        public abstract string Symbol { get; set; } //  das Symbol der Variante
        public abstract bool Numerisch { get; set; } //  ob die Variante ein Zahlenwert ist
        public abstract int Sondermass { get; set; } //  ab wievielten Wert ein Sondermaß vorliegt
        public abstract IVariantValueManager Werte { get; }
        #endregion
        #region abstract methods
        

        public abstract IVariantenWert FindeWert(Hashtable ht);
		public abstract IVariantenWert FindeWert(string sign);
        public abstract void AddFormelWerte(IVariantenWert vWert, Hashtable ht);

	    public abstract List<IVariantenWert> FindPossibleVariantValues(Hashtable ht, int department,
	        out VariantenRaster variantenRaster);
        #endregion

	    /// <summary>
	    /// Returns the plain symbol followed by its ".INDEX" form, so "AB" yields "AB" and
	    /// "AB.INDEX"; overrides can return more entries.
	    /// </summary>
	    public virtual List<string> GetSymbole()
        {
            var result = new List<string>(4);
            result.Add(Symbol);
            result.Add(Symbol + ".INDEX");
            return result;
        }
    }
	#endregion
}
