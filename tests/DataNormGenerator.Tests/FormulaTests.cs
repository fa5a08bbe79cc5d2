/*
 * Checks how FormelEvaluator computes numbers, texts and conditions over a Hashtable of symbol
 * values, how its static helpers rewrite formula text, and how FunctionInfo describes parameter
 * counts, labels and help. Most evaluation cases build a fresh evaluator over Table(), so no case
 * sees values another one changed; the caching test instead changes its own table between calls.
 * The two FunctionInfo fields model functions with a repeatable parameter pair, and Fi lets the
 * parameter tests reach them by name next to the built-in functions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DalroTo.Common;
using DalroTo.Sales;
using Xunit;

namespace DataNormGenerator.Tests
{
    /// <summary>
    /// Formula evaluation, formula rewriting and function descriptions (FormelEvaluator,
    /// Functions, Conversion, FunctionInfo, ParamInfo).
    /// </summary>
    public class FormulaTests
    {
        /// <summary>
        /// Help texts in the expectations are built with this line break, so the tests expect
        /// BuildParamHelp to separate its lines with Environment.NewLine.
        /// </summary>
        private static readonly string NL = Environment.NewLine;

        /// <summary>
        /// Its Name is hidden by Box.Name; X.Name evaluating to "Box" shows that a member path
        /// reads the member declared on Box, not the base one.
        /// </summary>
        public class BoxBase
        {
            public string Name => "Basis";
        }

        /// <summary>Object in the value table, read through member and index paths.</summary>
        public class Box : BoxBase
        {
            public new string Name => "Box";
            public int Laenge => 5;
            /// <summary>
            /// A field rather than a property, so X.Werte[I+1] shows that paths reach fields and
            /// index into arrays: with I = 1 it reads Werte[2], which is 30.
            /// </summary>
            public int[] Werte = { 10, 20, 30 };
            /// <summary>
            /// Three indexers told apart by argument count and type: X[0] takes the int one,
            /// X[Farbe] the string one with the unquoted name passed as text, and X[1;2] the
            /// two-int one, 1 * 10 + 2 = 12.
            /// </summary>
            public string this[string key] => "name:" + key;
            public string this[int index] => "pos:" + index;
            public int this[int a, int b] => a * 10 + b;
        }

        /// <summary>
        /// A new table per call, mixing ints, a numeric string, a text code, a float, a double, a
        /// bool and an object, so comparisons across types can be checked; A = 1 and B = 2 drive
        /// most arithmetic expectations.
        /// </summary>
        private static Hashtable Table() => new Hashtable
        {
            ["A"] = 1, ["B"] = 2, ["I"] = 1, ["S"] = "7", ["T"] = "A0A0", ["F"] = 2.5f, ["D"] = 10.0,
            ["BOOL"] = true, ["ORDER"] = 1, ["BAND"] = 2, ["X"] = new Box()
        };

        // A test function with one required, a repeatable pair and one optional parameter
        // (loop at 1..2, length 4), and one with only the repeatable pair.
        private static readonly FunctionInfo s_F = new FunctionInfo("F", "", p => null, new[]
        {
            new ParamInfo("A", "A"), new ParamInfo("X", "X{0}", ParamUsage.InLoop),
            new ParamInfo("Y", "Y{0}", ParamUsage.InLoop), new ParamInfo("O", "O{0}", ParamUsage.Optional)
        }, typeof(double));

        /// <summary>
        /// Like s_F but without the optional parameter, so a valid count is A plus whole X/Y pairs:
        /// 3 and 5 pass, 4 leaves half a pair and fails.
        /// </summary>
        private static readonly FunctionInfo s_G = new FunctionInfo("G", "", p => null, new[]
        {
            new ParamInfo("A", "A"), new ParamInfo("X", "X{0}", ParamUsage.InLoop), new ParamInfo("Y", "Y{0}", ParamUsage.InLoop)
        }, typeof(double));

        /// <summary>
        /// Returns the two local test functions for "F" and "G" and asks the library's Functions
        /// table for any other name.
        /// </summary>
        private static FunctionInfo Fi(string name) => name == "F" ? s_F : name == "G" ? s_G : Functions.Function(name);

        #region Jobs

        [Fact]
        public void EvaluatesValuesTextsAndConditionsOverATable()
        {
            var fe = new FormelEvaluator(new Hashtable { ["A"] = 2, ["B"] = 3 });
            // With A = 2 and B = 3, * binds before +: 2 + 3 * 2 = 8.
            Assert.Equal(8, fe.ParseRealValue("A+B*2"));
            // & joins texts and numbers into one string.
            Assert.Equal("Maß 2x3", fe.ParseValue("\"Maß \"&A&\"x\"&B"));
            // The part after -- is a comment and is dropped before A<B and not B=2 is evaluated.
            Assert.True(fe.Formelauswerten("A<B and !(B=2) -- Bedingung"));
        }

        [Fact]
        public void RewritesSymbolsAndVariantValues()
        {
            const string f = "STEINBILD=\"A0A0\" and B>2 -- alt";
            // Symbols come back in order of first use; the quoted value and the comment add
            // nothing.
            Assert.Equal(new[] { "STEINBILD", "B" }, FormelEvaluator.GetUsedSymbols(f));
            // The calls run inside out: the comment is cut first, then B becomes BREITE, then the
            // value compared with STEINBILD changes.
            string g = FormelEvaluator.ChangeVariant(FormelEvaluator.ChangeSymbol(FormelEvaluator.StripComment(f), "B", "BREITE"), "STEINBILD", "A0A0", "0010");
            Assert.Equal("STEINBILD=\"0010\" and BREITE>2", g);
        }

        [Fact]
        public void DescribesTheParametersOfAFunction()
        {
            FunctionInfo fi = Functions.Function("RUNDEN");
            // RUNDEN takes one or two parameters, so 3 fails; the optional second one is the one
            // shown in brackets in the help.
            Assert.True(fi.IsValidCount(1));
            Assert.False(fi.IsValidCount(3));
            Assert.Equal("Anzahl der Nachkommastellen", fi.ParamComment(1, 2));
            Assert.Equal("Wert" + NL + "[Anzahl der Nachkommastellen]", fi.BuildParamHelp());
        }

        #endregion

        #region Auswertung

        /// <summary>
        /// The rows fix the operator rules: 10-2-3 = 5 and 2^3^2 = 64 show left-to-right grouping,
        /// (2^3)^2; 7/2 = 3 is integer division while 7/2.0 is 3.5; ^ gives a double even for ints;
        /// a comma is a decimal point, 3,5*2 = 7.0. Assert.Equal on object also compares the boxed
        /// type, so an int result must stay int.
        /// </summary>
        [Theory]
        [InlineData("2+3*4", 14)]
        [InlineData("10-2-3", 5)]
        [InlineData("(2+3)*4", 20)]
        [InlineData("2*3^2", 18.0)]
        [InlineData("2^3^2", 64.0)]
        [InlineData("7/2", 3)]
        [InlineData("7/2.0", 3.5)]
        [InlineData("7%3", 1)]
        [InlineData("-5+3", -2)]
        [InlineData("1E-5*2", 2E-05)]
        [InlineData("3,5*2", 7.0)]
        [InlineData("A+B -- Kommentar", 3)]
        public void ParseRealValue_ArithmeticPrecedenceAndTypes(string formula, object expected)
        {
            Assert.Equal(expected, new FormelEvaluator(Table()).ParseRealValue(formula));
        }

        /// <summary>
        /// "x"&amp;1+2 gives x3, so + binds before &amp;; ; and &amp; inside quotes stay text; \"
        /// and \n are escapes; a minus before a text starting with '-' yields it without that sign;
        /// an unknown symbol evaluates to its own name.
        /// </summary>
        [Theory]
        [InlineData("\"a\"&\"b\"", "ab")]
        [InlineData("A&\"-\"&B", "1-2")]
        [InlineData("\"x\"&1+2", "x3")]
        [InlineData("\"x;y\"&\"&\"", "x;y&")]
        [InlineData("\"a\\\"b\\n\"", "a\"b\n")]
        [InlineData("-\"-x\"", "x")]
        [InlineData("UNBEKANNT", "UNBEKANNT")]
        public void ParseValue_ConcatenationLiteralsAndDefault(string formula, string expected)
        {
            Assert.Equal(expected, new FormelEvaluator(Table()).ParseValue(formula));
        }

        /// <summary>
        /// "A=1 or B=3 and A=2" is only true if and binds before or; "Or" shows keywords ignore
        /// case; S&lt;10 and D&gt;"7" are only true when the numeric string and number compare as
        /// numbers ("7" &lt; "10" fails as text); T=A0A0 compares an unquoted value as text;
        /// A&amp;B="12" joins before comparing; a comment alone counts as true.
        /// </summary>
        [Theory]
        [InlineData("A=1", true)]
        [InlineData("A<>1", false)]
        [InlineData("A<2 and B>=2", true)]
        [InlineData("A<=0 or B>2", false)]
        [InlineData("A=1 or B=3 and A=2", true)]
        [InlineData("A=2 Or B=2", true)]
        [InlineData("!(A=1)", false)]
        [InlineData("!(A=1 and B=3)", true)]
        [InlineData("ORDER=1 and BAND=2", true)]
        [InlineData("S<10", true)]
        [InlineData("D>\"7\"", true)]
        [InlineData("T=A0A0", true)]
        [InlineData("T=\"A0A1\"", false)]
        [InlineData("F<D", true)]
        [InlineData("D<F", false)]
        [InlineData("UNBEKANNT=5", true)]
        [InlineData("A>X.WERT", true)]
        [InlineData("BOOL", true)]
        [InlineData("FALSE", false)]
        [InlineData("A&B=\"12\"", true)]
        [InlineData("MAX(A;B)+1=3", true)]
        [InlineData("-- nur Kommentar", true)]
        [InlineData("(A+2)=(B+1)", true)]
        public void Formelauswerten_ComparisonsAndLogic(string formula, bool expected)
        {
            Assert.Equal(expected, new FormelEvaluator(Table()).Formelauswerten(formula));
        }

        [Fact]
        public void Formelauswerten_ProductConditionIsCachedUntilClearCache()
        {
            var ht = new Hashtable { ["A"] = 1 };
            var fe = new FormelEvaluator(ht);
            // A ProductCondition's result is kept by the evaluator after its first evaluation.
            var condition = new ProductCondition { Formula = "A=1" };
            Assert.True(fe.Formelauswerten(condition));
            ht["A"] = 2;
            // Still true although A is now 2, since the stored result is returned.
            Assert.True(fe.Formelauswerten(condition));
            // A plain formula string is not cached and sees A = 2.
            Assert.False(fe.Formelauswerten(condition.Formula));
            // Drops the stored results, so the next evaluation of the condition reads the table
            // again.
            fe.ClearCache();
            Assert.False(fe.Formelauswerten(condition));
            // a copy has a cache of its own
            var copy = new FormelEvaluator(fe);
            Assert.False(copy.Formelauswerten(condition));
            // The copy stored false on its first call, so setting A back to 1 through its
            // Hashtable does not change its answer either.
            copy.Hashtable["A"] = 1;
            Assert.False(copy.Formelauswerten(condition));
        }

        [Fact]
        public void ParseRealValue_ArraysAndMemberAndIndexPaths()
        {
            var fe = new FormelEvaluator(Table());
            // A braced list becomes a typed array, int[] or string[], and an index after the
            // braces is zero-based: {1;2}[1] is 2.
            Assert.Equal(new[] { 1, 2, 3 }, fe.ParseRealValue("{1;2;3}"));
            Assert.Equal(new[] { "a", "b" }, fe.ParseRealValue("{\"a\";\"b\"}"));
            Assert.Equal(2, fe.ParseRealValue("{1;2}[1]"));
            // X.Laenge is 5, times 2 gives 10.
            Assert.Equal(10, fe.ParseRealValue("X.Laenge*2"));
            Assert.Equal("Box", fe.ParseRealValue("X.Name"));
            Assert.Equal(30, fe.ParseRealValue("X.Werte[I+1]"));
            Assert.Equal(12, fe.ParseRealValue("X[1;2]"));
            Assert.Equal("pos:0", fe.ParseRealValue("X[0]"));
            Assert.Equal("name:Farbe", fe.ParseRealValue("X[Farbe]"));
            // Unresolved paths: the formula text, or NaN for ".WERT".
            Assert.Equal("X.Fehlt", fe.ParseRealValue("X.Fehlt"));
            Assert.Equal(double.NaN, fe.ParseRealValue("X.WERT"));
        }

        /// <summary>
        /// MIN and MAX keep int when all arguments are int and give a decimal result when one is;
        /// RUNDEN rounds midpoints away from zero, 2,5 to 3.0 and -1,25 to -1.3; the nearest double
        /// to 1,005 lies just below it, so the expected 1.01 means RUNDEN does more than round that
        /// double directly.
        /// </summary>
        [Theory]
        [InlineData("MIN(3;5)", 3)]
        [InlineData("MIN(2,5;3)", 2.5)]
        [InlineData("MAX(1;7;3)", 7)]
        [InlineData("ABS(-4)", 4)]
        [InlineData("ABS(-2,5)", 2.5)]
        [InlineData("RUNDEN(2,5)", 3.0)]
        [InlineData("RUNDEN(-1,25;1)", -1.3)]
        [InlineData("RUNDEN(1,005;2)", 1.01)]
        [InlineData("MIN(A;B)+1", 2)]
        public void ParseRealValue_Functions(string formula, object expected)
        {
            Assert.Equal(expected, new FormelEvaluator(Table()).ParseRealValue(formula));
        }

        [Fact]
        public void ExecuteFunction_HandlesUnknownFunctionsOnly()
        {
            var fe = new FormelEvaluator(Table());
            // With no ExecuteFunction handler an unknown function name throws
            // NotImplementedException.
            Assert.Throws<NotImplementedException>(() => fe.ParseRealValue("ZUSATZ(1)"));
            var names = new List<string>();
            // The handler receives the name and the already evaluated parameters (A+1 arrives as
            // 2) and sets Result, which becomes the value of the formula.
            fe.ExecuteFunction += (s, e) =>
            {
                names.Add(e.Name);
                e.Result = e.Name + ":" + string.Join(",", e.Parameters);
            };
            Assert.Equal("ZUSATZ:2,x", fe.ParseRealValue("ZUSATZ(A+1;\"x\")"));
            Assert.Equal(3, fe.ParseRealValue("MIN(3;5)"));
            // MIN is built in and never reaches the handler, so only ZUSATZ was recorded.
            Assert.Equal(new[] { "ZUSATZ" }, names);
        }

        [Fact]
        public void Evaluation_ErrorPaths()
        {
            var fe = new FormelEvaluator(Table());
            // Multiplying by a text fails with a FormatException whose message carries the
            // evaluator's own context text.
            var fex = Assert.Throws<FormatException>(() => fe.ParseRealValue("2*\"abc\""));
            Assert.Contains("Beim Auswerten der Formel", fex.Message);
            // Int by int division by zero throws as in C#, while 1/0.0 follows double rules and
            // gives positive infinity.
            Assert.Throws<DivideByZeroException>(() => fe.ParseRealValue("1/0"));
            Assert.Equal(double.PositiveInfinity, fe.ParseRealValue("1/0.0"));
            // A condition whose value is a number is rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() => fe.Formelauswerten("A"));
        }

        #endregion

        #region Umschreiben

        /// <summary>
        /// B.WERT stays whole while x.foo shrinks to x; TRUE, called function names, text in quotes
        /// and the comment are skipped; a repeated name appears once.
        /// </summary>
        [Theory]
        [InlineData("A+B.WERT*MIN(C;2)&\"xyz D\" -- E", new[] { "A", "B.WERT", "C" })]
        [InlineData("x.foo=TRUE", new[] { "x" })]
        [InlineData("A=1 or A<>B", new[] { "A", "B" })]
        public void GetUsedSymbols_NamesOutsideStringsCommentsAndCalls(string formula, string[] expected)
        {
            Assert.Equal(expected, FormelEvaluator.GetUsedSymbols(formula));
        }

        [Fact]
        public void AddUsedSymbolsAndFunctions_GatherIntoOneList()
        {
            var symbols = new List<string> { "C", "TRUE" };
            // C is already present and not added again; the expected result also shows that TRUE
            // is not kept in the list.
            FormelEvaluator.AddUsedSymbols(symbols, "C+D");
            Assert.Equal(new[] { "C", "D" }, symbols);
            // Function names come once each, in order of first call and in their written case; the
            // member call X.Foo(1) and ABS in the comment are not counted.
            Assert.Equal(new[] { "MIN", "MAX", "ZUSATZ", "größe" },
                FormelEvaluator.GetUsedFunctions("MIN(A;MAX(B;2))+X.Foo(1)&ZUSATZ(\"y\")+MIN(1)*größe(2) -- ABS(3)"));
        }

        [Fact]
        public void GetBaseSymbols_DropsMemberAndLengthSuffix()
        {
            // X.WERT and X.ART collapse into one X, a trailing m is dropped from Bm and LAENGEm,
            // and lm leaves no entry.
            Assert.Equal(new[] { "X", "B", "LAENGE", "Y" },
                FormelEvaluator.GetBaseSymbols(new List<string> { "X.WERT", "X.ART", "Bm", "LAENGEm", "lm", "Y" }));
        }

        /// <summary>
        /// -- inside quotes is text; 5--3 is cut to 5, so a double minus is always a comment start
        /// outside strings; the rest is trimmed.
        /// </summary>
        [Theory]
        [InlineData("A=\"x--y\" -- note", "A=\"x--y\"")]
        [InlineData("5--3", "5")]
        [InlineData("\"--\"--x", "\"--\"")]
        [InlineData("  A=1  ", "A=1")]
        public void StripComment_CutsAtFirstDoubleMinusOutsideStrings(string formula, string expected)
        {
            Assert.Equal(expected, FormelEvaluator.StripComment(formula));
        }

        [Fact]
        public void ChangeSymbolAndVariant_ReplaceOnlyWholeNamesAndValues()
        {
            // Only whole names change: AB, BA and the call A(1) stay, while A.WERT and the
            // argument in MIN(A) follow the rename.
            Assert.Equal("B+AB*BA-B.WERT&MIN(B)&A(1)", FormelEvaluator.ChangeSymbol("A+AB*BA-A.WERT&MIN(A)&A(1)", "A", "B"));
            // Only values compared with S change, quoted or not and with any operator, and only
            // whole values: T, XS and A0A01 stay.
            Assert.Equal("S=\"B1\" or S<>B1 or S>=B1 or T=\"A0\" or XS=A0 or S=\"A0A01\"",
                FormelEvaluator.ChangeVariant("S=\"A0\" or S<>A0 or S>=A0 or T=\"A0\" or XS=A0 or S=\"A0A01\"", "S", "A0", "B1"));
            // An empty formula is refused with ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => FormelEvaluator.ChangeSymbol("", "A", "B"));
        }

        /// <summary>
        /// Values compared with S whose length is oldLength are padded with '_' up to newLength or
        /// lose trailing '_' when shrinking; ABCD has no underscores to lose and ABC has another
        /// length, so both stay.
        /// </summary>
        [Theory]
        [InlineData("S=AB and S<>\"CD\" and T=EF", 2, 4, "S=AB__ and S<>\"CD__\" and T=EF")]
        [InlineData("S=AB__ and (S<>\"CD__\") and S=ABCD", 4, 2, "S=AB and (S<>\"CD\") and S=ABCD")]
        [InlineData("S=ABC", 2, 4, "S=ABC")]
        [InlineData("S=AB", 2, 2, "S=AB")]
        public void ChangeVariantLength_PadsOrCutsUnderscores(string source, int oldLength, int newLength, string expected)
        {
            Assert.Equal(expected, FormelEvaluator.ChangeVariantLength(source, "S", oldLength, newLength));
        }

        /// <summary>
        /// The same rule per comma-separated entry: CDEF keeps its letters, ABC already has length
        /// 3 and stays, CD becomes CD_.
        /// </summary>
        [Theory]
        [InlineData("AB__,CD__", 4, 2, "AB,CD")]
        [InlineData("AB,CD", 2, 4, "AB__,CD__")]
        [InlineData("AB__,CDEF", 4, 2, "AB,CDEF")]
        [InlineData("ABC,CD", 2, 3, "ABC,CD_")]
        public void ChangeValuesLength_AdjustsEachListEntry(string values, int oldLength, int newLength, string expected)
        {
            Assert.Equal(expected, FormelEvaluator.ChangeValuesLength(values, oldLength, newLength));
        }

        /// <summary>
        /// The value is cut at splitpos, the head compared with S and the tail with T; = becomes
        /// AND, &lt;&gt; a bracketed OR, and an ordering compares S first and T only on equal S:
        /// S&lt;="0010" becomes S&lt;"00" OR S="00" AND T&lt;="10". Quoting is kept and XS is
        /// untouched.
        /// </summary>
        [Theory]
        [InlineData("S=\"0010\"", 2, "S=\"00\" AND T=\"10\"")]
        [InlineData("S<>\"0010\"", 2, "(S<>\"00\" OR T<>\"10\")")]
        [InlineData("S<=\"0010\"", 2, "(S<\"00\" OR S=\"00\" AND T<=\"10\")")]
        [InlineData("(S>0010)", 2, "((S>00 OR S=00 AND T>10))")]
        [InlineData("S=ABCD and XS=ABCD", 1, "S=A AND T=BCD and XS=ABCD")]
        public void SplitVariant_RewritesComparisonsIntoTwoSymbols(string source, int splitpos, string expected)
        {
            Assert.Equal(expected, FormelEvaluator.SplitVariant(source, "S", "T", 4, splitpos));
        }

        [Theory]
        [InlineData("=")]
        [InlineData("<>")]
        [InlineData("<")]
        [InlineData("<=")]
        [InlineData(">")]
        [InlineData(">=")]
        public void SplitVariant_KeepsTheResultOfTheCondition(string op)
        {
            // For each operator, five values below, at and above 0110 must give the same result
            // for the whole condition over S as for the split one over S and T built from the
            // first two and last two characters.
            string split = FormelEvaluator.SplitVariant("S" + op + "\"0110\"", "S", "T", 4, 2);
            foreach (string value in new[] { "0005", "0109", "0110", "0111", "0200" })
            {
                bool whole = new FormelEvaluator(new Hashtable { ["S"] = value }).Formelauswerten("S" + op + "\"0110\"");
                var parts = new FormelEvaluator(new Hashtable { ["S"] = value.Substring(0, 2), ["T"] = value.Substring(2) });
                Assert.True(whole == parts.Formelauswerten(split), value + " " + split);
            }
        }

        [Fact]
        public void SplitVariant_RejectsInvalidArguments()
        {
            // A null formula, a length of 5 and a split position of 4 with length 4 are refused,
            // as is splitting into the same symbol.
            Assert.Throws<ArgumentNullException>(() => FormelEvaluator.SplitVariant(null, "S", "T", 4, 2));
            Assert.Throws<ArgumentOutOfRangeException>(() => FormelEvaluator.SplitVariant("S=1", "S", "T", 5, 2));
            Assert.Throws<ArgumentOutOfRangeException>(() => FormelEvaluator.SplitVariant("S=1", "S", "T", 4, 4));
            Assert.Throws<ArgumentException>(() => FormelEvaluator.SplitVariant("S=1", "S", "S", 4, 2));
        }

        /// <summary>
        /// ConvertToExcel turns infix and/or/! into nested UND/ODER/NICHT calls joined by "; ",
        /// with and grouped before or; ConvertFromExcel brackets each call, so the round trip
        /// changes the text but not the grouping; words inside strings are left alone.
        /// </summary>
        [Theory]
        [InlineData("a=1 or b=2 and !(c=3)", "ODER(a=1; UND(b=2; NICHT(c=3)))", "(a=1 or (b=2 and !(c=3)))")]
        [InlineData("(a=1 or b=2) and c=3", "UND(ODER(a=1; b=2); c=3)", "((a=1 or b=2) and c=3)")]
        [InlineData("x=\"a or b\"", "x=\"a or b\"", "x=\"a or b\"")]
        public void ConvertToAndFromExcel(string formula, string excel, string back)
        {
            Assert.Equal(excel, FormelEvaluator.ConvertToExcel(formula));
            Assert.Equal(back, FormelEvaluator.ConvertFromExcel(excel));
        }

        /// <summary>
        /// Splits on the given character only at top level, not inside parentheses, braces or
        /// quotes and not after a backslash, which stays in the part; the minus of 1E-5 is no split
        /// point; a trailing separator gives an empty last part and an empty input no parts.
        /// </summary>
        [Theory]
        [InlineData("f(a;b);\"x;y\";c\\;d", ';', new[] { "f(a;b)", "\"x;y\"", "c\\;d" })]
        [InlineData("a;", ';', new[] { "a", "" })]
        [InlineData("", ';', new string[0])]
        [InlineData("1E-5-2", '-', new[] { "1E-5", "2" })]
        [InlineData("a,{b,c}", ',', new[] { "a", "{b,c}" })]
        public void MySplit_SplitsOnlyOutsideBracketsAndStrings(string values, char split, string[] expected)
        {
            Assert.Equal(expected, FormelEvaluator.MySplit(values, split));
        }

        [Fact]
        public void MySplit_RejectsUnbalancedBrackets()
        {
            // A closing bracket of the wrong kind or with no opening one is rejected with
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => FormelEvaluator.MySplit("(a];b"));
            Assert.Throws<ArgumentException>(() => FormelEvaluator.MySplit("a);b"));
        }

        [Fact]
        public void BuildHashFromStringAndAddValuesToHash()
        {
            // Entries split at ';' and each at its first '=' only, so C gets "x=y" and B an empty
            // string.
            Hashtable ht = FormelEvaluator.BuildHashFromString("A=1;B=;C=x=y");
            Assert.Equal(3, ht.Count);
            Assert.Equal("1", ht["A"]);
            Assert.Equal("", ht["B"]);
            Assert.Equal("x=y", ht["C"]);
            // A repeated key is rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() => FormelEvaluator.BuildHashFromString("A=1;A=2"));
            // AddValuesToHash overwrites A and adds D, leaving 4 entries.
            FormelEvaluator.AddValuesToHash(ht, "A=2;D=4");
            Assert.Equal("2", ht["A"]);
            Assert.Equal("4", ht["D"]);
            Assert.Equal(4, ht.Count);
        }

        #endregion

        #region Funktionsbeschreibungen

        /// <summary>
        /// MIN needs at least one value and ABS exactly one; F needs A plus at least one X/Y pair,
        /// so 2 is too few; G with 4 has half a pair.
        /// </summary>
        [Theory]
        [InlineData("MIN", 0, false)]
        [InlineData("MIN", 1, true)]
        [InlineData("MIN", 4, true)]
        [InlineData("ABS", 1, true)]
        [InlineData("ABS", 2, false)]
        [InlineData("RUNDEN", 2, true)]
        [InlineData("F", 2, false)]
        [InlineData("F", 3, true)]
        [InlineData("F", 6, true)]
        [InlineData("G", 3, true)]
        [InlineData("G", 4, false)]
        [InlineData("G", 5, true)]
        public void IsValidCount(string function, int count, bool expected)
        {
            Assert.Equal(expected, Fi(function).IsValidCount(count));
        }

        /// <summary>
        /// Maps a position in a call of total arguments onto its declared parameter: G with 5
        /// arguments reads A X1 Y1 X2 Y2, so position 3 (X2) gives 1 and 4 (Y2) gives 2; with 7,
        /// position 5 is X3 and gives 1; all of MIN's values map to 0.
        /// </summary>
        [Theory]
        [InlineData("MIN", 3, 5, 0)]
        [InlineData("G", 0, 3, 0)]
        [InlineData("G", 3, 5, 1)]
        [InlineData("G", 4, 5, 2)]
        [InlineData("G", 5, 7, 1)]
        [InlineData("F", 4, 6, 2)]
        public void ParamIndex_MapsRepetitionsOntoTheLoopGroup(string function, int index, int total, int expected)
        {
            Assert.Equal(expected, Fi(function).ParamIndex(index, total));
        }

        /// <summary>
        /// Repeated parameters get their repetition number, MIN's position 2 being "Wert 3"; where
        /// the position can be read two ways, both labels are offered on separate lines joined by
        /// "oder".
        /// </summary>
        [Theory]
        [InlineData("MIN", 2, 3, "Wert 3")]
        [InlineData("RUNDEN", 1, 2, "Anzahl der Nachkommastellen")]
        [InlineData("F", 4, 6, "Y2")]
        [InlineData("F", 3, 6, "O1")]
        [InlineData("F", 3, 3, "O1\r\noder\r\nX2")]
        public void ParamComment_NumbersRepetitionsAndOffersAlternatives(string function, int index, int total, string expected)
        {
            Assert.Equal(expected, Fi(function).ParamComment(index, total));
        }

        [Fact]
        public void ParamIndexAndComment_RejectInvalidArguments()
        {
            // G has no valid layout with 4 arguments, and position 5 of 5 lies past the end.
            Assert.Throws<ArgumentOutOfRangeException>(() => s_G.ParamIndex(0, 4));
            Assert.Throws<ArgumentOutOfRangeException>(() => s_G.ParamIndex(5, 5));
            Assert.Throws<ArgumentOutOfRangeException>(() => s_G.IsValidCount(-1));
            Assert.Throws<ArgumentOutOfRangeException>(() => Functions.Function("ABS").ParamComment(1, 1));
            Assert.Throws<ArgumentOutOfRangeException>(() => Functions.Function("MIN").ParamComment(-1, 1));
        }

        [Fact]
        public void BuildParamHelp_GroupsByUsage()
        {
            // The help has a line of required names, the loop group in parentheses with n and +,
            // and a last line; MIN has no required parameter, so its help starts with the line
            // break.
            Assert.Equal(NL + "(Wert n)+" + NL, Functions.Function("MIN").BuildParamHelp());
            Assert.Equal("A" + NL + "(Xn, Yn)+" + NL, s_G.BuildParamHelp());
            Assert.Equal("Wert[OUT]: ", FunctionInfo.AddOutParameter(Functions.Function("ABS")).BuildParamHelp());
        }

        [Fact]
        public void AddOutParameter_TurnsTheReturnValueIntoATrailingOutParameter()
        {
            FunctionInfo min = Functions.Function("MIN");
            FunctionInfo wop = FunctionInfo.AddOutParameter(min);
            // The new description gets the suffix WOP and keeps the same delegate.
            Assert.Equal("MINWOP", wop.Name);
            Assert.Same(min.Function, wop.Function);
            // The return type becomes string and the old return type, double, moves onto the
            // trailing Out parameter.
            Assert.Equal(typeof(string), wop.ReturnType);
            ParamInfo r2 = wop.Parameter[wop.Parameter.Length - 1];
            Assert.Equal(ParamUsage.Out, r2.Usage);
            Assert.Equal(typeof(double), r2.Type);
            Assert.Equal(1, wop.OutFirst);
            // A call now needs its values plus the out parameter, so 1 fails and 3 (two values and
            // the out) passes.
            Assert.False(wop.IsValidCount(1));
            Assert.True(wop.IsValidCount(3));
        }

        #endregion
    }
}
