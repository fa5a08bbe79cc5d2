using System;
using System.Collections;
using System.Data.SqlTypes;
using System.Text;

using Dorvolia.BusinessLogic.Base;
using Dorvolia.BusinessLogic.Common;

namespace DalroTo.Sales
{
	/// <summary>
	/// Summary description for VerkaufsPosition.
	/// </summary>
	public abstract class SalesPosition : SortedBO, ISalesPosition
	{
		#region Attribute

		private string m_DV_Aufruf;
		private string m_V0;
		private string m_Variante;
		private int m_Menge;

		private int m_Value1;
		private int m_Value2;
		private int m_Value3;
		private int m_Value4;

		internal SB_Stand m_SB_Stand;
		private decimal m_Listenpreis;
		private string m_AddOnText;
		
		private Hashtable m_Formelwerte;

		#endregion

		
		#region Eigenschaften

		#region AddOnText

		public string AddOnText
		{
			get
			{
				return m_AddOnText;
			}

			set
			{
				m_AddOnText = value;
			}
		}

		#endregion AddOnText

		#region DV_Aufruf

		/// <summary>
		/// Der Aufruf zur Position
		/// </summary>
		public string DV_Aufruf
		{
			get
			{
				return m_DV_Aufruf;
			}

			set
			{
				m_DV_Aufruf = value;
				// Changing the call invalidates the cached formula values, and they are rebuilt on
				// the next access.
				m_Formelwerte = null;
			}
		}

		#endregion DV_Aufruf

		#region V0

		/// <summary>
		/// Held den Wert für die Variante zur Position
		/// </summary>
		public string V0
		{
			get
			{
				return m_V0;
			}

			set
			{
				m_V0 = value;
				m_Formelwerte = null;
			}
		}

		#endregion V0

		#region Variante

		/// <summary>
		/// Die Varianten zur Position
		/// </summary>
		/// <value>Es dürfen nur die Nicht-V0 übergeben werden!</value>
		/// <remarks>Die Eigenschaft <b>wird</b> auf 24 Zeichen festgelegt. Zu kurze Strings werden rechts mit Leerzeichen aufgefüllt.</remarks>
		public string Variante
		{
			get
			{
				return (m_Variante ?? string.Empty).PadRight(24);
			}

			set
			{
				// Underscores are treated as blanks and trailing blanks are dropped. The getter
				// pads the value back to 24 characters.
				m_Variante = (value ?? string.Empty).Replace('_', ' ').TrimEnd();
				m_Formelwerte = null;
			}
		}

		#endregion Variante

		#region VarianteMitLeerzeichen

		/// <summary>
		/// Gibt die Varianten der Position im Xcel-Format zurück.
		/// </summary>
		/// <value>Nur-Lese-Eigenschaft</value>
		public string VarianteMitLeerzeichen
		{
			get
			{
				return VarianteMitLeerzeichen_(m_Variante);
			}
		}

		/// <summary>
		/// Fügt nach je zwei Zeichen ein Leerzeichen ein und füllt auf 36 Zeichen auf.
		/// </summary>
		private static string VarianteMitLeerzeichen_(string variante)
		{
			// The capacity of 36 fits 24 characters in pairs, each pair followed by a blank.
			StringBuilder text = new StringBuilder(36);
			bool zweites = true;
			foreach (char zeichen in variante)
			{
				text.Append(zeichen);
				// The flag flips after every character, so a blank follows each second one. For
				// example, "ABCD" becomes "AB CD " and is then padded with 30 blanks.
				zweites = !zweites;
				if ( zweites )
					text.Append(' ');
			}
			// Padding is measured against Capacity, so the result is at least 36 characters long.
			text.Append(' ', text.Capacity - text.Length);
			return text.ToString();
		}

		#endregion VarianteMitLeerzeichen

		#region Menge

		/// <summary>
		/// Die Menge der Pöstchen
		/// </summary>
		public int Menge
		{
			get
			{
				return m_Menge;
			}

			set
			{
				// The allowed range is 0 to 9999 inclusive, and zero is permitted.
				if ( value < 0 || value > 9999 )
					throw new ArgumentException("Die Menge muss positiv und kleiner als 10000 sein!");
				m_Menge = value;
			}
		}

		#endregion Menge

		#region LfdNr

		/// <summary>
		/// Eine fortlaufende Nummer der Position
		/// </summary>
		/// <remarks>Es handelt sich um eine Hilfseigenschaft, die in der Datenbank nicht gespeichert, sondern immer neu herausgefunden wird.</remarks>
		public int LfdNr
		{
			get
			{
				return SortNr;
			}
		}

		#endregion LfdNr

		#region SB_Stand

		/// <summary>
		/// Die Variantenstruktur, gegen die die Position gültig ist
		/// </summary>
		/// <remarks>
		/// Die Werte von V0 und Variante werden geprüft und ggf. zurückgesetzt.
		/// </remarks>
		public SB_Stand SB_Stand
		{
			// Attributzugriff
			get
			{
				return m_SB_Stand;
			}

			// Zuweisung
			set 
			{
				// The comparison has to happen before the field is overwritten, or the old stand
				// would be lost.
				bool different = DifferentCall(m_SB_Stand, value);
				m_SB_Stand = value;
				m_Formelwerte = null;
				// The variants are reset when the call changes, or when the current values no
				// longer fit the new stand.
				if ( different || ValueMissing(value) )
				{
					if ( value == null )
					{
						m_V0 = new string(' ', 5);
						m_Variante = new string(' ', 24);
					}
					else
						Varianten = m_SB_Stand.GetStartVarianten();

					// The custom dimensions belong to the old variant selection and are cleared
					// along with it, and with them the formula values built from them.
					m_Value1 = m_Value2 = m_Value3 = m_Value4 = 0;
					m_Formelwerte = null;
				}		
			}
		}
		private static bool DifferentCall(SB_Stand s1, SB_Stand s2)
		{
			if ( s1 == null && s2 == null )
				return false;
			if ( s1 == null || s2 == null )
				return true;
			// Two stands count as the same when their Aufruf values are equal, even if they are
			// different objects.
			return !System.Object.Equals(s1.Aufruf, s2.Aufruf);
		}
		private bool ValueMissing(SB_Stand stand)
		{
			if ( stand == null )
				return true;
			string varianten = Varianten;
			foreach (Variante variante in stand.Varianten)
			{
				VariantenWert value = variante.FindeVariantenWert(varianten);
				if ( value == null )
					return true;
				if ( variante.Sondermass == 0 )
					continue;
				int mass = GetValue(variante.Sondermass);
				// A zero measure is not checked against the grid, so it never makes the values
				// count as missing.
				if ( mass==0 )
					continue; // keine richtige position
				if ( ! variante.GueltigeKombination(mass, value, null) )
					return true;
			}
			return false;
		}

		#endregion SB_Stand
		#region Listenpreis

		#region Listenpreis für die Position
		/// <summary>
		/// Der Listenpreis der Position ohne Verrechnungspreis aus 3.1.2.12.
		/// </summary>
		public decimal Listenpreis
		{
			get
			{
				return m_Listenpreis;
			}
			set
			{
				m_Listenpreis=value;
			}
		}
		#endregion

		#endregion Listenpreis



		#endregion Eigenschaften

		
		#region Methoden

		#region GetValue

		/// <summary>
		/// Gibt einen der Sonderwerte von 1 bis 4 zurück
		/// </summary>
		/// <param name="number">Nummer des gewünschten Wertes von 1 bis 4 incl. Schranken</param>
		/// <returns>Den Wert 0-999999</returns>
		public int GetValue(int number)
		{ switch ( number )
			{
				case 1:
					return m_Value1;
				case 2:
					return m_Value2;
				case 3:
					return m_Value3;
				case 4:
					return m_Value4;
				default:
					throw new ArgumentException("Es darf nur ein Wert von 1 bis 4 übergeben werden!","number");
			}
		}
		#endregion GetValue

		#region SetValue

		/// <summary>
		/// Setzt einen der Sonderwerte von 1 bis 4
		/// </summary>
		/// <param name="number">Nummer des Sonderwertes von 1 bis 4</param>
		/// <param name="value">Der zuzuweisende Wert</param>
		/// <exception cref="ArgumentOutOfRangeException">Es wurde entweder bei <paramref name="value"/> ein falscher Wert oder bei <paramref name="number"/> übergeben</exception>
		public void SetValue(int number, int value)
		{
			// The value range is checked before the number, so an out-of-range value throws even
			// when the number is also invalid.
			if ( value < 0 || value > 999999 )
				throw new ArgumentOutOfRangeException("value", value, "Der Wert muss im Bereich [0;999999] sein!");
			switch ( number )
			{
				case 1:
					m_Value1 = value;
					break;
				case 2:
					m_Value2 = value;
					break;
				case 3:
					m_Value3 = value;
					break;
				case 4:
					m_Value4 = value;
					break;
				default:
					throw new ArgumentOutOfRangeException("number", number, "Es darf nur ein Wert von 1 bis 4 übergeben werden!");
			}
			// The formula values hold the dimensions and are rebuilt on the next access.
			m_Formelwerte = null;
		}
		#endregion SetValue


		#region Varianten
		/// <summary>
		/// Gibt die V0 gefolgt von den Varianten zurück bzw. speichert sie. 
		/// </summary>
		/// <value>Immer 29 Zeichen lang, leer ohne SB_Stand. Die V0 ist immer 5 Zeichen lang.</value>
		/// <returns>Die numerische V0-Stelle und Varianten in einer 24-Steller-Codierung.</returns>
		/// <remarks>Die Eigenschaft wird beim Speichern und Laden verwendet.
		/// Bei der Zuweisung werden als V0 zusammengesetzte Varianten gesplittet.</remarks>
		/// <exception cref="InvalidOperationException">Wenn noch kein SB_Stand gesetzt ist.</exception>
		/// <exception cref="ArgumentException">Wenn der Wert nicht 29 Zeichen lang ist.</exception>
		public string Varianten
		{
			get
			{
				if ( m_SB_Stand == null )
					return string.Empty;
				// For example, V0 "12" and the variant "X" give "12   X" padded to 29 characters.
				// This is 5 characters for V0 plus 24 for the variants.
				return (m_V0.PadRight(5) + m_Variante).PadRight(29);
			}
			set 
			{
				if ( m_SB_Stand == null )
					throw new InvalidOperationException("Bitte zuerst den SB_Stand setzen!");
				// Only the combined 29-character form is accepted. The stand must be set before
				// this check.
				if ( value.Length != 29)
					throw new ArgumentException("Die Varianten sind "+29 +" Zeichen lang!");
				string v0_lok = value.Substring(0, 5).Replace('_', ' ').TrimEnd();
				string variante_lok = value.Substring(5).Replace('_', ' ').TrimEnd();

				// Identical V0 and variants return before anything else, so the cached formula
				// values stay as they are and the custom dimensions are not corrected.
				if ( m_V0 == v0_lok && variante_lok == m_Variante )
					return;

				m_V0 = v0_lok;
				m_Variante = variante_lok;

				Hashtable value_lok = new Hashtable();

				foreach (Variante variante in m_SB_Stand.Varianten)
				{
					// The lookup is given the full untrimmed 29-character value with underscores,
					// not the trimmed fields stored above.
					VariantenWert variantenwert = variante.FindeVariantenWert(value);
					if ( variantenwert == null )
					{	// as in SB_Stand.GetFormelWerte: the raw code with INDEX -1
						value_lok[variante.Symbol] = variante.GetVariantenSubstring(value).Replace(' ', '_');
						value_lok[variante.Symbol + ".INDEX"] = -1;
						continue;
					}
					#region Variante ohne Sondermass
					// wenn es kein Sondermass gibt, kann das Problem hier nicht entstehen
					if ( variante.Sondermass == 0 || !variantenwert.FuerRaster )
					{
						variante.AddFormelWerte(variantenwert, value_lok);
						continue;
					}
					#endregion Variante ohne Sondermass
					#region Variante mit Sondermass
					// Formula values for the current dimension must be added first, because the
					// additional values and the active grid below are derived from this table.
					variante.AddFormelWerte(variantenwert, GetValue(variante.Sondermass), value_lok);
					// The additional values are prefixed with the variant symbol, so each
					// dimensional variant keeps its own entries in the shared table.
					m_SB_Stand.AddZusatzwerte(value_lok, variante.Symbol + ".");
					VariantenRaster aktives = variante.AktivesRaster(value_lok);
					if ( aktives != null )
					{
						// es gibt ein Raster, es war ein sb_stand-raster gefunden worden
						if ( !variante.GueltigeKombination(GetValue(variante.Sondermass), variantenwert, aktives) )
						{	// das Mass ist nicht gültig und muss daher ohne DB-Zugriff korrigiert werden
							// An invalid dimension is replaced by the grid's corrected value, and
							// the formula values are added again so the corrected measure
							// overwrites the old one.
							SetValue(variante.Sondermass, aktives.Correct(variantenwert.Wert));
							variante.AddFormelWerte(variantenwert, GetValue(variante.Sondermass), value_lok);
						}
					}
					#endregion Variante mit Sondermass
				}
				// Global additional values are added last, after every variant has contributed its
				// entries.
				m_SB_Stand.AddZusatzwerte(value_lok);

				// The freshly built table becomes the cache, so the next Formelwerte() call does
				// not rebuild it through SB_Stand.
				m_Formelwerte = value_lok;	
			}
		}

		#endregion Varianten

		#region Formelwerte

		/// <summary>
		/// Gibt alle Formelwerte der Position für Kostenformeln etc. zurück.
		/// </summary>
		/// <returns>Die Variantensymbole, Zusatzwerte incl. Merkmalen mit Symbolen. </returns>
		public Hashtable Formelwerte()
		{
			return Formelwerte(false);
		}


		/// <summary>
		/// Gibt die Formelwerte inkl. Variantensymbole incl. Zusatswerte und aufgelöste Merkmale zurück. 
		/// </summary>
		/// <param name="renew">es wird unabhängig von einer einmaligen vorherigen Berechnung immer wieder neu gebildet.</param>
		/// <returns>Die Formelwerte in einer Hashtable.</returns>
		public Hashtable Formelwerte(bool renew)
		{
			// The cache is rebuilt when it is empty or when renew is requested. Otherwise the same
			// Hashtable instance is returned.
			if ( m_Formelwerte == null || renew )
			{
				m_Formelwerte = SB_Stand.GetFormelWerte(this);
			}
			return m_Formelwerte;
		}

		/// <summary>
		/// Gibt den Formelwert der gewünschten Variante zurück oder wirft eine Exception
		/// </summary>
		/// <param name="symbol">das gewünschte Symbol</param>
		/// <returns>den Formelwert</returns>
		/// <exception cref="ArgumentException">Wenn <paramref name="symbol"/> nicht gefunden werden.</exception>
		public string FormelWert(string symbol)
		{
			try
			{
				// A missing symbol yields null and fails in ToString. That failure, like any
				// other, is rethrown as an ArgumentException that names the symbol and the
				// variants.
				return Formelwerte(false)[symbol].ToString();
			}
			catch (Exception ex)
			{
				throw new ArgumentException("Das Symbol \""+symbol+"\" konnte für die Variante\n\""+Varianten+"\" nicht aufgelöst werden!\nOriginalmeldung:\n"+ex.Message+"\nin:\n"+ex.Source);
			}
		}
			

		/// <summary>
		/// Gibt den Formelwert der gewünschten Variante zurück oder den Standardwert.
		/// </summary>
		/// <param name="symbol">das gewünschte Symbol</param>
		/// <param name="default">der im Fehlerfall zurückgegebene Ersatzwert</param>
		/// <returns>den Formelwert</returns>
		public string FormelWert(string symbol, string @default)
		{
			if ( !Formelwerte(false).ContainsKey(symbol) )
				return @default;
			// This reads the field directly, relying on the call above having filled the cache.
			return m_Formelwerte[symbol].ToString();
		}

		/// <summary>
		/// Testet, ob der Wert des Symbols in den Formelwerten enthalten ist
		/// </summary>
		/// <param name="symbol">Das zu prüfende Symbol</param>
		/// <returns>true, wenn der Wert in den Formelwerten enthalten ist</returns>
		public bool HasFormelWert(string symbol)
		{
			return Formelwerte(false).Contains(symbol);
		}

		#endregion Formelwerte
		#endregion Methoden

		#region AutogenerierterCode

		/// <summary>
		/// Gibt den Speicher wieder frei
		/// </summary>
		/// <param name="disposing">Wenn true, sowohl der verwaltete als auch der nicht verwaltete Speicher wird freigegeben, wenn false, wird nur der nicht-verwaltete Speicher freigegeben.</param>
		protected override void Dispose(bool disposing)
		{
			if ( disposing )
			{
				// The table is cleared as well as released, so holders of the returned Hashtable
				// see it empty.
				if ( m_Formelwerte != null  )
					m_Formelwerte.Clear();
				m_Formelwerte = null;
				m_SB_Stand = null;
			}
			base.Dispose(disposing);
		}

		#endregion AutogenerierterCode

		#region Constructors

		/// <summary>Standardkonstruktor
		/// <remarks>Der erste im Class View angegebene Konstruktor.
		/// </remarks>
		/// </summary>
		protected SalesPosition()
		{
		}

		#endregion Constructors
	}
}
