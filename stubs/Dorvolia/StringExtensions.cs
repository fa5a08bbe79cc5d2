// Stand-in for the maker's business-object framework (Dorvolia.dll): string helpers.
namespace Dorvolia.Common
{
    public static class StringExtensions
    {
        /// <summary>
        /// How often the character occurs: "A,B,C".Count(',') gives 2.
        /// </summary>
        public static int Count(this string text, char c)
        {
            int count = 0;
            foreach (char ch in text)
            {
                if (ch == c) count++;
            }
            return count;
        }
    }
}
