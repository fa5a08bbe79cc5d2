/*
 * Text models a text as a chain of TextDetail entries for one language, text type and SB_Stand,
 * where each entry names its successor in FolgeZeile. For output, TextDetails.GetText renders the
 * chain with a FormelEvaluator over a copy of the caller's values. GetText can then wrap the
 * result to a column width, and RemoveSplitMarks or SplitMarksToSoftHyphen turn its in-word marks
 * into plain text or soft hyphens. For input, ParseOrderKey walks the same chain as a grammar
 * against an order key, backtracking over variant values, and writes what it collected into a
 * SalesPosition. Join appends another text's chain to a new text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Runtime;
using System.ComponentModel;
using Dorvolia.DataAccess.Base;
using Dorvolia.BusinessLogic.Base;
using Dorvolia.BusinessLogic.Common;
using DalroTo.Address;
using DalroTo.Common;

namespace DalroTo.Sales
{
    /// <summary>
    /// Bildet einen Text mit seinen Textdetails ab.
    /// </summary>
    [DefaultProperty( "Bezeichnung" )]
    [DebuggerDisplay( "{Bezeichnung}" )]
	public class Text : BusinessObject
	{
		private string  m_Bezeichnung;
		private Language  m_Language;
		private TextTyp  m_TextTyp;
		private SB_Stand  m_SB_Stand;
        /// <summary>
        /// Created by the TextDetails getter; the parse methods and Join read m_TextDetails
        /// directly, so they depend on TextDetails having been read first, which ParseOrderKey and
        /// Join do through their Count checks.
        /// </summary>
        private TextDetailManager m_TextDetails;

		
		
        /// <summary>
        /// Gibt den Text an.
        /// </summary>
		public string Bezeichnung
		{
			get { return m_Bezeichnung; }
			set { m_Bezeichnung = value; }
		}
	
        /// <summary>
        /// Gibt die zugehörige Sprache an.
        /// </summary>
		public Language Language
		{
			get { return m_Language; }
			set { m_Language = value; }			
		}
	
        /// <summary>
        /// Gibt den Typ des Textes an.
        /// </summary>
		public TextTyp TextTyp
		{
			get { return m_TextTyp; }
			set { m_TextTyp = value; }			
		}
	
        /// <summary>
        /// Gibt an, für welchen SB-Stand der Text gültig ist.
        /// </summary>
		public SB_Stand SB_Stand
		{
			get { return m_SB_Stand; }
			set { m_SB_Stand = value; }			
		}	
		
		public TextDetailManager TextDetails
		{
			get
			{
				if (m_TextDetails == null) m_TextDetails = new TextDetailManager(this);
				return m_TextDetails;
			}
		}

        private static TextManager s_StaticManager;

        /// <summary>
        /// Statischer Zugriff auf den <see cref="TextManager" />.
        /// </summary>
        /// <returns>A TextManager-Objekt, das statisch ist.</returns>
        public static TextManager GetStaticManager()
		{
            // The manager is created on first use and again after the cached one has been
            // disposed; callers share the same instance.
            if (s_StaticManager == null || s_StaticManager.IsDisposed) s_StaticManager = new TextManager();
			return s_StaticManager;
		}

		private FormelEvaluator GetEvaluator(Hashtable ht)
		{
            // The evaluator works on a copy, so any changes made while rendering do not reach the
            // caller's table; null gives an empty table.
            return new FormelEvaluator(ht == null ? new Hashtable() : new Hashtable(ht));
		}

		/// <summary>
		/// Renders the text and wraps it to columns characters per line. int.MinValue returns the
		/// rendered text with its marks untouched. Zero, a negative value or a text that already
		/// fits skips wrapping, but its marks are still removed. Wrapping breaks at whitespace, or
		/// it hyphenates before an uppercase letter or digit inside a word; existing line breaks
		/// are kept.
		/// </summary>
		public string GetText(Hashtable ht, int columns, OutputTypes type)
		{
            StringBuilder builder = TextDetails.GetText(GetEvaluator( ht), type);
            StringBuilder result = new StringBuilder();
			// Scan state: charsOnLine counts the characters of the current word. firstFound is set
			// when a word starts with an uppercase letter or digit, and a lowercase letter among
			// the word's first two characters clears it. afterSplitMark is set right after a '^'.
			bool firstFound = false;
            bool afterSplitMark = false;
			int charsOnLine = 0;

            if (columns == int.MinValue) return builder.ToString();
            if (columns > 0 && builder.Length > columns)
			{
                // i scans builder, begin is the last break point found (0 means none), and
                // countSplitMarks counts the '^' marks of the current line, which are removed
                // later and so take no width.
                int i = 0;
				int begin = 0, countSplitMarks = 0;
                while (i < builder.Length)
				{
					// end is the width this character needs; a hyphenation candidate raises it by
					// one for the hyphen.
					int end = i;
					char ch = builder[i];

                    if (char.IsLetterOrDigit(ch) || afterSplitMark)
					{
						charsOnLine++;
                        if ((char.IsUpper(ch) || char.IsDigit(ch)) || afterSplitMark)
						{
							if (charsOnLine == 1) firstFound = true;
							// An uppercase letter or digit from the third character of a word on
							// is a hyphenation candidate, unless the word began with two uppercase
							// letters or digits. It becomes the break point only if at most
							// columns − 1 characters precede it and it does not follow a '^'. With
							// columns 10, a candidate at i 9 gives nine characters plus the
							// hyphen, and its end of 10 triggers the break at once.
							if (charsOnLine > 2 && !firstFound)
							{
                                if (i <= columns - 1 && !afterSplitMark) begin = i;
								end++;
							}
							afterSplitMark = false;
						}
						else
						{
							// A lowercase letter among the first two characters makes later
							// capitals in this word candidates.
							if (char.IsLower(ch) && charsOnLine <= 2) firstFound = false;
						}
					}
					else
					{
                        // A counted '^' takes no width and makes the next character a word
                        // character that is never a break point; a second '^' right after one is
                        // that character and stays in the text.
                        if (ch == '^') // Line break mark
                        {
                            countSplitMarks++;
                            afterSplitMark = true;
                        }

						firstFound = false;
						// Whitespace, or a non-word character that does not directly follow a word
						// character, becomes the break point.
						if (charsOnLine == 0 || char.IsWhiteSpace(ch)) begin = i;
						// After a '^' the word count runs on, so the mark does not split the word.
						if (!afterSplitMark)
						{
							charsOnLine = 0;
						}
					}

                    // The line is full once the width up to this character, minus the dropped
                    // marks, reaches columns. Example with columns 10 and "Das ist ein Test": the
                    // spaces at 3 and 7 become break points, the break happens at i 10 at begin 7,
                    // and the result is "Das ist", with the rest "ein Test" fitting on the next
                    // line.
                    if (end - countSplitMarks >= columns)
					{
						// With no break point the line is cut hard after columns characters, the
						// rest loses its leading whitespace and its first character is lowered.
						if (begin == 0)
						{
							result.AppendLine(builder.ToString(0, columns));
							builder = builder.Remove(0, columns);
							while (builder.Length > 0 && char.IsWhiteSpace(builder[0])) builder.Remove(0, 1);
							// Every scan variable is reset and the rest is scanned from its start
							// as a new line.
							i = 0;
							builder[0] = char.ToLower(builder[0], CultureInfo.InvariantCulture);
							countSplitMarks = 0;
							charsOnLine = 0;
							firstFound = false;
							afterSplitMark = false;
						}
						else
						{
							ch = builder[begin];
							// An uppercase or digit candidate is a hyphenation point: a hyphen
							// ends the line and the character starts the next line in lower case.
							// Otherwise the break is at whitespace, which is dropped.
							if (char.IsUpper(ch) || char.IsDigit(ch))
							{
								result.Append(builder.ToString(0, begin));
								result.AppendLine("-");
								builder.Remove(0, begin);
                                builder[0] = char.ToLower(ch);
							}
							else
							{
                                result.AppendLine(builder.ToString(0, begin));
								builder = builder.Remove(0, begin);
								while (builder.Length > 0 && char.IsWhiteSpace(builder[0])) builder.Remove(0, 1);
							}

							// The characters between begin and i were scanned already; they are
							// scanned again as the start of the new line.
							i = 0;
                            countSplitMarks = 0;
							charsOnLine = 0;
							begin = 0;
							firstFound = false;
							afterSplitMark = false;
						}
					}
					else
					{
						// An existing Environment.NewLine in the rendered text ends the line:
						// everything up to and including it moves unchanged to the result and the
						// scan restarts, so the width count starts again after it.
						if (builder.Length >= i + Environment.NewLine.Length && builder.ToString(i, Environment.NewLine.Length) == Environment.NewLine)
						{
							result.Append(builder.ToString(0, i + Environment.NewLine.Length));
							builder = builder.Remove(0, i + Environment.NewLine.Length);
							i = 0;
                            countSplitMarks = 0;
							charsOnLine = 0;
							begin = 0;
							firstFound = false;
							afterSplitMark = false;
						}
						else
						{
							i++;
						}
					}
				}
				// The last part, which fits, follows the wrapped lines.
				builder = result.Append(builder);
			}
            // Marks are removed only after wrapping, because the scan needs the capitals and the
            // '^' marks to find break points.
            return RemoveSplitMarks(builder.ToString(), new List<int>());
		}

        /// <summary>
        /// Renders without wrapping and turns hyphenation candidates into shy and '_' into nbsp;
        /// here nbsp defaults to a plain space, whereas SplitMarksToSoftHyphen defaults to U+00A0.
        /// </summary>
        public string GetText(Hashtable ht, string shy, string nbsp = " ")
        {
            StringBuilder builder = TextDetails.GetText(GetEvaluator(ht), OutputTypes.Normal);

            return SplitMarksToSoftHyphen(builder, shy, nbsp);
        }

        public List<string> GetNeededSymbols()
        {
            return TextDetails.GetNeededSymbols();
        }

        /// <summary>
        /// Pads each line with spaces before its first colon, so every first colon lines up with
        /// the rightmost one. Example: "A: 1" and "Abc: 2" have colons at 1 and 3, so the first
        /// line becomes "A  : 1". Lines without a colon or with one at index 0 stay as they are.
        /// '\r' is removed, and the lines are joined with "\r\n".
        /// </summary>
        public static string AlignColons(string text)
        {
            string[] orderLines = text.Replace("\r", "").Split('\n');
            int[] idxs = new int[orderLines.Length];
            int max = 0;
            for (int i = 0; i < orderLines.Length; i++)
            {
                int idx = -1;
                idxs[i] = idx = orderLines[i].IndexOf(':');
                if (idx > max)
                    max = idx;
            }
            for (int i = 0; i < orderLines.Length; i++)
            {
                if (idxs[i] > 0)
                    orderLines[i] = orderLines[i].Insert(idxs[i], new string(' ', max-idxs[i]));
            }
            return string.Join("\r\n", orderLines);
        }

        /// <summary>
        /// Removes the marks from rendered text and records possible break positions in splitPos.
        /// Inside a word, an uppercase letter or digit after the first character is lowered and its
        /// output index recorded, unless the word began with two uppercase letters or digits:
        /// "GartenTor" becomes "Gartentor", while "Garten^Tor" becomes "GartenTor" because the
        /// dropped '^' restarts the count. "^^" leaves one '^', each space's output index is
        /// recorded, and '_' becomes a space.
        /// </summary>
        private static string RemoveSplitMarks(string input, List<int> splitPos)
        {
            int charsOnLine = 0;
            bool firstFound = false;

            bool afterSplitMark = false;
            StringBuilder sb = new StringBuilder(input.Length);
            for (int i = 0; i < input.Length; i++)
            {
                char ch = input[i];
                if (char.IsLetterOrDigit(ch))
                {
                    charsOnLine++;
                }
                else
                {
                    firstFound = false;
                    charsOnLine = 0;
                }

                if ((char.IsUpper(ch) || char.IsDigit(ch)))
                {
                    if (charsOnLine == 1)
                    {
                        firstFound = true;
                    }
                    else 
                    {
                        if (!firstFound && charsOnLine > 1 && !afterSplitMark)
                        {
                            ch = char.ToLower(ch, CultureInfo.InvariantCulture);
                            splitPos.Add(sb.Length);
                        }
                    }
                }
                else
                {
                    if (char.IsLower(ch) && charsOnLine <= 2)
                    {
                        firstFound = false;
                    }
                }

                if (ch == '^' && !afterSplitMark) // Line break mark
                {
                    afterSplitMark = true;
                }
                else
                {
                    if (ch == ' ') splitPos.Add(sb.Length);
                    sb.Append(ch == '_' ? ' ' : ch);
                    afterSplitMark = false;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Follows the same rules as RemoveSplitMarks but writes shy before each lowered candidate
        /// and nbsp for '_'; with the defaults, "GartenTor" becomes "Garten", U+00AD, "tor".
        /// </summary>
        public static string SplitMarksToSoftHyphen(StringBuilder input, string shy = "\u00AD", string nbsp = "\u00A0")
        {
            int charsOnLine = 0;
            bool firstFound = false;

            bool afterSplitMark = false;
            StringBuilder sb = new StringBuilder(input.Length);
            for (int i = 0; i < input.Length; i++)
            {
                char ch = input[i];
                if (char.IsLetterOrDigit(ch))
                {
                    charsOnLine++;
                }
                else
                {
                    firstFound = false;
                    charsOnLine = 0;
                }

                if ((char.IsUpper(ch) || char.IsDigit(ch)))
                {
                    if (charsOnLine == 1)
                    {
                        firstFound = true;
                    }
                    else 
                    {
                        if (!firstFound && charsOnLine > 1 && !afterSplitMark)
                        {
                            ch = char.ToLower(ch, CultureInfo.InvariantCulture);
                            sb.Append(shy);
                            sb.Append(ch);
                            continue;
                        }
                    }
                }
                else
                {
                    if (char.IsLower(ch) && charsOnLine <= 2)
                    {
                        firstFound = false;
                    }
                }

                if (ch == '^' && !afterSplitMark) // Line break mark
                {
                    afterSplitMark = true;
                }
                else
                {
                    if (ch == '_') sb.Append(nbsp); else sb.Append(ch);
                    afterSplitMark = false;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// The recorded break positions are discarded.
        /// </summary>
        internal static string RemoveSplitMarks(string input)
        {
            return RemoveSplitMarks(input, new List<int>());
        }

        public string GetText(Hashtable ht, int columns)
		{
			return GetText(ht, columns, OutputTypes.Normal);
		}

        
        /// <summary>
        /// Überprüft einen Auftragsschlüssel auf diesen Text und füllt im erfolgreichen Fall die im Schlüssel angegebenen Datenfelder des Standes.
        /// </summary>
        public bool ParseOrderKey(string orderKey, SalesPosition position)
        {
            // A text with no details has nothing to match. This Count call also creates
            // m_TextDetails, which the parse methods read directly. Parsing starts at detail 0
            // with an empty value table.
            if (TextDetails.Count == 0) return false;
            Hashtable ht = new Hashtable();
            string subKey = orderKey;
            // Only a walk that matches the whole chain counts, and the filled table then sets up
            // the position.
            if (ParseOrderSubKey(ref subKey, ref ht, 0))
            {
                position.DV_Aufruf = this.m_SB_Stand.Aufruf.Aufruf;
                position.SB_Stand = this.m_SB_Stand;

                // The variant string holds 29 '_' positions, and each chosen value writes its own
                // part through SetVariantSubString; a variant that gets no value keeps '_' in its
                // part.
                string varString = new string('_', 29);
                // Variants are handled in stand order, and values added to ht for one variant are
                // seen by the searches for the later ones.
                foreach (Variante var in m_SB_Stand.Varianten)
                {
                    VariantenWert vaWert = null;
                    if (ht.Contains(var.Symbol))
                    {
                        vaWert = var.FindeVariantenWert(ht);
                    }
                    else
                    {
                        // A variant with a single value takes it without a search.
                        if (var.VariantenWerte.Count == 1)
                        {
                            vaWert = var.VariantenWerte[0];
                        }
                        else
                        {
                            VariantenRaster raster;
                            List<IVariantenWert> vaWerte = var.FindPossibleVariantValues(ht, -1, out raster);
                            // When several candidates remain and a connected variant comes later
                            // in sort order, the list is emptied and this variant is skipped
                            // without a value. Example: a variant with SortNr 2 and two candidates
                            // loses them if a connected variant has SortNr 3.
                            if (vaWerte.Count > 1)
                            {
                                foreach (Variante connected in m_SB_Stand.FindConnectedVariants(var))
                                {
                                    if (connected.SortNr > var.SortNr) vaWerte.Clear();
                                }
                            }
                            if (vaWerte.Count == 0)
                            {
                                continue;
                            }
                            else
                            {
                                vaWert = (VariantenWert)vaWerte[0];
                            }
                        }
                        // The value was not in the key, so its formula values are added for the
                        // variants that follow.
                        var.AddFormelWerte(vaWert, ht);
                    }
                    varString = vaWert.SetVariantSubString(varString);
                    if (!var.Numerisch) continue;
                    // Numeric variants need their .WERT entry. A special dimension (Sondermass >
                    // 0) copies it into the position, and the cast needs the entry to hold an int.
                    if (!ht.Contains(var.Symbol + ".WERT"))
                        var.AddFormelWerte(vaWert, ht);
                    if (var.Sondermass > 0) position.SetValue(var.Sondermass, (int)ht[var.Symbol + ".WERT"]);
                }
                position.Varianten = varString;
                // Add-on texts gathered by Addon details are stored in ADDON, joined by "\r\n".
                position.AddOnText = ht.ContainsKey("ADDON") ? (string)ht["ADDON"] : string.Empty;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Parses a Select block starting at startIndex. The Select detail names a variable that
        /// must already be in ht, and its FolgeZeile is the detail after the block (0: none). Its
        /// Case and Default details follow it, chained by their own FolgeZeile, and each branch
        /// body starts right after its Case. A Case matches when its Bezeichnung contains the
        /// variable's text, so a Case "10,20" matches the value 20.
        /// </summary>
        private bool ParseOrderSelect(ref string orderSubkey, ref Hashtable ht, int startIndex)
        {
            int nextID = startIndex;
            TextDetail td = m_TextDetails[nextID];
            string var = td.Bezeichnung;
            int endIndex = td.FolgeZeile;
            nextID++;
            bool gefunden = false;
            bool notFound = true;
            string origKey = orderSubkey;
            // Key and table are saved so every branch starts from the same state.
            Hashtable origHt = new Hashtable(ht);
            do
            {
                td = m_TextDetails[nextID];
                switch (td.TextdetailTyp)
                {
                    case TextDetailTyp.Case:
                        if (td.Bezeichnung.Contains(ht[var].ToString()))
                        {
                            notFound = false;
                            // A Case whose FolgeZeile is the very next detail has an empty body
                            // and matches at once; otherwise its body must parse.
                            gefunden = td.FolgeZeile == nextID + 1 || ParseOrderSubKey(ref orderSubkey, ref ht, nextID + 1);
                        }
                        break;
                    case TextDetailTyp.Default:
                        notFound = false;
                        gefunden = td.FolgeZeile == nextID + 1 || ParseOrderSubKey(ref orderSubkey, ref ht, nextID + 1);
                        break;
                    default:
                        throw new InvalidEnumArgumentException("Nicht erlaubten TextdetailTyp gefunden!");
                }
                nextID = td.FolgeZeile;
                // A matched branch must be followed by a successful parse of the part after the
                // block.
                if (gefunden && endIndex > 0)
                {
                    gefunden = ParseOrderSubKey(ref orderSubkey, ref ht, endIndex);
                }
                if (!gefunden)
                {
                    // The key and the values are restored, so a failed branch leaves nothing
                    // behind for the next one.
                    orderSubkey = origKey;
                    ht = new Hashtable(origHt);
                }
            }
            while (nextID > 0 && !gefunden);

            // If no Case matched and there is no Default, the block is skipped; without a
            // continuation, success needs an empty rest of the key.
            if (notFound)
            {
                if (endIndex > 0)
                {
                    gefunden = ParseOrderSubKey(ref orderSubkey, ref ht, endIndex);
                    if (!gefunden)
                    {
                        orderSubkey = origKey;
                    }
                }
                else 
                {
                    gefunden = orderSubkey.Length == 0;
                }
            }
            return gefunden;
        }

        /// <summary>
        /// Walks the chain from startIndex by FolgeZeile, consuming the key detail by detail, and
        /// stops at the first detail that fails or at FolgeZeile 0. orderSubkey and ht are passed
        /// by ref and keep whatever the details consumed or added. They are not restored on failure
        /// here, so callers that try alternatives restore them themselves.
        /// </summary>
        private bool ParseOrderSubKey(ref string orderSubkey, ref Hashtable ht, int startIndex)
        {
            int nextID;
            bool gefunden = false;
            int nextPos = startIndex;
            do
            {
                gefunden = false;
                TextDetail td = m_TextDetails[nextPos];
                if (td == null) throw new ArgumentOutOfRangeException("startIndex", string.Format("Die Zeile {0} des Textes \"{1}\" ist nicht vorhanden!", startIndex, Bezeichnung));
                nextID = td.FolgeZeile;
                switch (td.TextdetailTyp)
                {
                    case TextDetailTyp.Select:
                        // A variable that is already set selects its branch directly.
                        if (ht.Contains(td.Bezeichnung))
                        {
                            gefunden = ParseOrderSelect(ref orderSubkey, ref ht, nextPos);
                        }
                        else
                        {
                            // Otherwise each value of the variant is tried in turn, on a fresh
                            // copy of the key and the table.
                            Variante va = m_SB_Stand.Varianten[td.Bezeichnung];
                            if (va == null)
                            {
                                throw new KeyNotFoundException("Die Variante " + td.Bezeichnung + " ist in dem SB_Stand \"" + m_SB_Stand.Bezeichnung + "\" nicht vorhanden!");
                            }
                            Hashtable htWrong = null;
                            string osWrong = string.Empty;
                            // Aktueller vorhandener Orderschlüssel
                            string originalOrderKey = orderSubkey;
                            foreach (VariantenWert vWert in va.VariantenWerte)
                            {
                                // Aktueller noch zu begutachtender Orderschlüssel-Restes
                                orderSubkey = originalOrderKey;
                                // Aktueller noch zu begutachtender Variantenliste
                                Hashtable ht2 = new Hashtable(ht);
                                va.AddFormelWerte(vWert, ht2);
                                // For a RAL variant the .WERT entry is removed; an Insert for a
                                // RAL variant adds its values with the number from the key.
                                if (va.IsRALVariant()) ht2.Remove(va.Symbol + ".WERT");
                                if (ParseOrderSelect(ref orderSubkey, ref ht2, nextPos))
                                {
                                    // A value that parses must also pass every validity group that
                                    // affects the variant; the first value passing all of them is
                                    // taken.
                                    gefunden = true;
                                    // Sind die Kombinationsüberprüfungen auch erfolgreich?
                                    foreach (Gueltigkeitsgruppe gg in m_SB_Stand.Gueltigkeiten)
                                    {
                                        // Beeinflusst diese Gueltigkeit die Variante nicht?
                                        if (!gg.Beeinflusst(va)) continue;
                                        // Ist die Gueltigkeit in der derzeitigen Kombination zulässig?
                                        if (!gg.KombinationGueltig(ht2))
                                        {
                                            gefunden = false;
                                            break;
                                        }
                                    }
                                    if (gefunden)
                                    {
                                        ht = ht2;
                                        break;
                                    }
                                    else
                                    {
                                        htWrong = ht2;
                                        osWrong = orderSubkey;
                                    }
                                }
                            }
                            
                            // If values parsed but none passed the validity groups, the last one
                            // that parsed is taken anyway and parsing goes on with that
                            // combination.
                            if (!gefunden && htWrong != null)
                            {
                                ht = htWrong;
                                orderSubkey = osWrong;
                                gefunden = true;
                            }
                        }
                        // If the select and its continuation used up the whole key, the walk ends
                        // here.
                        if (gefunden && orderSubkey.Length == 0)
                        {
                            nextID = 0;
                        }
                        break;
                    case TextDetailTyp.Textpart:
                        // The part must begin the rest of the key, compared case-insensitively in
                        // the current culture, and is then removed from it.
                        if (orderSubkey.StartsWith(td.Bezeichnung , StringComparison.CurrentCultureIgnoreCase))
                        {
                            gefunden = true;
                            orderSubkey = orderSubkey.Remove(0, td.Bezeichnung.Length);
                        }
                        break;
                    case TextDetailTyp.Gosub:
                        // The chain at the index in Bezeichnung is parsed, and the walk then goes
                        // on from this detail's FolgeZeile.
                        gefunden = ParseOrderSubKey(ref orderSubkey, ref ht, Convert.ToInt32(td.Bezeichnung));
                        break;
                    case TextDetailTyp.Insert:
                        // An Insert takes the leading digits of the trimmed key: " 1250 x" gives
                        // 1250 and the rest "x". Without digits it fails, though the key stays
                        // trimmed. Only a target named "<variant>.WERT" stores the number; any
                        // other target just consumes it. A digit run beyond the int range makes
                        // Convert.ToInt32 throw.
                        string[] prms = td.Bezeichnung.Split('|');
                        string value = string.Empty;
                        orderSubkey = orderSubkey.Trim();
                        while (orderSubkey.Length > 0 && char.IsDigit(orderSubkey[0]))
                        {
                            value += orderSubkey.Substring(0, 1);
                            orderSubkey = orderSubkey.Remove(0, 1);
                        }
                        orderSubkey = orderSubkey.Trim();
                        if (value.Length == 0) break;

                        gefunden = true;
                        if (prms[0].EndsWith(".WERT"))
                        {
                            Variante var = m_SB_Stand.Varianten[prms[0].Substring(0, prms[0].Length - 5)];
                            if (var == null)
                            {
                                throw new KeyNotFoundException("Die Variante " + td.Bezeichnung + " ist in dem SB_Stand \"" + m_SB_Stand.Bezeichnung + "\" nicht vorhanden!");
                            }
                            int vaWert = Convert.ToInt32(value);
                            VariantenWert vaw;
                            // A value already chosen for the variant must accept the number.
                            if (ht.ContainsKey(var.Symbol))
                            {
                                vaw = var.FindeVariantenWert(ht);
                                if (!vaw.Matches(vaWert)) { gefunden = false; break; }
                            }

                            vaw = var.FindeVariantenWert(vaWert, false, ht);
                            if (vaw == null) { gefunden = false; break; }

                            // The number's values go into the table when the variant had no value
                            // yet or is a RAL variant. Otherwise the number must fit the active
                            // grid, and it replaces an existing .WERT entry.
                            if (!ht.ContainsKey(var.Symbol) || var.IsRALVariant())
                            {
                                var.AddFormelWerte(vaw, vaWert, ht);
                            }
                            else
                            {
                                if (!var.GueltigeKombination(vaWert, vaw, var.AktivesRaster( ht)))
                                    throw new InvalidOperationException("Der Wert " + value + " passt nicht zum Variantenwert" + vaw.Variante + "(bei Variante " + var.Symbol + ")!");
                                if (ht.ContainsKey(prms[0])) ht[prms[0]] = vaWert;
                            }
                        }
                        break;
                    case TextDetailTyp.Addon:
                        // An Addon holds a regex and a result template, separated by '|'. The
                        // regex is matched at the start of the key, and the template is filled
                        // from the match groups and then evaluated against ht.
                        prms = FormelEvaluator.MySplit(td.Bezeichnung, '|');
                        
                        Match mt = System.Text.RegularExpressions.Regex.Match(orderSubkey, "^" + prms[0]);
                        if (mt.Success)
                        {
                            FormelEvaluator ev = new FormelEvaluator(ht);
                            prms[1] = ev.ParseValue(mt.Result(prms[1]));
                            orderSubkey = orderSubkey.Remove(0, mt.Length);
                            // The rest of the chain must parse as well. Only then is the result
                            // added to ADDON; otherwise the matched text goes back on the front of
                            // the key.
                            gefunden = nextID == 0 || ParseOrderSubKey(ref orderSubkey, ref ht, nextID);

                            if (gefunden)
                            {
                                if (ht.ContainsKey("ADDON"))
                                {
                                    ht["ADDON"] = ht["ADDON"]?.ToString() + "\r\n" + prms[1];
                                }
                                else ht.Add("ADDON", prms[1]);
                            }
                            else
                            {
                                orderSubkey = mt.Value + orderSubkey;
                            }
                        }
                        else
                        {
                            // An add-on is optional: without a match, parsing goes on with the
                            // next detail. At the chain end only an empty key matches.
                            if (nextID == 0)
                                gefunden = string.IsNullOrEmpty(orderSubkey);
                            else
                            {
                                gefunden = ParseOrderSubKey(ref orderSubkey, ref ht, nextID);
                            }
                        }
                        // The rest of the chain has been parsed above and is not walked again.
                        nextID = 0;
                        break;
                    default:
                        throw new InvalidEnumArgumentException("Nicht erlaubten TextdetailTyp gefunden!");
                }
                nextPos = nextID;
            }
            while (nextPos > 0 & gefunden);

            return gefunden;
        }

		internal bool IsTextDefined(string v, Hashtable ht)
		{
            return TextDetails.HasText(v, ht);
		}

        /// <summary>
        /// Appends the details of text to this new text, so that the chain runs through this text's
        /// details, then a "\r\n" text part, then the other text's details, with the copied links
        /// shifted by the insertion position.
        /// </summary>
        public void Join(Text text)
        {
            if (!IsNew) throw new InvalidOperationException("Nur bei neuen Texten erlaubt!");
            if (text == null) throw new ArgumentNullException("text", "Es wurde kein Text übergeben!");

            int newPos = TextDetails.Count;
            int tdIndex = 0;
            if (newPos > 0)
            {
                // Follows FolgeZeile from detail 0 to the chain end and links that end to the
                // first appended position.
                int lastRow = m_TextDetails[tdIndex].FolgeZeile;
                while (lastRow > 0)
                {
                    tdIndex = lastRow;
                    lastRow = m_TextDetails[lastRow].FolgeZeile;
                }
                m_TextDetails[tdIndex].FolgeZeile = newPos;
                // A final Textpart that is also the last list entry takes the line break itself;
                // otherwise a separate "\r\n" Textpart is added, linked to the position after it.
                if (tdIndex + 1 == newPos && m_TextDetails[tdIndex].TextdetailTyp == TextDetailTyp.Textpart)
                {
                    m_TextDetails[tdIndex].Bezeichnung += "\r\n";
                }
                else
                {
                    tdIndex = m_TextDetails.Add( new TextDetail() { TextdetailTyp = TextDetailTyp.Textpart, Bezeichnung = "\r\n", FolgeZeile = ++newPos});
                }
            }

            foreach (TextDetail td in text.TextDetails)
            {
                // An incoming first Textpart that directly follows the current last Textpart is
                // merged into it and passes on its link, which shifts later offsets down by one.
                // Example: 3 details ending in a Textpart at 2 get FolgeZeile 3 there. The
                // incoming Textpart 0 merges into 2, newPos drops to 2, its FolgeZeile 1 becomes
                // 3 at 2, and incoming detail 1 lands at index 3.
                if (m_TextDetails.Count == tdIndex + 1 && newPos == m_TextDetails.Count && td.TextdetailTyp == TextDetailTyp.Textpart)
                {
                    m_TextDetails[tdIndex].Bezeichnung += td.Bezeichnung;
                    newPos--;
                    m_TextDetails[tdIndex].FolgeZeile = td.FolgeZeile > 0 ? td.FolgeZeile + newPos : 0;
                }
                else
                {
                    TextDetail newDetail = (TextDetail)td.Copy();
                    // FolgeZeile 0 marks the chain end and is not shifted. A Gosub's target in
                    // Bezeichnung is an index into the same list and is shifted as well.
                    if (newDetail.FolgeZeile > 0) newDetail.FolgeZeile += newPos;
                    if (newDetail.TextdetailTyp == TextDetailTyp.Gosub) newDetail.Bezeichnung = (Convert.ToInt32(newDetail.Bezeichnung) + newPos).ToString();
                    m_TextDetails.Add(newDetail);
                }
            }
        }
	}
}
