using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Text;
using Dorvolia.BusinessLogic.Base;
using Dorvolia.BusinessLogic.Common;
using DalroTo.Common;

namespace DalroTo.Sales
{
	#region TextDetailManager
	///<summary>
	///Die Beschreibung für die Klasse Textdetail
	///</summary>
	public class TextDetailManager : SortedBOManager
	{
		/// <summary>
		/// Erstellt einen neuen Text-Manager
		/// </summary>
		/// <param name="text">Das Textobekt</param>
		internal TextDetailManager(Text text)  : base(typeof(TextDetail), text)
		{}

		/// <summary>
		/// Privater Konstruktor
		/// </summary>
		/// <param name="source">Der zugehörige Manager</param>
		/// <param name="parent">Das zugehörige BO</param>
		/// <param name="oids">Die enthaltenen OIDs des Managers</param>
		private TextDetailManager( BusinessObjectManager source, Text parent, ICollection<string> oids)
			: base( source, parent, oids) 
		{}

		#region Properties
		/// <summary>
		/// Casts the base element to TextDetail; GetText and HasText throw a DataException when
		/// this yields null for a line they jump to.
		/// </summary>
		public new TextDetail this[int index]
		{
			get
			{
				return ((TextDetail) base[index]);
			}
		}
		#endregion

		#region public functions

		/// <summary>
		/// The new detail is added to this manager before it is returned, so the caller does not
		/// add it again.
		/// </summary>
		public TextDetail GetNew()
		{
			TextDetail t = (TextDetail)NewBusinessObject();
			this.Add(t);
			return t;
		}

		#region private descriptions

		internal StringBuilder GetText(FormelEvaluator fe, OutputTypes type)
		{
			var sb = new StringBuilder();
			GetText(0, fe, type, sb);
			return sb;
		}

		/// <summary>
		/// Follows FolgeZeile until it is 0 or below; a recursive call renders one block and
		/// returns when that block's last line points to 0. selectValue and selFollowLine hold the
		/// active SELECT's value and the line after its CASE chain, and they are local to each
		/// call.
		/// </summary>
		private void GetText(int start, FormelEvaluator fe, OutputTypes type, StringBuilder sb)
		{
			int zeile = start;
			string selectValue = null;
			int selFollowLine = 0;
			do
			{
				var td = this[zeile];
				if (td == null)
				{
					throw new DataException("Die Zeile " + zeile.ToString() + " des Textes \"" + ((Text) Parent).Bezeichnung + "\" ist nicht vorhanden!");
				}
				
				switch (td.TextdetailTyp)
				{
					case TextDetailTyp.Select:
					{
						// A SELECT whose symbol is missing from the hashtable stops rendering with
						// an exception instead of falling through to DEFAULT.
						if (!fe.Hashtable.Contains(td.Bezeichnung))
						{
							throw new DataException("Der Formelwert \"" + td.Bezeichnung + "\" fehlt beim Text " + ((Text) Parent).Bezeichnung + "!");
						}
						selectValue = fe.Hashtable[td.Bezeichnung].ToString();
						selFollowLine = td.FolgeZeile;
						zeile++;
						break;
					}
					case TextDetailTyp.Case:
					{
						if (string.IsNullOrEmpty(selectValue))
							throw new InvalidOperationException("CASE ohne SELECT in Zeile " + td.SortNr + " vom Text " + ((Text)Parent).Bezeichnung);
					
						// Contains tests for a substring, so a label "10 20" matches the select
						// values "10" and "20" and any other part of the label.
						if (td.Bezeichnung.Contains(selectValue))
						{
							// When the case's FolgeZeile is the very next line, the case has no
							// body and nothing is rendered; in both cases control then jumps past
							// the whole SELECT.
							if (td.FolgeZeile != zeile + 1)
								GetText(zeile + 1, fe, type, sb);
							zeile = selFollowLine;
						}
						else
						{
							// A non-matching case jumps to the next CASE or DEFAULT line through
							// its FolgeZeile.
							zeile = td.FolgeZeile;
							if (zeile == 0)
							{
								zeile = selFollowLine; // Fehlendes Follow-Line beim Case
								selFollowLine = 0;
							}
						}
						break;
					}
					case TextDetailTyp.Default:
					{
						// DEFAULT is reached only when no earlier CASE matched, so its body is
						// rendered without any test.
						GetText(zeile + 1, fe, type, sb);
						zeile = selFollowLine; // SELECT beenden
						selFollowLine = 0;
						break;
					}
					case TextDetailTyp.Insert:
					{
						// The fields are symbol|length|decimals|alignment; a symbol missing from
						// the hashtable is inserted literally. For example, 3.14159 with 2
						// decimals becomes "3.14".
						string[] insParts = td.Bezeichnung.Split('|');
						int len = Convert.ToInt32(insParts[1]);
						int round = Convert.ToInt32(insParts[2]);
						if (round == -1) round = 15; // -1 (unbegrenzt) wird zu den meisten Stellen, die Math.Round zulässt
						string insertion;
					
						if (fe.Hashtable.Contains(insParts[0]))
						{
							insertion = fe.Hashtable[insParts[0]].ToString();
							// With 0 decimals the value text is kept as it is rather than rounded
							// to an integer.
							if (round != 0)
							{
								double d = Convert.ToDouble(insertion);
								insertion = Math.Round(d, round).ToString("G");
							}
						}
						else
							insertion = insParts[0];

						// A length of 0 or less skips padding and truncation. For Center, "abc" in
						// 6 gives " abc  " with the extra space on the right, and "abcdefgh" in 6
						// drops one character per side to give "bcdefg".
						if (len > 0)
						{
							switch ((HorizontalAlignment)Enum.Parse(typeof(HorizontalAlignment),insParts[3]))
							{
								case HorizontalAlignment.Center:
									int restLen = len - insertion.Length;
									if (restLen > 0)
										insertion = new string(' ', restLen >> 1)
										            + insertion
										            + new string(' ', restLen - (restLen >> 1));
									else if (restLen < 0)
										insertion = insertion.Substring(-restLen >> 1, len);
									break;
								case HorizontalAlignment.Left:
									if (insertion.Length > len)
										insertion = insertion.Substring(0, len);
									else if (insertion.Length < len)
										insertion = insertion.PadRight(len);
									break;
								// Right and any other alignment keep the last characters, so
								// "12345" in 3 gives "345", and pad on the left.
								default:
									if (insertion.Length > len)
										insertion = insertion.Substring(insertion.Length - len, len);
									else if (insertion.Length < len)
										insertion = insertion.PadLeft(len);
									break;
							}
						}

						// WithPlaceholders replaces the value with length '$' signs;
						// OnlyInsertions appends '$' as a separator after each value; Normal
						// output is left unchanged.
						switch (type)
						{
							case OutputTypes.WithPlaceholders:
								insertion = new string('$', len);
								break;
						
							case OutputTypes.OnlyInsertions:
								insertion += '$';
								break;
						}

						sb.Append(insertion);
						zeile = td.FolgeZeile;
						break;
					}
					case TextDetailTyp.Gosub:
					{
						// Bezeichnung holds the start line of the subroutine; after it is
						// rendered, the walk continues at this line's FolgeZeile.
						GetText(Convert.ToInt32(td.Bezeichnung), fe, type, sb);
						zeile = td.FolgeZeile;
						break;
					}
					case TextDetailTyp.Textpart:
					{
						// OnlyInsertions suppresses literal text, so only the '$'-separated
						// insertions remain.
						if (type != OutputTypes.OnlyInsertions)
							sb.Append(td.Bezeichnung);
						zeile = td.FolgeZeile;
						break;
					}
					case TextDetailTyp.If:
					{
						// An IF whose FolgeZeile is the next line has an empty body, and its
						// formula is not evaluated at all.
						if (td.FolgeZeile != zeile + 1)
						{
							if (fe.Formelauswerten(td.Bezeichnung))
								GetText(zeile + 1, fe, type, sb);
						}
						zeile = td.FolgeZeile;
						break;
					}
					case TextDetailTyp.Loop:
					{
						//Assert Bezeichnung := "LVAR|a b 3"
						
						var parts = td.Bezeichnung.Split('|');     

						// The loop variable's previous value is saved here; if it was absent, a
						// "0" entry is added and removed again after the loop.
						object saveValue = null;
						if (fe.Hashtable.ContainsKey(parts[0]))
							saveValue = fe.Hashtable[parts[0]];
						else
							fe.Hashtable.Add(parts[0], "0");

						var values = parts[1].Split(' ');
						// In the range form "VAR|from to|step", both bounds go through ParseValue,
						// and a bound that is not numeric becomes 1. For example, "I|1 3|1"
						// renders the body for I = "1", "2", "3", and a negative step counts down.
						if (values.Length == 2)
						{
							for (int i = 0; i < values.Length; i++)
							{
								values[i] = fe.ParseValue(values[i]);
							}
							int from = 1, to = 1;
							if (Conversion.IsNumeric(values[0]))
								from = Convert.ToInt32(values[0]);
							if (Conversion.IsNumeric(values[1]))
								to = Convert.ToInt32(values[1]);
							int step = Convert.ToInt32(parts[2]);
							for (int i = from; step > 0 ? i <= to : i >= to; i += step)
							{
								fe.Hashtable[parts[0]] = i.ToString();
								GetText(zeile + 1, fe, type, sb);
							}
						}
						else
						{
							// In the list form "VAR|SYMBOL|separators", the symbol's hashtable
							// value is split on any of the separator characters, so LIST="a;b"
							// renders the body for "a" and then "b". A missing symbol that itself
							// contains a separator is split literally; otherwise the lookup fails.
							string searchSymbol = parts[1];
							if (!fe.Hashtable.ContainsKey(searchSymbol))
							{
								if(!searchSymbol.Contains(parts[2]))
								throw new System.Collections.Generic.KeyNotFoundException($"Symbol {parts[1]} nicht gefunden!");
							}
							else searchSymbol = (string) fe.Hashtable[searchSymbol]; // RekursionsKey durch Value ersetzen.
							var splitValues = (searchSymbol.Split(parts[2].ToCharArray()));

							foreach (var v in splitValues)
							{
								fe.Hashtable[parts[0]] = v;
								GetText(zeile + 1, fe, type, sb);
							}
						}

						if(saveValue == null)
							fe.Hashtable.Remove(parts[0]);
						else
							fe.Hashtable[parts[0]] = saveValue;
						zeile = td.FolgeZeile;
						break;
					}
					case TextDetailTyp.Addon:
					{
						// Addon='2|L_Sonder'
						if (fe.Hashtable.ContainsKey("ADDON"))
						{

							// The fields are text|symbol. The text is appended only when the
							// parsed symbol is a whole line of the ADDON value; wrapping the value
							// in CR LF makes "X" fail to match a line "X2".
							var parts = td.Bezeichnung.Split('|');
							parts[1] = fe.ParseValue(parts[1]);
							string addonList = "\r\n" + (string)fe.Hashtable["ADDON"] + "\r\n";
							if (addonList.Contains("\r\n" + parts[1] + "\r\n"))
							{
								sb.Append(parts[0]);
							}
						}
						zeile = td.FolgeZeile;
						break;
					}
					case TextDetailTyp.Partition:
					{
						// The fields are symbol|start|end|inner delimiter|last delimiter|width,
						// and the values are the int[] stored under symbol + ".WERTE". For
						// example, 10, 20, 30 with width 3 and delimiters "(", ")", "/", "+" give
						// "( 10/ 20+ 30)".
						var parts = td.Bezeichnung.Split('|');
						int decimalWidth = Convert.ToInt32(parts[5]);
						if (fe.Hashtable.ContainsKey(parts[0] + ".WERTE"))
						{
							int[] teilungWerte = (int[])fe.Hashtable[parts[0] + ".WERTE"];
							if (teilungWerte.Length > 0)
							{
								// OnlyInsertions writes each padded value followed by '$', without
								// any delimiters.
								if (type == OutputTypes.OnlyInsertions)
								{
									for (int i = 0; i < teilungWerte.Length; i++)
									{
										sb.Append(teilungWerte[i].ToString().PadLeft(decimalWidth));
										sb.Append('$');
									}
								}
								else
								{
									sb.Append(parts[1]); // Anfangs-Delimiter

									if (type == OutputTypes.Normal)
									{
										string valueFormat = "{0," + decimalWidth.ToString() + '}';
										for (int i = 0; i < teilungWerte.Length; i++)
										{
											if (i > 0) sb.Append((i < teilungWerte.Length - 1 ? parts[3] : parts[4])); // Delimiter
											sb.AppendFormat(valueFormat, teilungWerte[i]);
										}
									}
									else //type == OutputTypes.WithPlaceholders
									{
										// One group of width '$' signs is written per value, with
										// groups joined by ';', between the start and end
										// delimiters.
										string placeholders = new string('$', decimalWidth);
										sb.Append(placeholders);
										for (int i = 1; i < teilungWerte.Length; i++)
										{
											sb.Append(';');
											sb.Append(placeholders);
										}
									}
									
									sb.Append(parts[2]); // Endings-Delimiter
								}
							}
						}
						zeile = td.FolgeZeile;
						break;
					}
					case TextDetailTyp.Heading:
					{
						// The body is rendered into a separate builder, and an exception discards
						// it. The heading line and body are written only when the body produced
						// text.
						var sb2 = new StringBuilder();
						try
						{
							GetText(zeile + 1, fe, type, sb2);
						}
						catch (Exception)
						{
							sb2.Clear();
						}
						if (sb2.Length > 0)
						{
							sb.AppendLine(td.Bezeichnung);
							sb.Append (sb2);
						}
						zeile = td.FolgeZeile;
						break;
					}
					case TextDetailTyp.NamedValue:
					{
						// The fields are label|unit|decimals|threshold|expression, and a null
						// value writes nothing. With 2 decimals the format is "{0:0.00}"; values
						// below the threshold print as "<" followed by the threshold text.
						var parts = td.Bezeichnung.Split('|');
						var value = fe.ParseRealValue(parts[4]);
						if (value != null)
						{
							string formatString = $"{{0:0.{new string('0', Convert.ToInt32(parts[2]))}}}";
							if (!string.IsNullOrEmpty(parts[0]))
							{
								sb.Append(parts[0]);
								sb.Append(':');
							}
							var valueType = value.GetType();
							// A class with an "Item" indexer taking one enum parameter yields one
							// formatted value per enum member, joined by ';'. Strings have no
							// "Item" property and are appended as they are.
							if (valueType.IsClass)
							{
								var item = valueType.GetProperty("Item");
								if (item != null)
								{
									double warnThreshold = Convert.ToDouble(parts[3]);
									var indexParams = item.GetIndexParameters();
									if (indexParams.Length == 1)
									{
										var list = new List<string>();
										var m = item.GetGetMethod();
										var t = indexParams[0].ParameterType;
										if (t.IsEnum)
										{
											foreach (var i in Enum.GetValues(t))
											{
												var iValue = Convert.ToDouble(m.Invoke(value, new[] {i}));
												list.Add(iValue < warnThreshold
													? "<" + parts[3]
													: string.Format(formatString, iValue));
											}

											sb.Append(string.Join(";", list));
										}
									}
								}
								else
									sb.Append(value.ToString());
							}
							else if (valueType.IsArray)
							{
								double warnThreshold = Convert.ToDouble(parts[3]);

								var array = (Array) value;
								var list = new List<string>();
								// The first array element is compared with twice the threshold and
								// the others with the threshold itself. With threshold 5, a first
								// element of 8 prints "<5", while a later 8 prints "8.00".
								var element = (double) array.GetValue(0);
								list.Add(element < warnThreshold * 2? "<" + parts[3] : string.Format(formatString, element));
								
								for (int i = 1; i < array.Length; i++)
								{
									element = (double)array.GetValue(i);
									list.Add(element < warnThreshold ? "<" + parts[3] : string.Format(formatString, element));
								}
								sb.Append(string.Join(" ", list.ToArray()));
							}
							else
							{
								try
								{
									// Values that cannot be converted to double are appended
									// unformatted.
									double doubleValue = (double) Convert.ChangeType(value, typeof(double));
									sb.Append(doubleValue < Convert.ToDouble(parts[3]) ? "<" + parts[3] : string.Format(formatString, doubleValue));
								}
								catch (Exception)
								{
									sb.Append(value);
								}
							}

							// The unit follows after a space, and each named value ends its own
							// line.
							if (!string.IsNullOrEmpty(parts[1]))
							{
								sb.Append(' ');
								sb.Append(parts[1]);
							}

							sb.AppendLine();
						}
						zeile = td.FolgeZeile;
						break;
					}
					default:
					{
						throw new InvalidEnumArgumentException("Unbekannten TextdetailTyp gefunden!");
					}
				}
			}
			while (zeile > 0);
		}
		#endregion

		public bool HasText(string symbol, Hashtable ht)
		{
			return HasText(0, symbol, ht);
		}
		/// <summary>
		/// Walks the lines like GetText without rendering anything; the loop stops as soon as bRet
		/// becomes true.
		/// </summary>
		private bool HasText(int start, string symbol, Hashtable ht)
		{
			bool bRet = false;
			int zeile = start;
			string selectValue = string.Empty;
			bool wasEq = false;
			int selFollowLine = 0;
			do
			{
				var td = this[zeile];
				if (td == null)
				{
					throw new DataException("Die Zeile " + zeile.ToString() + " des Textes \"" + ((Text)Parent).Bezeichnung + "\" ist nicht vorhanden!");
				}

				switch (td.TextdetailTyp)
				{
					case TextDetailTyp.Select:
					{
						// A SELECT symbol missing from ht sets selectValue to "*", which matches
						// only CASE labels containing "*". wasEq marks a SELECT on the requested
						// symbol.
						if (!ht.Contains(td.Bezeichnung))
						{
							wasEq = false;
							selectValue = "*";
						}
						else
						{
							wasEq = td.Bezeichnung == symbol;
							selectValue = ht[td.Bezeichnung].ToString();
						}
						selFollowLine = td.FolgeZeile;
						zeile++;
						break;
					}
					case TextDetailTyp.Case:
					{
						if(string.IsNullOrEmpty(selectValue))
							throw new InvalidOperationException("CASE ohne SELECT in Zeile " + td.SortNr + " vom Text " + ((Text)Parent).Bezeichnung);

						if (td.Bezeichnung.Contains(selectValue))
						{
							if (wasEq)
							{
								wasEq = false;
								bRet = (td.FolgeZeile > 0 || zeile < (this.Count - 1)) && (td.FolgeZeile == 0 || td.FolgeZeile > zeile + 1);
								zeile = selFollowLine;
								selFollowLine = 0;
							}
							else
							{
								if (td.FolgeZeile != zeile + 1) // Wenn die nächsten Zeilen nicht zu diesem Case gehören
									bRet |= HasText(zeile + 1, symbol, ht);
							}
							zeile = selFollowLine;
						}
						else
						{
							zeile = td.FolgeZeile;
							if (zeile == 0)
							{
								zeile = selFollowLine; // Fehlendes Follow-Line beim Case
								selFollowLine = 0;
								wasEq = false;
							}
						}
						break;
					}
					case TextDetailTyp.Default:
					{
						bRet |= HasText(zeile + 1, symbol, ht);
						zeile = selFollowLine; // SELECT beenden
						selFollowLine = 0;
						wasEq = false;
						break;
					}
					case TextDetailTyp.Gosub:
					{
						bRet |= HasText(Convert.ToInt32(td.Bezeichnung), symbol, ht);
						zeile = td.FolgeZeile;
						break;
					}
					case TextDetailTyp.If:
					{
						if (td.FolgeZeile != zeile + 1)
						{
							// A new evaluator over ht is created for each IF that has a body.
							FormelEvaluator fe = new FormelEvaluator(ht);
							if (fe.Formelauswerten(td.Bezeichnung))
								bRet |= HasText(zeile + 1, symbol, ht);
						}
						zeile = td.FolgeZeile;
						break;
					}
					case TextDetailTyp.Textpart:
						// Assigns instead of combining, so any non-empty text part ends the walk
						// with true.
						bRet = !string.IsNullOrEmpty(td.Bezeichnung);
						zeile = td.FolgeZeile;
						break;
					
					default:
					{
						// INSERT, LOOP and all other types are skipped through FolgeZeile without
						// affecting the result.
						zeile = td.FolgeZeile;
						break;
					}
				}
			}
			while (zeile > 0 && !bRet);
			return bRet;
		}

		public string GetSymbols()
		{
			return GetSymbols(false);
		}

		public string GetSymbols(bool onlyTopLevel)
		{
			// Returns the sorted, distinct symbols joined by commas.
			return string.Join(",", GetSymbols(onlyTopLevel, 0, Count).ToArray());
		}

		/// <summary>
		/// Collects the first field of SELECT, INSERT and PARTITION lines and the formula symbols
		/// of IF and LOOP lines. An end below start means "up to Count", and end 0 means no limit.
		/// The scan stops when the next line is not after start.
		/// </summary>
		private List<string> GetSymbols(bool onlyTopLevel, int start, int end, bool ignoreIf = false)
		{
			var oSymbols = new List<string>();
			int line = start;
			if (end < start) end = Count;

			do
			{
				var td = this[line];
				if (td.TextdetailTyp == TextDetailTyp.Select || td.TextdetailTyp == TextDetailTyp.Insert || td.TextdetailTyp == TextDetailTyp.Partition)
				{
					var sym = td.Bezeichnung.Split('|')[0];
					if (!oSymbols.Contains(sym))
						oSymbols.Add(sym);
				}
				else if (td.TextdetailTyp == TextDetailTyp.If || td.TextdetailTyp == TextDetailTyp.Loop)
				{
					var symbols = FormelEvaluator.GetUsedSymbols(td.Bezeichnung);
					// With ignoreIf, only IF symbols whose "HP" form occurs in the IF text are
					// kept, and all others are dropped.
					if (ignoreIf && td.TextdetailTyp == TextDetailTyp.If)
					{// Bei IF auf HP gesetzte Symbole wie SCHUETZLEISTENHP nicht berücksichtigen, denn diese wurden schon erfasst
						var list = new List<string>();
						foreach (var s in symbols)
						{
							if (td.Bezeichnung.Contains(s + "HP"))
								list.Add(s);
						}
						symbols = list;
					}
					
					foreach (var s in symbols)
					{
						if (!oSymbols.Contains(s))
							oSymbols.Add(s);
					}
				}

				// In top-level mode the bodies of SELECT, IF and LOOP are skipped by jumping to
				// FolgeZeile; a FolgeZeile of 0 stops the scan.
				if (onlyTopLevel && (td.TextdetailTyp == TextDetailTyp.Select || td.TextdetailTyp ==TextDetailTyp.If || td.TextdetailTyp == TextDetailTyp.Loop))
					line = td.FolgeZeile;
				else line++;
			} while ((line > start) && (line < end || end == 0) && (line < Count));
			oSymbols.Sort();;
			return oSymbols;
		}

		internal List<string> GetNeededSymbols()
		{
			return GetSymbols(true, 0, Count);
		}

		/// <summary>
		/// Once it is non-empty, this cached string is returned for every later call whatever
		/// ignoreIf is; an empty result is recomputed each time.
		/// </summary>
		private string m_GroupedSymbols;
		public string GetGroupedSymbols(bool ignoreIf = false)
		{
			if (!string.IsNullOrEmpty(m_GroupedSymbols))
				return m_GroupedSymbols;

			List<string> symbolGroup = new List<string>();
			int line = 0;

			do
			{
				var td = this[line];
				if (td.TextdetailTyp == TextDetailTyp.Select || td.TextdetailTyp == TextDetailTyp.If)
				{
					// ReSharper disable once RedundantArgumentName
					var symbols = GetSymbols(onlyTopLevel: false, start: line, end : td.FolgeZeile, ignoreIf: ignoreIf);
					// Drops symbols ending in "HP" that are longer than two characters, so "ABHP"
					// goes but "HP" stays.
					for (int i = symbols.Count - 1; i >= 0; i--)
					{
						if (symbols[i].EndsWith("HP") && symbols[i].Length > 2)
							symbols.RemoveAt(i);
					}
					var subGroup = string.Join(",", symbols.ToArray());
					if (symbols.Count > 0 && !symbolGroup.Contains(subGroup))
					{
						// A group already covering all new symbols makes the new group redundant,
						// while an existing group fully covered by the new one is replaced. For
						// example, "A,B" gives way to "A,B,C"; only the first such group is
						// checked.
						bool add = true;
						for (int i = 0; i < symbolGroup.Count; i++)
						{
							var group = symbolGroup[i];
							var sSpl = new List<string>(group.Split(','));

							if (ContainsAll(sSpl, symbols))
							{
								add = false;
								break;
							}
							if (ContainsAll(symbols, sSpl))
							{
								symbolGroup.Remove(group);
								break;
							}
						}
						if (add)
							symbolGroup.Add(subGroup);
					}

					line = td.FolgeZeile;
				}
				else line++;
			} while (line > 0 && line < Count);
			return m_GroupedSymbols = string.Join(";", symbolGroup.ToArray());
		}

		/// <summary>
		/// Returns true when every entry of group appears in sSpl, which is also the case for an
		/// empty group.
		/// </summary>
		private static bool ContainsAll(List<string> sSpl, List<string> group)
		{
			var containsAll = true;
			foreach (var s in group)
			{
				containsAll &= sSpl.Contains(s);
			}

			return containsAll;
		}
		#endregion
	}
	#endregion
}
