/*
 * Finds the span of a formula name (letters, digits, '$', '_') around a position, with both Left
 * and Right inclusive, and extracts it from the formula text.
 */
namespace DalroTo.Common
{
    public class StringRange
    {
        public readonly int Left;
        public readonly int Right;

        public static bool IsFormulaNameChar(char c)
        {
            return char.IsLetterOrDigit(c) || ("$_".IndexOf(c) >= 0);
        }

        /// <summary>
        /// If the character at index is not a name character, the range is just that character.
        /// Example: in "A1+B2", index 4 gives 3..4 ("B2") and index 2 gives 2..2 ("+").
        /// </summary>
        public StringRange(string formula, int index)
        {
            int l = index;
            int r = index;
            if (IsFormulaNameChar(formula[index]))
            {
                while ((l > 0) && (IsFormulaNameChar(formula[l - 1])))
                    l--;
                while ((r < formula.Length - 1) && (IsFormulaNameChar(formula[r + 1])))
                    r++;
            }
            Left = l;
            Right = r;
        }

        public StringRange(int left, int right)
        {
            Left = left;
            Right = right;
        }

        /// <summary>
        /// Right is inclusive, hence the added 1 in the length.
        /// </summary>
        public string Substring(string formula)
        {
            return formula.Substring(Left, 1 + Right - Left);
        }
    }
}
