/*
 * Parses and evaluates formula text by recursive descent over strings: ParseValueInt splits at the
 * outermost '&' first, then at '+' and '-', then at '*', '/' and '%', then at '^', and hands what
 * remains to ParseSingleValue, which resolves literals, table variables, member paths, arrays and
 * function calls. Boolean conditions go through Formelauswerten, which splits on outer OR before
 * AND, strips brackets and '!', and leaves single comparisons to Abschnittauswerten. All scanning
 * helpers share one rule: a backslash skips the next character, double quotes toggle string mode,
 * and only brackets at depth zero count. The static rewrite helpers change formula text with
 * regular expressions built from the shared lookaround constants and never evaluate anything.
 * Results for product conditions are cached per instance until ClearCache is called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DalroTo.Sales;

namespace DalroTo.Common
{
    /// <summary>
    /// Der Formel-Auswerter wertet die einzelnen Formeln aus.
    /// </summary>
    public class FormelEvaluator
    {
        /// <summary>
        /// Any "--" outside a quoted string starts a comment in StripComment, and ParseSingleValue
        /// uses the same marker to cancel a double minus when it negates text.
        /// </summary>
        private const string COMMENT_START = "--";
        /// <summary>
        /// The lookbehind is left open on purpose: ChangeVariant and ChangeVariantLength append the
        /// symbol, the operator and the optional quote and then close it with ")", so everything up
        /// to the value is only required, not matched, and only the value itself gets replaced.
        /// </summary>
        private const string BEFORE_SYMBOL_START = @"(?<=(^|[ ()&;+\-*/<=>^])";
        /// <summary>
        /// A symbol must stand at the start of the text or directly after a space, a bracket,
        /// '&amp;', ';', an arithmetic operator or a comparison character, so a name is never
        /// matched inside a longer identifier.
        /// </summary>
        private const string BEFORE_SYMBOL = @"(?<=(^|[ ()&;+\-*/<=>^]))";
        /// <summary>
        /// The name must end at the end of the text or before '[', '.', an operator, a comparison
        /// character, ';' or ')'; '(' is not in the set, so a function with the same spelling is
        /// not matched, while '.' and '[' let member and index access still count as a use.
        /// </summary>
        private const string AFTER_SYMBOL = @"(?=(\Z|[\[&<=>;+\-.*/)^]))";
        // [<>]=|<=|>=|<|<>|>=
        private const string BEFORE_VALUE = "([<>]?=|<>?|>)(?<Quote>\"?)";
        /// <summary>
        /// The value must be followed by the same quote character that BEFORE_VALUE captured in the
        /// group Quote, or by none if it was unquoted, and then by the end, a space or ')', so
        /// "A0A0" is not replaced inside "A0A01".
        /// </summary>
        private const string AFTER_VALUE = @"(?=\k<Quote>($|[ )]))";
        /// <summary>
        /// Created on the first read of ConstantEvaluator and shared by every caller afterwards,
        /// together with its table.
        /// </summary>
        private static FormelEvaluator s_ConstantEvaluator;
        /// <summary>
        /// Variable table that ParseSingleValue reads with the exact operand text as key; the
        /// Hashtable constructor stores the caller's table itself, so changes on either side reach
        /// later evaluations.
        /// </summary>
        private readonly Hashtable m_Ht;
        /// <summary>
        /// Results per ProductCondition, filled by Formelauswerten(ProductCondition); only the
        /// Hashtable constructor creates this dictionary.
        /// </summary>
        private readonly Dictionary<DalroTo.Sales.ProductCondition, bool> m_ConditionValues;
        /// <summary>
        /// Separiert die Eingabe nur am Separator und ignoriert &lt;Separator&gt;, wo eine Klammer oder
        /// ein Anführungszeichen geöffnet ist.
        /// </summary>
        /// <param name="values">Eingabe-Zeichenkette.</param>
        /// <returns>Array der Teil-Zeichenketten.</returns>
        public static string[] MySplit(string values)
        {
            // ';' is the argument separator that ParseParams and ConvertFromExcel rely on.
            return MySplit(values, ';');
        }
        /// <summary>
        /// Separiert die Eingabe nur am Separator und ignoriert &lt;Separator&gt;, wo eine Klammer oder
        /// ein Anführungszeichen geöffnet ist.
        /// </summary>
        /// <param name="values">Eingabe-Zeichenkette.</param>
        /// <param name="split">Separator.</param>
        /// <returns>Array der Teil-Zeichenketten.</returns>
        public static string[] MySplit(string values, char split)
        {
            List<string> pieces = new List<string>();
            // While inString is set, neither separators nor brackets count, so "a;b" inside quotes
            // stays one piece.
            bool inString = false;
            // A backslash sets escape and the following character is skipped entirely, so \" does
            // not end a string and an escaped separator does not split.
            bool escape = false;
            // Each opening bracket pushes its expected closing partner, so mixed nesting such as
            // "(a]" is caught when the wrong closer is popped.
            Stack<char> bracket = new Stack<char>();
            // last is the start index of the current piece and points just past the separator
            // after each split.
            int last = 0;
            for (int i = 0; i < values.Length; i++)
            {
                if (escape)
                {
                    escape = false;
                    continue;
                }
                char c = values[i];
                if (c == '\\') escape = true;
                if (c == '"') inString = !inString;
                if (!inString)
                {
                    // Only a separator at bracket depth zero and outside a string ends a piece;
                    // e.g. "f(a;b);c" gives "f(a;b)" and "c".
                    if (bracket.Count == 0 && split == c)
                    {
                        // Das Minus einer Zahl in Exponentialdarstellung (z.B. 1E-5) trennt nicht.
                        if (c == '-' && last + 1 < i && "eE".IndexOf(values[i - 1]) > -1 && char.IsDigit(values[i - 2])) continue;
                        pieces.Add(values.Substring(last, i - last));
                        last = i + 1;
                    }
                    switch (c)
                    {
                        case '(':
                            bracket.Push(')');
                            break;
                        case '[':
                            bracket.Push(']');
                            break;
                        case '{':
                            bracket.Push('}');
                            break;
                        case ')':
                        case ']':
                        case '}':
                            // A closer without any opener throws here, and a closer that does not
                            // match the innermost opener throws just below, both as
                            // ArgumentException.
                            if (bracket.Count == 0) throw new ArgumentException(string.Format("Klammertiefe <0 in \"{0}\" gefunden!", values), nameof(values));
                            char c2 = bracket.Pop();
                            if (c2 != c) throw new ArgumentException(string.Format("Falsche Klammer gefunden: {0}, erwartet: {1}\n{2}", c, c2, values), nameof(values));
                            break;
                    }
                }
            }
            // Once a split has happened the rest is always added, so "a;" yields "a" and an empty
            // last piece; an empty input yields an empty array, and text without separator comes
            // back as its only element.
            if ((last <= values.Length && last > 0) || (last == 0 && values.Length > 0)) pieces.Add(values.Substring(last));
            return pieces.ToArray();
        }
        /// <summary>
        /// Ermittelt die in der Formel benötigten Wertesymbole.
        /// </summary>
        /// <param name="formula">Formel, die untersucht wird.</param>
        /// <returns>Array der benötigten Wertesymbole.</returns>
        public static List<string> GetUsedSymbols(string formula)
        {
            List<string> symbols = new List<string>();
            // The list holds each name once, in order of first appearance.
            AddUsedSymbols(symbols, formula);
            return symbols;
        }
        /// <summary>
        /// Ermittelt die in der Formel benötigten Wertesymbole.
        /// </summary>
        /// <param name="result">Liste, der die Wertesymbole hinzugefügt werden.</param>
        /// <param name="formula">Formel, die untersucht wird.</param>
        public static void AddUsedSymbols(List<string> result, string formula)
        {
            // Null or empty formulas add nothing to the list.
            if (String.IsNullOrEmpty(formula)) return;
            // Matches a name starting with a letter, followed by letters, digits or '_', with an
            // optional '.' and upper-case suffix, so "X.WERT" is reported as one symbol while
            // "x.foo" yields only "x".
            Regex rex = new Regex(BEFORE_SYMBOL + @"[A-Za-z][A-Za-z_0-9]*(\.[A-Z]+)?" + AFTER_SYMBOL);
            // The comment is removed and quoted texts are emptied first, so words inside string
            // literals or after "--" are not reported; EmptyStrings throws FormatException for an
            // unpaired quote.
            MatchCollection mc = rex.Matches(EmptyStrings(StripComment(formula)));
            for (int i = 0; i < mc.Count; i++)
            {
                // Entries already in the caller's list are kept and not added twice, so the
                // symbols of several formulas can be gathered into one list.
                if (!result.Contains(mc[i].Value))
                    result.Add(mc[i].Value);
            }
            // TRUE and FALSE are literals for ParseSingleValue and Abschnittauswerten, so they are
            // removed even if the caller's list held them before.
            result.Remove("TRUE");
            result.Remove("FALSE");
        }
        /// <summary>
        /// Ermittelt die in der Formel verwendeten Funktionen.
        /// </summary>
        /// <param name="formula">Formel, die untersucht wird.</param>
        /// <returns>Array der verwendeten Funktionen.</returns>
        public static List<string> GetUsedFunctions(string formula)
        {
            List<string> symbols = new List<string>();
            AddUsedFunctions(symbols, formula);
            return symbols;
        }
        /// <summary>
        /// Ermittelt die in der Formel verwendeten Funktionen.
        /// </summary>
        /// <param name="result">Liste, der die Funktionen hinzugefügt werden.</param>
        /// <param name="formula">Formel, die untersucht wird.</param>
        public static void AddUsedFunctions(List<string> result, string formula)
        {
            if (String.IsNullOrEmpty(formula)) return;
            // A function name is a run of letters including ä, ö, ü and ß, digits or '_' directly
            // followed by '(' and preceded by the start, a space, a comparison or arithmetic
            // character, '(', '&' or ';'; a method reached through '.' has no such predecessor and
            // is left out.
            Regex rex = new Regex(@"(?<=(^|[ <>=(&;+\-*/^]))[A-Z_a-zäöüß0-9]+(?=\()");
            MatchCollection mc = rex.Matches(StripComment(formula));
            for (int i = 0; i < mc.Count; i++)
            {
                // Names already in the caller's list are not added twice.
                if (!result.Contains(mc[i].Value))
                    result.Add(mc[i].Value);
            }
        }
        /// <summary>
        /// Gibt die verwendeten Basis-Wertesymbole zurück.
        /// <para>Kleinbuchstaben sind Längen-/Breiten-/Dicke-Symbole und werden ohne Längenvariante zurückgegeben.</para>
        /// </summary>
        /// <param name="symbols">Liste der verwendeten Symbole, die mit Längenvariante angegeben sind.</param>
        /// <returns>Array aller verwendeten Basis-Wertesymbolen.</returns>
        public static List<string> GetBaseSymbols(List<string> symbols)
        {
            List<string> baseSymbols = new List<string>();
            // A null list gives an empty result instead of an exception.
            if (symbols == null) return baseSymbols;
            foreach (string s in symbols)
            {
                string s2 = s;
                // Everything from the first '.' on is dropped, so "X.WERT" and "X.ART" both reduce
                // to "X".
                if (s2.Contains("."))
                {
                    s2 = s2.Substring(0, s2.IndexOf('.'));
                }
                else if (s2.EndsWith("m"))
                {
                    // A name without a dot that ends in 'm' loses that 'm'; the rest is kept only
                    // if Conversion.IsUpper accepts it, otherwise the symbol is skipped entirely.
                    s2 = s2.Substring(0, s2.Length - 1);
                    if (!Conversion.IsUpper(s2))
                    {
                        continue;
                    }
                }
                // Duplicates that appear after reduction collapse into one entry.
                if (!baseSymbols.Contains(s2)) baseSymbols.Add(s2);
            }
            return baseSymbols;
        }
        /// <summary>
        /// Entfernt einen evtl. vorhandenen Kommentar.
        /// <para>Ein Zweifach-Minus-Zeichen (--) schaltet einen Rest der Zeile als Kommentar.</para>
        /// </summary>
        /// <param name="formula">Formel, die dekommentiert werden soll.</param>
        /// <returns>Dekommentierte Formel.</returns>
        public static string StripComment(string formula)
        {
            // Null and empty input are returned unchanged, without trimming.
            if (string.IsNullOrEmpty(formula)) return formula;
            // Each "--" is tested in turn; one inside a quoted string is passed over and the
            // search resumes one character later.
            for (int i = formula.IndexOf(COMMENT_START, StringComparison.Ordinal); i >= 0; i = formula.IndexOf(COMMENT_START, i + 1, StringComparison.Ordinal))
            {
                // The first "--" outside a string cuts off the rest, so `A="x--y" -- note` returns
                // `A="x--y"`, and "5--3" is read as "5" followed by a comment.
                if (!InZeichenkette(formula, i)) return formula.Substring(0, i).Trim();
            }
            // A formula without comment is still trimmed.
            return formula.Trim();
        }
        /// <summary>
        /// Ersetzt die in der Formel enthaltenen Zeichenketten mit leerer Zeichenkette, um das Suchen von
        /// erkannten Wertesymbolen, die eigentlich Wörter wie z.B. "aus" sind, zu vermeiden.
        /// </summary>
        /// <param name="formula">Formel, bei der die Zeichenketten ersetzt werden sollen.</param>
        /// <returns>Die Formel, bei der die Zeichenketten ersetzt wurden.</returns>
        public static string EmptyStrings(string formula)
        {
            // i starts at an opening quote; the removal below leaves the closing quote at the
            // incremented i, and the next search starts two characters after it. E.g. `A="xyz"&B`
            // becomes `A=""&B`.
            for (int i = formula.IndexOf('"'); i >= 0; i = formula.IndexOf('"', i + 2))
            {
                i++;
                int i2 = formula.IndexOf('"', i);
                // A quote without a partner throws FormatException.
                if (i2 < 0)
                    throw new FormatException("Ungerade Anzahl von Anführungsstrichen!");
                // Only the characters between the quotes are removed, so an empty string literal
                // remains in place and the operators around it keep their positions relative to
                // each other.
                formula = formula.Remove(i, i2 - i);
                // When the closing quote is now the last character the loop stops, because the
                // next IndexOf would start past the end of the text and throw.
                if (i + 1 >= formula.Length)
                {
                    break;
                }
                continue;
            }
            return formula;
        }
        /// <summary>
        /// Ändere das Symbol, am besten von einer über die Datenbank ersetzte Formel verwenden.
        /// </summary>
        /// <param name="formula">Formel, die das Symbol enthält.</param>
        /// <param name="sOld">Alter Symbol-Name.</param>
        /// <param name="sNew">Neuer Symbol-Name.</param>
        /// <returns>Formel mit gewechseltem Symbol.</returns>
        public static string ChangeSymbol(string formula, string sOld, string sNew)
        {
            // Empty strings are rejected with ArgumentNullException just like null.
            if (string.IsNullOrEmpty(formula)) throw new ArgumentNullException(nameof(formula), "Es wurde keine Formel übergeben!");
            if (string.IsNullOrEmpty(sOld)) throw new ArgumentNullException(nameof(sOld), "Es wurde kein altes Symbol übergeben!");
            if (string.IsNullOrEmpty(sNew)) throw new ArgumentNullException(nameof(sNew), "Es wurde kein neues Symbol übergeben!");
            // sOld goes into the pattern unescaped and sNew is a regex replacement text, so both
            // are read as regex syntax; renaming "A" to "B" turns "A+AB" into "B+AB" and "A.WERT"
            // into "B.WERT", since the boundaries come from BEFORE_SYMBOL and AFTER_SYMBOL.
            return Regex.Replace(formula, BEFORE_SYMBOL + sOld + AFTER_SYMBOL, sNew);
        }

        /// <summary>
        /// Ersetzt den Wert eines Symbols wie z.B. STEINBILD="A0A0" mit STEINBILD="0010".
        /// </summary>
        /// <param name="source">Formel, die den Wert enthält.</param>
        /// <param name="symbol">Symbol, dessen Wert soll ersetzt werden soll.</param>
        /// <param name="sOld">Alter Wert-Name.</param>
        /// <param name="sNew">Neuer Wert-Name.</param>
        /// <returns>Formel mit gewechseltem Wert.</returns>
        public static string ChangeVariant(string source, string symbol, string sOld, string sNew)
        {
            // An empty source comes back unchanged, while the other arguments must be given.
            if (string.IsNullOrEmpty(source)) return source;
            if (string.IsNullOrEmpty(symbol)) throw new ArgumentNullException("symbol", "Es wurde kein Symbol übergeben!");
            if (string.IsNullOrEmpty(sOld)) throw new ArgumentNullException(nameof(sOld), "Es wurde kein alter Wert übergeben!");
            if (string.IsNullOrEmpty(sNew)) throw new ArgumentNullException(nameof(sNew), "Es wurde kein neuer Wert übergeben!");
            // Only the value after symbol and operator is matched; with symbol "S", old "A0" and
            // new "B1", `S="A0" or S<>A0 or T="A0"` becomes `S="B1" or S<>B1 or T="A0"`.
            return Regex.Replace(source, BEFORE_SYMBOL_START + symbol + BEFORE_VALUE + ")" + sOld + AFTER_VALUE, sNew);
        }
        /// <summary>
        /// Ändert die Länge einer Variante von <paramref name="oldLength"/> auf <paramref name="newLength"/>.
        /// </summary>
        /// <param name="source">Formel-Quelle, deren Variante geändert werden soll.</param>
        /// <param name="symbol">Symbol des zu ändernden Werts.</param>
        /// <param name="oldLength">Alte Länge des zu ändernden Werts.</param>
        /// <param name="newLength">Neue Länge des Werts.</param>
        /// <returns>Die Formel mit geänderter Länge.</returns>
        public static string ChangeVariantLength(string source, string symbol, int oldLength, int newLength)
        {
            if (string.IsNullOrEmpty(source)) throw new ArgumentNullException(nameof(source), "Es wurde keine Formel übergeben!");
            if (string.IsNullOrEmpty(symbol)) throw new ArgumentNullException(nameof(symbol), "Es wurde kein Symbol übergeben!");
            // Both lengths must lie between 1 and 4 characters.
            if (oldLength < 1 || oldLength > 4) throw new ArgumentOutOfRangeException(nameof(oldLength), "Muss von 1 bis 4 sein!");
            if (newLength < 1 || newLength > 4) throw new ArgumentOutOfRangeException(nameof(newLength), "Muss von 1 bis 4 sein!");
            if (oldLength == newLength) return source;
            // One '_' for each character of difference is appended or removed.
            string underscores = new string('_', Math.Abs(oldLength - newLength));
            if (newLength < oldLength)
                return Regex.Replace(source, BEFORE_SYMBOL_START + symbol + BEFORE_VALUE + "[A-Z0-9_]{" + newLength + "})" + underscores + AFTER_VALUE, String.Empty);
            // When lengthening, the match is empty and sits right after a value of exactly
            // oldLength characters, so the underscores are inserted there: S=AB with lengths 2 to
            // 4 becomes S=AB__.
            return Regex.Replace(source, BEFORE_SYMBOL_START + symbol + BEFORE_VALUE + "[A-Z0-9_]{" + oldLength + @"})(?=\k<Quote>($|[ )]))", underscores);
        }
        /// <summary>
        /// ändert die Länge aller Einträge einer kommaseparierten Liste <paramref name="values"/> von <paramref name="oldLength"/> auf <paramref name="newLength"/>.
        /// <para>Gibt es Überlänge, wird das Zeichen '_' verwendet.</para>
        /// </summary>
        /// <param name="values">Liste der zu ändernden Daten.</param>
        /// <param name="oldLength">Umzuändernde Länge.</param>
        /// <param name="newLength">Zu setzende Länge.</param>
        /// <returns>Neue Liste mit gleicher Länge.</returns>
        public static string ChangeValuesLength(string values, int oldLength, int newLength)
        {
            // Entries are separated by commas without spaces; an entry of min(oldLength,
            // newLength) characters followed by the removable underscores is adjusted: "AB__,CD__"
            // from 4 to 2 gives "AB,CD", "AB,CD" from 2 to 4 gives "AB__,CD__", and entries of
            // other lengths or equal lengths leave the text unchanged.
            return Regex.Replace(values, string.Format(@"(?<=(^|,)[A-Z0-9_]{{{0}}}){1}(?=($|,))", Math.Min(newLength, oldLength), new string('_', Math.Max(oldLength - newLength, 0))), new string('_', Math.Max(newLength - oldLength, 0)));
        }
        /// <summary>
        /// Teilt eine Variante wie z.B. STEINBILD_STEINTYPE="0010" in STEINBILD="00" UND STEINTYPE="10" auf.
        /// </summary>
        /// <param name="source">Formel, die verändert werden soll.</param>
        /// <param name="oldSymbol">Symbol der alten Variante.</param>
        /// <param name="newSymbol">Symbol der neuen Variante.</param>
        /// <param name="oldLength">Länge der alten Variante.</param>
        /// <param name="splitpos">Splitposition (1..oldLength-1)</param>
        /// <returns>Formel mit geteilter Variante.</returns>
        public static string SplitVariant(string source, string oldSymbol, string newSymbol, int oldLength, int splitpos)
        {
            // Null throws here, whereas an empty source passes and comes back unchanged.
            if (source == null) throw new ArgumentNullException(nameof(source), "Es wurde keine Formel übergeben!");
            if (string.IsNullOrEmpty(oldSymbol)) throw new ArgumentNullException(nameof(oldSymbol), "Es wurde kein altes Symbol übergeben!");
            if (string.IsNullOrEmpty(newSymbol)) throw new ArgumentNullException(nameof(newSymbol), "Es wurde kein neues Symbol übergeben!");
            if (oldLength < 2 || oldLength > 4) throw new ArgumentOutOfRangeException(nameof(oldLength), "Die alte Länge muss von 2 bis 4 sein!");
            // splitpos is the length of the first part; oldLength 4 with splitpos 1 gives parts of
            // 1 and 3 characters.
            if (splitpos < 1 || splitpos >= oldLength) throw new ArgumentOutOfRangeException(nameof(splitpos), "Die Tennposition muss von 1 bis <oldLength sein!");
            if (oldSymbol == newSymbol) throw new ArgumentException("Das alte und das neue Symbol müssen unterschiedlich sein!");
            string sSplitPos = splitpos.ToString();
            string sRemainLength = (oldLength - splitpos).ToString();
            // Equality becomes two equalities joined by AND: with old symbol S, new symbol T,
            // length 4 and splitpos 2, `S="0010"` becomes `S="00" AND T="10"`, reusing the quote
            // for both. Here the symbol must stand at the start or after a space or '(', a
            // narrower rule than BEFORE_SYMBOL.
            string result = Regex.Replace(source, "(?<=^|[ (])" + oldSymbol + "=(?<Quote>\"?)(?<vo>[A-Z0-9_]{" + sSplitPos +
                "})(?<vn>[A-Z0-9_]{" + sRemainLength + @"})\k<Quote>(?=($|[ )]))",
                oldSymbol + "=${Quote}${vo}${Quote} AND " + newSymbol + "=${Quote}${vn}${Quote}");
            // The whole value differs when either part differs, so `S<>"0010"` becomes `(S<>"00"
            // OR T<>"10")`. The rewritten values are shorter than oldLength, so no later pattern
            // matches them again.
            result = Regex.Replace(result, "(?<=^|[ (])" + oldSymbol + "<>(?<Quote>\"?)(?<vo>[A-Z0-9_]{" + sSplitPos +
                "})(?<vn>[A-Z0-9_]{" + sRemainLength + @"})\k<Quote>(?=($|[ )]))",
                "(" + oldSymbol + "<>${Quote}${vo}${Quote} OR " + newSymbol + "<>${Quote}${vn}${Quote})");
            // Ordering becomes lexicographic: the first part decides with a strict comparison and
            // only on a tie does the second part decide with the original operator, so `S<="0010"`
            // becomes `(S<"00" OR S="00" AND T<="10")`, which Formelauswerten reads correctly
            // because it splits at OR before AND.
            result = Regex.Replace(result, "(?<=^|[ (])" + oldSymbol + "(?<co><|>)(?<eq>=?)(?<Quote>\"?)(?<vo>[A-Z0-9_]{" + sSplitPos +
                "})(?<vn>[A-Z0-9_]{" + sRemainLength + @"})\k<Quote>(?=($|[ )]))",
                "(" + oldSymbol + "${co}${Quote}${vo}${Quote} OR " + oldSymbol + "=${Quote}${vo}${Quote} AND " + newSymbol +
                "${co}${eq}${Quote}${vn}${Quote})");
            return result;
        }

        /// <summary>
        /// True only for a non-empty run of digits; signs, spaces and decimal points give false,
        /// while "0" and "007" give true.
        /// </summary>
        public static bool IsPositiveInt(string value)
        {
            if (string.IsNullOrEmpty(value)) return false;
            foreach (char c in value)
            {
                // char.IsDigit also accepts decimal digits of other scripts, not only 0 to 9.
                if (!char.IsDigit(c)) return false;
            }
            return true;
        }
        /// <summary>
        /// Builds a new table from text of the form key=value;key=value, keeping keys and values as
        /// raw strings without trimming or evaluation.
        /// </summary>
        public static Hashtable BuildHashFromString(string values)
        {
            Hashtable ht = new Hashtable();
            foreach (Match m in SKeyValueRegex.Matches(values))
            {
                // Hashtable.Add throws ArgumentException for a repeated key, whereas
                // AddValuesToHash overwrites it.
                ht.Add(m.Groups["Key"].Value, m.Groups["Value"].Value);
            }
            return ht;
        }
        /// <summary>
        /// Wertet transformatorische Ausdrücke aus, die normalerweise in Artikel-Formularen benötigt werden, jedoch mit
        /// keinen Variablen beinhalten.
        /// </summary>
        public static FormelEvaluator ConstantEvaluator
        {
            get
            {
                // The shared instance has an empty table and no condition cache; values added
                // through its Hashtable property are seen by every later user of
                // ConstantEvaluator.
                if (s_ConstantEvaluator == null)
                    s_ConstantEvaluator = new FormelEvaluator();
                return s_ConstantEvaluator;
            }
        }
        /// <summary>
        /// Gibt das von außen verwendete Hash zurück, um z.B. Werte wie aus einer Dokument-Variante hinzufügen zu können.
        /// </summary>
        public Hashtable Hashtable
        {
            get
            {
                // The live table is returned, not a copy, so added entries take effect in the next
                // evaluation; cached condition results stay as they are until ClearCache.
                return m_Ht;
            }
        }

        /// <summary>
        /// Erstellt einen neuen Evaluator, um Formeln auszuwerten.
        /// </summary>
        /// <param name="fe">Evaluator, der kopiert werden soll.</param>
        public FormelEvaluator(FormelEvaluator fe)
        {
            // The new table holds the same keys and value objects, so later additions to either
            // evaluator stay separate while mutable values are shared.
            m_Ht = new Hashtable(fe.Hashtable);
            // The handler list is taken as it is now; handlers attached to fe afterwards do not
            // reach the copy.
            ExecuteFunction = fe.ExecuteFunction;
            // The copy starts with an empty condition cache of its own.
            m_ConditionValues = new Dictionary<DalroTo.Sales.ProductCondition, bool>();
        }
        /// <summary>
        /// Erstellt einen Evaluator, wobei die Variablen ein Hash-Table übergeben werden.
        /// </summary>
        /// <param name="hashtable">Hash-Table zum Parsen der Variablen.</param>
        public FormelEvaluator(Hashtable hashtable)
        {
            // The table is used directly and not copied.
            m_Ht = hashtable;
            // Each evaluator built this way starts with an empty condition cache.
            m_ConditionValues = new Dictionary<DalroTo.Sales.ProductCondition, bool>();
        }
        private FormelEvaluator()
        {
            // Only ConstantEvaluator calls this constructor.
            m_Ht = new Hashtable();
            m_ConditionValues = null;
        }

        /// <summary>
        /// Berechnet die einzelnen Zahlen mit dem angegebenen Operator.
        /// </summary>
        /// <param name="a">Die erste Zahl.</param>
        /// <param name="op">Der Operator.</param>
        /// <param name="b">Die zweite Zahl.</param>
        /// <returns>Das Ergebnis als double.</returns>
        public static object Calc(object a, char op, object b)
        {
            // Two ints stay in int arithmetic, two floats in float, and every other pair,
            // including int with double, is converted with Functions.CDbl and computed as double:
            // Calc(7, '/', 2) gives 3, Calc(7, '/', 2.0) gives 3.5.
            if (a is int && b is int)
                return CalcInt((int)a, op, (int)b);
            else if (a is float && b is float)
                return CalcFloat((float)a, op, (float)b);
            else
                return CalcDouble(Functions.CDbl(a), op, Functions.CDbl(b));
        }
        /// <summary>
        /// Integer '/' truncates toward zero, and both '/' and '%' throw DivideByZeroException for
        /// a zero divisor.
        /// </summary>
        private static object CalcInt(int a, char op, int b)
        {
            // Only '*', '%', '/', '+' and '-' are known; '^' is handled in ParseValueInt with
            // Math.Pow, and any other character throws ArgumentException.
            if (op == '*')
                return a * b;
            else if (op == '%')
                return a % b;
            else if (op == '/')
                return a / b;
            else if (op == '+')
                return a + b;
            else if (op == '-')
                return a - b;
            else
                throw new ArgumentException("Unbekannter Operator übergeben!", nameof(op));
        }
        /// <summary>
        /// Arithmetic stays in single precision, so the result is again a float.
        /// </summary>
        private static object CalcFloat(float a, char op, float b)
        {
            if (op == '*')
                return a * b;
            else if (op == '%')
                return a % b;
            else if (op == '/')
                return a / b;
            else if (op == '+')
                return a + b;
            else if (op == '-')
                return a - b;
            else
                throw new ArgumentException("Unbekannter Operator übergeben!", nameof(op));
        }
        private static object CalcDouble(double a, char op, double b)
        {
            // Floating-point division by zero yields infinity or NaN instead of throwing; a NaN
            // later makes Abschnittauswerten report a fulfilled comparison.
            if (op == '*')
                return a * b;
            else if (op == '%')
                return a % b;
            else if (op == '/')
                return a / b;
            else if (op == '+')
                return a + b;
            else if (op == '-')
                return a - b;
            else
                throw new ArgumentException("Unbekannter Operator übergeben!", nameof(op));
        }
        /// <summary>
        /// Ermittelt die Klammertiefe an der Stelle pos in der Zeichenkette s
        /// </summary>
        /// <param name="s">Zeichenkette, welche untersucht wird.</param>
        /// <param name="pos">Position, an der die Klammertiefe ermittelt werden soll. 0 ist vor dem ersten Zeichen.</param>
        /// <returns>Die Tiefe der Klammern an der Position.</returns>
        internal static int Klammertiefe(string s, int pos)
        {
            int kt = 0;
            bool inString = false;
            bool escape = false;
            // Only characters before pos are counted, so a bracket at pos itself is not included:
            // in "f(a[1])" pos 4 gives 2.
            for (int i = 0; i < pos; i++)
            {
                if (escape)
                {
                    escape = false;
                    continue;
                }
                char c = s[i];
                if (c == '\\') escape = true;
                if (c == '"') inString = !inString;
                if (!inString)
                {
                    // Round, square and curly brackets all raise and lower the same counter; which
                    // kind closes which is not checked here.
                    if (0 <= "([{".IndexOf(c))
                        kt++;
                    else if (0 <= ")]}".IndexOf(c))
                    {
                        kt--;
                        // More closers than openers before pos throws ArgumentException.
                        if (kt < 0)
                            throw new ArgumentException("Klammertiefe <0 gefunden!", nameof(s));
                    }
                }
            }
            return kt;
        }
        /// <summary>
        /// Prüft, ob der Ausdruck ein einzelnes unmittelbar zu berechende Wert ist, d.h. ob er keine
        /// Operatoren oder aufzulösende Funktionen des Formel-Auswerters enthält.
        /// </summary>
        /// <param name="s">Zu prüfende Zeichenkette, die geprüft werden soll.</param>
        /// <returns>true, falls die Zeichenkette keine Operatoren oder Funktionen enthält.</returns>
        internal static bool IsSingleValue(string s)
        {
            // A sign at index 0 never splits, so "-5" and "(a+b)" are single values while "a+b"
            // and "x&y" are not; an empty string throws through SplitOuterSigns.
            string[] values = SplitOuterSigns("+-*/%^&", s);
            return (values.Length == 1);
        }
        /// <summary>
        /// Prüft, ob die Stelle <paramref name="pos"/> in <paramref name="s"/> in einer Zeichenkette ist.
        /// </summary>
        /// <param name="s">Zeichenkette, in der geprüft werden soll.</param>
        /// <param name="pos">Zu prüfende Stelle.</param>
        /// <returns>true, falls die Stelle in einer Zeichenkette ist.</returns>
        internal static bool InZeichenkette(string s, int pos)
        {
            bool inString = false;
            bool escape = false;
            // Only characters before pos are read, so a quote at pos itself does not count, and an
            // escaped quote never toggles the state.
            for (int i = 0; i < pos; i++)
            {
                if (escape)
                {
                    escape = false;
                    continue;
                }
                char c = s[i];
                if (c == '\\') escape = true;
                if (c == '"') inString = !inString;
            }
            return inString;
        }
        /// <summary>
        /// Ermittelt das Vorkommen des äußersten Vorkommens eines der Zeichen.
        /// </summary>
        /// <param name="signs">Gesuchte Zeichen.</param>
        /// <param name="formel">Durchsuchte Zeichenkette.</param>
        /// <returns>Index des frühestens Vorkommens.</returns>
        public static int FindOuterSign(string signs, string formel)
        {
            // Both null and empty arguments throw ArgumentNullException.
            if (string.IsNullOrEmpty(formel)) throw new ArgumentNullException("formel");
            if (string.IsNullOrEmpty(signs)) throw new ArgumentNullException("signs");
            bool inString = false;
            bool escape = false;
            int kt = 0;
            for (int i = 0; i < formel.Length; i++)
            {
                if (escape)
                {
                    escape = false;
                    continue;
                }
                char c = formel[i];
                if (c == '\\') escape = true;
                if (c == '"') inString = !inString;
                if (!inString)
                {
                    // Only '(' and '[' raise the depth; curly braces do not, and a missing opener
                    // is not reported.
                    switch (c)
                    {
                        case '(':
                        case '[':
                            kt++;
                            break;
                        case ')':
                        case ']':
                            kt--;
                            break;
                        default:
                            // Unlike SplitOuterSigns a sign at index 0 is found:
                            // FindOuterSign("+-", "(a+b)-c") returns 5.
                            if (kt == 0 && signs.IndexOf(c) > -1)
                                return i;
                            break;
                    }
                }
            }
            // -1 when no sign lies at depth zero outside strings.
            return -1;
        }
        /// <summary>
        /// Teilt die Formel an den äußeren Vorkommen der angegebenen Zeichen auf. Jeder Teil beginnt mit seinem
        /// Operatorzeichen, der erste Teil mit dem ersten der angegebenen Zeichen.
        /// </summary>
        /// <param name="signs">Zeichen, an denen geteilt wird.</param>
        /// <param name="formel">Zu teilende Formel.</param>
        /// <returns>Array der Teile mit vorangestelltem Operatorzeichen.</returns>
        public static string[] SplitOuterSigns(string signs, string formel)
        {
            if (string.IsNullOrEmpty(formel)) throw new ArgumentNullException("formel");
            if (string.IsNullOrEmpty(signs)) throw new ArgumentNullException("signs");
            List<string> values = new List<string>();
            bool inString = false;
            bool escape = false;
            Stack<char> bracket = new Stack<char>();
            int last = 0;
            // The first piece gets the first sign as prefix, so every piece starts with its
            // operator and callers can read piece[0] as operator and piece.Substring(1) as
            // operand: ("+-", "a+b-c") gives "+a", "+b", "-c".
            string lastsign = signs.Substring(0, 1);
            for (int i = 0; i < formel.Length; i++)
            {
                if (escape)
                {
                    escape = false;
                    continue;
                }
                char c = formel[i];
                if (c == '\\') escape = true;
                if (c == '"') inString = !inString;
                if (!inString)
                {
                    // i > 0 keeps a leading sign with its operand, so ("+-", "-a+b") gives "+-a"
                    // and "+b", and the unary minus is handled later by ParseSingleValue.
                    if (bracket.Count == 0 && signs.IndexOf(c) > -1 && i > 0)
                    {
                        // Das Minus einer Zahl in Exponentialdarstellung (z.B. 1E-5) trennt nicht.
                        if (c == '-' && last + 1 < i && "eE".IndexOf(formel[i - 1]) > -1 && char.IsDigit(formel[i - 2])) continue;
                        // Unlike MySplit, last is set to the sign itself and not past it, so the
                        // next piece keeps its operator character.
                        values.Add(lastsign + formel.Substring(last, i - last));
                        last = i;
                        // Only the first piece receives the extra prefix.
                        lastsign = string.Empty;
                    }
                    switch (c)
                    {
                        case '(':
                            bracket.Push(')');
                            break;
                        case '[':
                            bracket.Push(']');
                            break;
                        case '{':
                            bracket.Push('}');
                            break;
                        case ')':
                        case ']':
                        case '}':
                            // Unbalanced or mismatched brackets throw ArgumentException, as in
                            // MySplit.
                            if (bracket.Count == 0) throw new ArgumentException(string.Format("Klammertiefe <0 in \"{0}\" gefunden!", formel), nameof(formel));
                            char c2 = bracket.Pop();
                            if (c2 != c) throw new ArgumentException(string.Format("Falsche Klammer gefunden: {0}, erwartet: {1}\n{2}", c, c2, formel), nameof(formel));
                            break;
                    }
                }
            }
            // The rest is always added, so text without any sign yields one piece, e.g. "+x" for
            // ("+-", "x").
            values.Add(lastsign + formel.Substring(last));
            return values.ToArray();
        }
        /// <summary>
        /// Sucht ein äußeres Wort, d.h. von einer öffnenden Klammer bis zu den Abschließenden gesehen ein geöffnetes Wort.
        /// <para>-Beispiel: In 'a or (a or b)' ist das or äußerlich.
        /// In '(a or b) and c' wird nicht das äußere or angezeigt, sondern das and!</para>
        /// </summary>
        /// <param name="word">Gesuchtes Wort</param>
        /// <param name="formula">Durchsuchte Zeichenkette</param>
        /// <returns>Position des äußeren Wortes.</returns>
        public static int FindOuterWord(string word, string formula)
        {
            if (string.IsNullOrEmpty(word)) throw new ArgumentNullException("word");
            // The match is case-sensitive, so "or" does not find "OR"; a null or empty word
            // throws.
            return FindOuterWord(word.ToCharArray(), formula);
        }
        private static int FindOuterWord(char[] word, string sFormula, int start = 0)
        {
            // start must lie outside strings and brackets, because the string and depth state
            // begin fresh there; SplitOuterWord keeps to this by resuming right after a found
            // word.
            if (sFormula == null) throw new ArgumentNullException("sFormula");
            char[] formula = sFormula.ToCharArray();
            bool inString = false;
            bool letter = false;
            bool escape = false;
            int word_found = 0,
                bracket_depth = 0;
            int length = formula.Length;
            for (int position = start; position < length; position++)
            {
                if (escape)
                {
                    escape = false;
                    continue;
                }
                char c = formula[position];
                // Backslashes, the escaped character and quotes are passed over without touching
                // the word state.
                if (c == '\\')
                {
                    escape = true;
                    continue;
                }
                if (c == '"')
                {
                    inString = !inString;
                    continue;
                }
                if (inString) continue;
                // Only round brackets nest here; a word inside them is ignored, and the closing
                // bracket then falls through as a non-letter that resets the word state.
                if (c == '(') bracket_depth++;
                if (c == ')') bracket_depth--;
                if (bracket_depth > 0) continue;
                // Characters other than digits, ASCII letters and '_' end a word and reset any
                // partial match.
                if (!IsLetterOrDigit(c))
                {
                    letter = false;
                    word_found = 0;
                    continue;
                }
                // z.B. wird in "band" das Wort "and" nicht erkannt, da davor ein Buchstabe steht
                else if (c == word[word_found])
                {
                    // A match may begin only at the start of a word; since a mismatch can occur
                    // only after a letter, resetting word_found without retrying the current
                    // character loses no valid match.
                    if (word_found == 0 & letter) continue;
                    word_found++;
                    if (word_found == word.Length)
                    {
                        // A word that ends the text needs no check of a following character.
                        if (position < formula.Length - 1)
                        {
                            // z.B. wird in "android" das Wort "and" nicht erkannt, da danach ein Buchstabe folgt
                            c = formula[position + 1];
                            if (IsLetterOrDigit(c))
                            {
                                word_found = 0;
                                continue;
                            }
                        }
                        // Returns the index of the word's first character, e.g. 2 for "or" in "a
                        // or (b or c)".
                        return position - word_found + 1;
                    }
                }
                else
                    word_found = 0;
                letter = true;
            }
            return -1;
        }
        /// <summary>
        /// Teilt die Zeichenkette an der äußersten Stelle des Wortes auf.
        /// </summary>
        /// <param name="word">Gesuchtes Wort.</param>
        /// <param name="formula">Gesamttext.</param>
        /// <returns>Array der äußeren Wörter und der einzelnen Elemente.</returns>
        public static string[] SplitOuterWord(string word, string formula)
        {
            List<string> list = new List<string>();
            int pos = 0;
            int pos2;
            // Each search resumes right after the previous word, so the pieces are the trimmed
            // texts between outer occurrences: ("or", "a or (b or c) or d") gives "a", "(b or c)"
            // and "d", and text without the word gives one piece.
            while ((pos2 = FindOuterWord(word.ToCharArray(), formula, pos)) != -1)
            {
                list.Add(formula.Substring(pos, pos2 - pos).Trim());
                pos = pos2 + word.Length;
            }
            list.Add(formula.Substring(pos).Trim());
            return list.ToArray();
        }
        /// <summary>
        /// Konvertiert die als OK,AND,NOT,!,!!,&amp;&amp;,|| Form angegebenen Befehle zur Excel-Formel-Schreibweise.
        /// </summary>
        /// <param name="formula">Zu konvertierende Formel.</param>
        /// <returns>Excelkonforme formel.</returns>
        public static string ConvertToExcel(string formula)
        {
            formula = formula.Trim();
            // "or" is split before "and", so and binds tighter; only lower-case words are
            // recognised.
            string[] split = SplitOuterWord("or", formula);
            if (split.Length > 1)
                return @"ODER(" + string.Join("; ", Array.ConvertAll(split, ConvertToExcel)) + @")";
            split = SplitOuterWord("and", formula);
            if (split.Length > 1)
                return @"UND(" + string.Join("; ", Array.ConvertAll(split, ConvertToExcel)) + @")";
            // Outer brackets are removed only after no outer or and no outer and was found.
            if (formula[0] == '(' && formula[formula.Length - 1] == ')')
                return ConvertToExcel(formula.Substring(1, formula.Length - 2));
            // A leading '!' wraps the converted rest in NICHT.
            if (formula[0] == '!')
                return @"NICHT(" + ConvertToExcel(formula.Substring(1)) + @")";
            // Comparisons and other atoms come back unchanged.
            return formula;
        }
        /// <summary>
        /// Konvertiert die als ODER,UND,NICHT Form angegebenen Befehle von Excel-Formel-Schreibweise nach VB-Schreibweise.
        /// </summary>
        /// <param name="formula">Zu konvertierende Formel.</param>
        /// <returns>VB-konforme formel.</returns>
        public static string ConvertFromExcel(string formula)
        {
            formula = formula.Trim();
            // Only a prefix at the very start is recognised, and the final ')' is taken as its
            // closing bracket: "ODER(a; UND(b; c))" becomes "(a or (b and c))".
            if (formula.StartsWith(@"NICHT("))
            {
                if (formula.EndsWith(@")"))
                    return @"!(" + ConvertFromExcel(formula.Substring(6, formula.Length - 7)) + @")";
            }
            if (formula.StartsWith(@"ODER("))
            {
                if (formula.EndsWith(@")"))
                {
                    // MySplit keeps the ';' inside nested calls, and each argument is trimmed in
                    // the recursive call. The lower-case words are the form ConvertToExcel looks
                    // for, and Formelauswerten accepts them regardless of case.
                    string[] ors = MySplit(formula.Substring(5, formula.Length - 6), ';');
                    return @"(" + string.Join(" or ", Array.ConvertAll(ors, ConvertFromExcel)) + @")";
                }
            }
            if (formula.StartsWith(@"UND("))
            {
                if (formula.EndsWith(@")"))
                {
                    string[] ands = MySplit(formula.Substring(4, formula.Length - 5), ';');
                    return @"(" + string.Join(" and ", Array.ConvertAll(ands, ConvertFromExcel)) + @")";
                }
            }
            // Text without a recognised prefix, or a prefix without a final ')', is returned
            // unchanged.
            return formula;
        }
        /// <summary>
        /// Sucht zur öffnenden Klammer die schließende Klammer und gibt die Position zurück.
        /// </summary>
        /// <param name="sFormula">Suchstring.</param>
        /// <param name="position">Position der öffnenden Klammer.</param>
        /// <returns>Mit Klammertiefe 0 geschlossene Klammer oder -1, falls keine.</returns>
        public static int FindClosingBracket(string sFormula, int position)
        {
            if (sFormula == null) throw new ArgumentNullException("sFormula");
            char[] formula = sFormula.ToCharArray();
            bool inString = false;
            bool escape = false;
            int bracket_depth = 0;
            int length = formula.Length;
            // Scanning starts at index 0 rather than at position, so the string state at position
            // is known.
            for (int i = 0; i < length; i++)
            {
                char c = formula[i];
                // At position the depth is reset, so brackets before it do not affect the result.
                if (i == position)
                {
                    if (c != '(') throw new ArgumentException("An der Start-Stelle muss eine öffnende Klammer sein!");
                    if (inString) throw new ArgumentException("Startposition ist innerhalb einer Zeichenkette!");
                    bracket_depth = 0;
                }
                if (escape)
                {
                    escape = false;
                    continue;
                }
                if (c == '\\')
                {
                    escape = true;
                }
                else if (c == '"')
                {
                    inString = !inString;
                }
                else
                {
                    if (inString) continue;
                    if (c == '(') bracket_depth++;
                    if (c == ')') bracket_depth--;
                    if (bracket_depth > 0) continue;
                    if (c == ')')
                    {
                        // A ')' that drops the depth below zero throws ArgumentException.
                        if (bracket_depth < 0) throw new ArgumentException("Kammertiefe <0 gefunden in " + sFormula);
                        // The first ')' after position that brings the depth back to zero is
                        // returned: in "f(a(b)c)" position 1 gives 7.
                        if (i > position) return i;
                    }
                }
            }
            // -1 when the bracket is never closed.
            return -1;
        }
        internal static bool IsLetterOrDigit(char c)
        {
            // Characters above 'z', including umlauts and ß, count as separators, and the check
            // keeps the index inside the 128-entry table.
            if (c <= 'z')
                return IS_DIGIT_OR_LETTER[c];
            return false;
        }
        /// <summary>
        /// Wird ausgelöst, wenn eine dem Auswerter unbekannte Funktion ausgewertet werden soll.
        /// </summary>
        public event ExecuteFunctionEventHandler ExecuteFunction;
        private bool OnExecuteFunction(string name, object[] @params, out object result)
        {
            result = null;
            // Without any handler false is returned and ParseFunction throws
            // NotImplementedException.
            if (ExecuteFunction == null) return false;
            ExecuteFunctionEventArgs e = new ExecuteFunctionEventArgs(name, @params);
            // All handlers receive the same arguments object, so the Result left by the last one
            // is used; true is returned whenever a handler exists, whatever Result holds.
            ExecuteFunction.Invoke(this, e);
            result = e.Result;
            return true;
        }
        private object ParseFunction(string sFormel)
        {
            // The name is the text before the first '('; ParseParams takes the last character as
            // the matching ')'.
            int startPos = sFormel.IndexOf('(');
            string function = sFormel.Substring(0, startPos);
            // All arguments are evaluated before the function is looked up, so each one is
            // computed even if the function ignores it.
            object[] @params = ParseParams(sFormel, startPos);
            // Functions known to Functions.Function take precedence over ExecuteFunction handlers.
            FunctionInfo fi = Functions.Function(function);
            if (fi == null)
            {
                if (OnExecuteFunction(function, @params, out object result))
                    return result;
                throw new NotImplementedException("Die Funktion \"" + function + "\" ist\n unbekannt!");
            }
            return fi.Function(@params);
        }
        private object[] ParseParams(string sFormel, int startPos)
        {
            // exkl. Klammern
            string[] strings = MySplit(sFormel.Substring(startPos + 1, sFormel.Length - startPos - 2));
            // Each argument is evaluated as a full formula with ParseRealValue; "f()" gives an
            // empty array, while an empty argument as in "f(a;)" throws ArgumentNullException.
            object[] retval = new object[strings.Length];
            for (int i = 0; i < strings.Length; i++)
                retval[i] = ParseRealValue(strings[i]);
            return retval;
        }
        /// <summary>
        /// Wertet die angegebene Formel aus.
        /// </summary>
        /// <param name="formel">Zu prüfende Formel.</param>
        /// <returns>Auswertung der Formel als double-Zahl.</returns>
        public object ParseRealValue(string formel)
        {
            if (string.IsNullOrEmpty(formel)) throw new ArgumentNullException("formel");
            // The result keeps the type the evaluation produced: int, double, float, string, bool,
            // char, an array or whatever the table or a function returns.
            string s = StripComment(formel.Trim());
            return ParseValueInt(s);
        }
        /// <summary>
        /// Wertet die angegebene Formel aus.
        /// </summary>
        /// <param name="formel">Zu prüfende Formel.</param>
        /// <returns>Auswertung der Formel als Zeichenkette.</returns>
        public string ParseValue(string formel)
        {
            if (string.IsNullOrEmpty(formel)) throw new ArgumentNullException("formel");
            string s = StripComment(formel.Trim());
            // ToString uses the current culture, so a double may print with a comma as decimal
            // separator.
            return ParseValueInt(s).ToString();
        }

        /// <summary>
        /// The formula text itself serves as default, so an unresolved name evaluates to its own
        /// text: "ABC" with no table entry and no number form gives "ABC".
        /// </summary>
        private object ParseValueInt(string sFormula) => ParseValueInt(sFormula, sFormula);
        private object ParseValueInt(string sFormula, string defaultValue)
        {
            string[] values;
            string formula = sFormula.Trim();
            string fostr = null;
            try
            {
                // '&' concatenation has the lowest precedence and is tested before the literal
                // check, so `"a"&"b"` gives "ab" instead of being read as one quoted text; a null
                // part adds nothing.
                if ((values = SplitOuterSigns("&", formula)).Length > 1)
                {
                    string retval = string.Empty;
                    for (int i = 0; i < values.Length; i++)
                    {
                        fostr = values[i];
                        retval += ParseValueInt(fostr.Substring(1))?.ToString();
                    }
                    return retval;
                }
                // A fully quoted literal has its \r, \n and \" sequences turned into the real
                // characters.
                if (formula[0] == '"' && formula[formula.Length - 1] == '"')
                    return formula.Substring(1, formula.Length - 2).Replace(@"\r", "\r").Replace(@"\n", "\n").Replace(@"\""", "\"");
                // '+' and '-' are split before '*', '/' and '%', so multiplication binds tighter,
                // and pieces fold from left to right: "10-2-3" gives (10-2)-3 = 5 and "2+3*4"
                // gives 2+12 = 14.
                if ((values = SplitOuterSigns("+-", formula)).Length > 1)
                {
                    // Sub-parts use the single-argument overload, so their default is their own
                    // text, not defaultValue.
                    object retval = ParseValueInt(values[0].Substring(1));
                    for (int i = 1; i < values.Length; i++)
                    {
                        fostr = values[i];
                        object val = ParseValueInt(fostr.Substring(1));
                        retval = Calc(retval, fostr[0], val);
                    }
                    return retval;
                }
                if ((values = SplitOuterSigns("*/%", formula)).Length > 1)
                {
                    object retval = ParseValueInt(values[0].Substring(1));
                    for (int i = 1; i < values.Length; i++)
                    {
                        fostr = values[i];
                        object val = ParseValueInt(fostr.Substring(1));
                        retval = Calc(retval, fostr[0], val);
                    }
                    return retval;
                }
                // '^' binds tightest and also folds left to right, so "2^3^2" gives (2^3)^2 = 64,
                // always as a double.
                if ((values = SplitOuterSigns("^", formula)).Length > 1)
                {
                    double retval = Functions.CDbl(ParseValueInt(values[0].Substring(1)));
                    for (int i = 1; i < values.Length; i++)
                    {
                        fostr = values[i];
                        double val = Functions.CDbl(ParseValueInt(fostr.Substring(1)));
                        retval = Math.Pow(retval, val);
                    }
                    return retval;
                }
                return ParseSingleValue(formula, defaultValue);
            }
            catch (FormatException fe)
            {
                // The message names the piece being evaluated, or the whole formula when no piece
                // was assigned yet; nested calls wrap again, so the message grows with each level.
                // Only FormatException and InvalidCastException are wrapped, other exceptions pass
                // through unchanged.
                throw new FormatException(fe.Message + "\r\nBeim Auswerten der Formel \"" + (fostr ?? formula) +
                    "\" konnte eine Zeichenkette nicht in eine Zahl umgewandelt werden.", fe);
            }
            catch (InvalidCastException ie)
            {
                throw new InvalidCastException(ie.Message + "\r\nBeim Auswerten der Formel \"" + (fostr ?? formula) +
                    "\" konnte eine Zeichenkette nicht in eine Zahl umgewandelt werden.", ie);
            }
        }
        /// <summary>
        /// Resolves an operand without outer operators, trying in order: quoted text, char literal,
        /// leading sign, brackets, braces array, table key, function call, member or index path,
        /// TRUE or FALSE, int, double, and finally def.
        /// </summary>
        private object ParseSingleValue(string sFormel, string def)
        {
            // This branch is reached only after a leading sign was removed, since ParseValueInt
            // returns whole quoted literals itself; no escape sequences are converted here. The
            // three-character form 'x' checked next gives a char.
            if (sFormel[0] == '"' && sFormel[sFormel.Length - 1] == '"')
                return sFormel.Substring(1, sFormel.Length - 2);
            else if (sFormel.Length == 3 && sFormel[0] == '\'' && sFormel[2] == '\'')
                return sFormel[1];
            else if ("+-".IndexOf(sFormel[0]) > -1)
            {
                // A leading '+' returns the operand unchanged, and a leading '-' negates numbers
                // through Calc(0, '-', o), so an int stays an int.
                object o = ParseSingleValue(sFormel.Substring(1), def);
                if (sFormel[0] == '+')
                    return o;
                else if (o is string)
                {
                    string s2 = "-" + (string)o;
                    // Negating text that already starts with '-' cancels both signs, so -"-x"
                    // gives "x".
                    return s2.StartsWith(COMMENT_START) ? s2.Substring(2) : s2;
                }
                else
                    return Calc(0, '-', o);
            }
            else if (sFormel.StartsWith("(") && sFormel.EndsWith(")"))
            {
                // Brackets around the operand are evaluated as a new formula with its own text as
                // default.
                return ParseValueInt(sFormel.Substring(1, sFormel.Length - 2));
            }
            else if (sFormel[0] == '{' && sFormel[sFormel.Length - 1] == '}')
                return MakeTypedArray(ParseParams(sFormel, 0));
            else if (m_Ht.Contains(sFormel))
                return m_Ht[sFormel];
            else if (sFormel.IndexOf('(') > 0 && sFormel[sFormel.Length - 1] == ')' && !sFormel.Substring(0, sFormel.IndexOf('(')).Contains("."))
                return ParseFunction(sFormel);
            else
            {
                // Table keys are matched exactly and before function calls, so a key spelled like
                // a call wins over the function. Integers are tried first with int.TryParse, text
                // containing ',' skips that step, and the rest goes to Functions.TryParseDbl.
                int i;
                // The base is the non-empty text before the first '.' or '[': "X.A[1;2].B" reads X
                // from the table and then walks A, [1;2] and B with Conversion.GetValue.
                if ((i = sFormel.IndexOfAny(".[".ToCharArray())) > 0)
                {
                    string hash = sFormel.Substring(0, i);
                    // A base in braces becomes an object[] of its evaluated elements instead of a
                    // table lookup.
                    object retval = (hash[0] == '{' && hash[hash.Length - 1] == '}')
                        ? ParseParams(hash, 0) : m_Ht[hash];
                    // Each '.' starts a new part and each '[' starts an index part, and empty
                    // pieces vanish, so "X.A[1]" yields "A" and "[1]".
                    string[] parts = sFormel.Substring(i).Replace(".", "\r").Replace("[", "\r[").Split(new char[] { '\r' }, StringSplitOptions.RemoveEmptyEntries);
                    string part = string.Empty;
                    foreach (string s in parts)
                    {
                        part += s;
                        if (part.StartsWith("["))
                        {
                            // A '.' inside an index, as in "X[1.5]", splits the index apart, so
                            // the pieces are joined back with the dot until the part ends with
                            // ']'.
                            if (!part.EndsWith("]"))
                            {
                                part += ".";
                                continue;
                            }
                            // Index arguments are evaluated as formulas and passed on as text
                            // joined by ';': "[I+1]" with I = 2 becomes "[3]".
                            part = "[" + string.Join(";", ToStrings(ParseParams(part, 0))) + "]";
                        }
                        // Each step reads from the result of the previous one, so retval walks
                        // along the path.
                        retval = Conversion.GetValue(retval, part);
                        part = string.Empty;
                    }
                    // An unresolved path gives NaN when the default ends with ".WERT", which
                    // Abschnittauswerten treats as a fulfilled comparison; otherwise it gives the
                    // default, which is the formula text or, for the left side of a comparison,
                    // empty text.
                    return retval ?? (def.EndsWith(".WERT") ? (object)double.NaN : def);
                }
                else if (sFormel == "TRUE")
                    return true;
                else if (sFormel == "FALSE")
                    return false;
                else if (sFormel.IndexOf(',') < 0 && int.TryParse(sFormel, out int n))
                    return n;
                else if (Functions.TryParseDbl(sFormel, out double d))
                    return d;
            }
            // Text that matches none of the forms above ends here and comes back as def.
            return def;
        }
        private object MakeTypedArray(object[] objects)
        {
            // The element type comes from the first element, so {1;2} becomes int[] and {"a";"b"}
            // string[]; later elements must fit that type or SetValue throws.
            Type t = objects[0].GetType();
            Array retval = Array.CreateInstance(t, objects.Length);
            for (int i = 0; i < objects.Length; i++)
            {
                retval.SetValue(objects[i], i);
            }
            return retval;
        }
        private static string[] ToStrings(object[] objects)
        {
            string[] strs = new string[objects.Length];
            for (int i = 0; i < objects.Length; i++)
            {
                strs[i] = objects[i].ToString();
            }
            return strs;
        }
        /// <summary>
        /// Evaluates one comparison such as A&lt;=5, or a bare boolean, as left over by
        /// Formelauswerten after splitting at OR, AND, brackets and '!'.
        /// </summary>
        private bool Abschnittauswerten(string sFormel)
        {
            int i;
            int sFormPos = -1;
            // The literals TRUE and FALSE need no parsing.
            if (sFormel == "TRUE")
                return true;
            else if (sFormel == "FALSE")
                return false;
            // The first '<', then the first '=', then the first '>' are cut out, and sFormPos ends
            // at the position of the last one removed, which is where the right side starts:
            // "A<=5" becomes "A=5", then "A5" with sFormPos 1, so the left side is "A" and the
            // right side "5".
            i = sFormel.IndexOf('<');
            bool smaller = i > -1;
            if (smaller)
            {
                sFormel = sFormel.Remove(i, 1);
                sFormPos = i;
            }
            i = sFormel.IndexOf('=');
            bool equal = i > -1;
            if (equal)
            {
                sFormel = sFormel.Remove(i, 1);
                sFormPos = i;
            }
            // "A<>5" sets smaller and larger, so any difference is true; ">=" sets equal and
            // larger.
            i = sFormel.IndexOf('>');
            bool larger = i > -1;
            if (larger)
            {
                sFormel = sFormel.Remove(i, 1);
                sFormPos = i;
            }
            string t1 = sFormPos < 0 ? sFormel : sFormel.Substring(0, sFormPos).Trim();
            // The left side uses an empty default, so an unknown name gives empty text, which the
            // check below counts as fulfilled.
            object o = ParseValueInt(t1, string.Empty);
            // Without any comparison character the left side must evaluate to a bool, such as
            // TRUE, a bool table value or a function result; anything else throws
            // ArgumentException.
            if (sFormPos < 0)
                if (o is bool b1)
                    return b1;
                else
                    throw new ArgumentException("Keinen Vergleichsoperator gefunden!", nameof(sFormel));
            else
                if (o is double dd && double.NaN.Equals(dd))
                return true;
            // A NaN left side, such as an unresolved .WERT path, and an empty left side both make
            // the comparison true, whatever the operator.
            string o1 = o.ToString();
            if (string.IsNullOrEmpty(o1))
                return true;
            string t2 = sFormel.Substring(sFormPos).Trim();
            // The right side keeps its own text as default, so an unquoted code such as A0A0
            // compares as text.
            object o2 = ParseValueInt(t2);
            // A NaN right side also counts as fulfilled.
            if (o2 is double dd2 && double.NaN.Equals(dd2))
                return true;
            // A float against a double is compared in float precision, so values differing only
            // beyond float precision count as equal.
            if (o is float f1 && o2 is double d2)
                i = f1.CompareTo((float)d2);
            else if (o is double d1 && o2 is float f2)
                i = -f2.CompareTo((float)d1);
            else if (o.GetType() == o2.GetType() && o is IComparable comp)
                i = comp.CompareTo(o2);
            else
            {
                // Mixed types compare as text padded on the left with '0' to equal length: the
                // text "7" against the int 10 becomes "07" versus "10", which is smaller.
                t2 = o2.ToString();
                t2 = t2.PadLeft(o1.Length, '0');
                o1 = o1.PadLeft(t2.Length, '0');
                i = o1.CompareTo(t2);
            }
            // The operator flags combine with the comparison sign, so "<=" is true for a negative
            // or zero result.
            return (i < 0 && smaller) || (i == 0 && equal) || (i > 0 && larger);
        }
        /// <summary>
        /// Prüft auf die Erfüllung der in Condition angegebenen Formel.
        /// </summary>
        /// <param name="condition">Produktbedingung.</param>
        /// <returns>true, falls die angegebene Formel erfüllt ist.</returns>
        public bool Formelauswerten(ProductCondition condition)
        {
            // Results are cached per condition object and not recomputed when the table changes,
            // so ClearCache is needed after changing variables; ConstantEvaluator has no cache.
            if (!m_ConditionValues.TryGetValue(condition, out bool result))
            {
                m_ConditionValues.Add(condition, result = Formelauswerten(condition.Formula));
            }
            return result;
        }
        /// <summary>
        /// Löscht den im Evaluator enthaltenen Cache und sorgt somit bei weiterer Verwendung dafür, dass die Formeln neu ausgewertet werden.
        /// </summary>
        public void ClearCache()
        {
            // The null check covers evaluators without a cache, such as ConstantEvaluator.
            m_ConditionValues?.Clear();
        }
        /// <summary>
        /// Evaluates a condition text to true or false without using the cache.
        /// </summary>
        public bool Formelauswerten(string formel)
        {
            string s2 = StripComment(formel);
            // An empty condition, or one that is only a comment, counts as fulfilled.
            if (string.IsNullOrEmpty(s2)) return true;
            // The upper-case copy only serves to find OR and AND regardless of case; the positions
            // found cut the original text, whose case is kept for evaluation.
            string s = s2.ToUpperInvariant();
            int i;
            // OR is split before AND, so AND binds tighter, and both short-circuit: "A=1 or B=2
            // and C=3" is A=1 || (B=2 && C=3). Word boundaries are required, so a name such as
            // ORDER is not split.
            if ((i = FindOuterWord(ORchars, s)) >= 0)
                return Formelauswerten(s2.Substring(0, i)) || Formelauswerten(s2.Substring(i + 2));
            // Only the first outer AND is split here; the right part is evaluated again and splits
            // at its next AND.
            if ((i = FindOuterWord(ANDchars, s)) >= 0)
                return Formelauswerten(s2.Substring(0, i)) && Formelauswerten(s2.Substring(i + 3));
            else if (s[0] == '(' && FindClosingBracket(s2, 0) == s.Length - 1)
            {
                // Brackets around the whole condition are removed and the inside is evaluated anew.
                return Formelauswerten(s2.Substring(1, s2.Length - 2));
            }
            else if (s2[0] == '!')
                return !Formelauswerten(s2.Substring(1));
            // What remains is one comparison or a bare boolean.
            return Abschnittauswerten(s2);
        }

        /// <summary>
        /// Indexed by character code from 0 to 127; IsLetterOrDigit reads it only for codes up to
        /// 'z'.
        /// </summary>
        private static readonly bool[] IS_DIGIT_OR_LETTER = new bool[]
            { // Sonderzeichen
                false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, // 0-15
                false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, // 16-31
                false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, // 32-47
                // Zahlen
                true,  true,  true,  true,  true,  true,  true,  true,  true,  true, false, false, false, false, false, false, // 48-63
                // Großbuchstaben und '_'
                false, true,  true,  true, true,  true, true,  true, true,  true,  true,  true,  true,  true,  true, true, // 64-79
                true,  true,  true,  true, true,  true, true,  true, true,  true,  true, false, false, false, false, true, // 80-95
                // Kleinbuchstaben
                false, true,  true,  true, true,  true, true,  true,  true, true,  true,  true,  true,  true,  true,  true, // 96-111
                true,  true,  true,  true, true,  true,  true,  true,  true, true,  true, false, false, false, false, false  // 112-127
            };
        /// <summary>
        /// Upper case, because Formelauswerten searches an upper-cased copy of the condition.
        /// </summary>
        private static readonly char[] ANDchars = new char[] { 'A', 'N', 'D' };
        private static readonly char[] ORchars = new char[] { 'O', 'R' };
        /// <summary>
        /// Fügt die als Schlüssel=Wert;... angegebenen Werte der Hashtabelle hinzu oder überschreibt sie.
        /// </summary>
        /// <param name="ht">Hashtabelle, welche die Variablen mit Werten an die Formel liefert.</param>
        /// <param name="values">Werte in der Form Schlüssel=Wert, durch ';' getrennt.</param>
        public static void AddValuesToHash(Hashtable ht, string values)
        {
            // Existing keys are overwritten and values are stored as text, so comparing them with
            // numbers falls back to the padded text comparison in Abschnittauswerten.
            foreach (Match m in SKeyValueRegex.Matches(values))
            {
                ht[m.Groups["Key"].Value] = m.Groups["Value"].Value;
            }
        }
        /// <summary>
        /// Each entry runs from the start or a ';' up to the next ';' or the end, and the key is
        /// everything before the first '='; "A=1;B=" gives A → "1" and B → "", and keys are not
        /// trimmed, so "A=1; B=2" stores the key " B".
        /// </summary>
        private static readonly Regex SKeyValueRegex = new Regex("(?:^|;)(?<Key>[^=]+)=(?<Value>[^;]*)(?=;|$)", RegexOptions.Compiled);
    }
}
