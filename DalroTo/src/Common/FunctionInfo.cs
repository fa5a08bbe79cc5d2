/*
 * Describes one callable function: its name, help comment, delegate, ordered parameter list and
 * return type. The constructor checks the parameter list once and records where the repeatable,
 * optional and output groups start and how large they are. IsValidCount, ParamIndex and
 * ParamComment use those figures to map a call's actual argument count and positions back onto the
 * declared parameters. BuildParamHelp renders the same groups as a help string.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace DalroTo.Common
{
    /// <summary>
    /// Informationen zu einer Funktion
    /// </summary>
    public class FunctionInfo
    {
        /// <summary>
        /// AddOutParameter appends this suffix to the name. A name ending in it is also exempt from
        /// the parameter order check in the constructor.
        /// </summary>
        public const string SUFFIX_FOR_FUNCTION_WITH_OUT_PARAMETER = "WOP";

        #region Private Felder

        private readonly string m_Name;
        private readonly string m_Comment;
        private readonly Function m_Function;
        private readonly ParamInfo[] m_Parameter;
        private readonly int m_LoopCount;
        private readonly int m_LoopFirst;
        private readonly int m_OptionalCount;
        private readonly int m_OptionalFirst;
        private readonly int m_OutCount;
        private readonly Type m_ReturnType;
        private readonly ParamChecker m_CheckParams;

        #endregion Private Felder

        #region Konstruktoren

        public FunctionInfo(string name, string comment, Function function, ParamInfo[] parameters, Type returntype)
            : this(name, comment, function, parameters, returntype, null)
        {
        }

        public FunctionInfo(string name, string comment, Function function, ParamInfo[] parameters, Type returntype, ParamChecker checkParams)
        {
            if (name == null)
                throw new ArgumentNullException("name", "Es wurde kein Name übergeben!");
            if (comment == null)
                throw new ArgumentNullException("comment", "Es wurde kein Kommentar übergeben!");
            if (function == null)
                throw new ArgumentNullException("function", "Es wurde keine Funktion übergeben!");
            m_Name = name;
            m_Comment = comment;
            m_Function = function;
            m_Parameter = parameters ?? new ParamInfo[] { };
            m_ReturnType = returntype;
            m_CheckParams = checkParams;
            // Usages must not decrease in the enum's underlying order from one parameter to the
            // next. Names starting with "VDI" or ending with the suffix skip this check.
            ParamUsage lastUsage = ParamUsage.In;
            m_OptionalCount = m_LoopCount = 0;
            m_OptionalFirst = m_LoopFirst = -1;
            for (int i = 0; i < m_Parameter.Length; i++)
            {
                ParamInfo p = m_Parameter[i];
                if ((lastUsage > p.Usage) && !name.StartsWith("VDI") && !name.EndsWith(SUFFIX_FOR_FUNCTION_WITH_OUT_PARAMETER))
                    throw new ArgumentException("Parameterverwendung in falscher Reihenfolge", nameof(parameters));
                switch (p.Usage)
                {
                    case ParamUsage.In:
                        break;

                    case ParamUsage.InLoop:
                        // The post-increment tests the old count, so LoopFirst is set only by the
                        // first InLoop parameter.
                        if (m_LoopCount++ == 0)
                            m_LoopFirst = i;
                        break;

                    case ParamUsage.Optional:
                        if (m_OptionalCount == 0)
                            m_OptionalFirst = i;
                        // With repeatable parameters present, the optional count must stay below
                        // the loop count; it throws once it reaches it. For example, two InLoop
                        // parameters allow at most one Optional.
                        if ((++m_OptionalCount == m_LoopCount) && (m_LoopCount > 0))
                            throw new ArgumentException("Es dürfen nur weniger optionale Parameter vorhanden sein, als wiederholbare Parameter!", nameof(parameters));
                        break;

                    case ParamUsage.Out:
                        m_OutCount++;
                        break;

                    default:
                        throw new ArgumentOutOfRangeException(nameof(parameters), string.Format("Der Parameter {0} hat eine unbekannte Verwendungsart", i));
                }
                lastUsage = p.Usage;
            }
            // For "VDI" names, the repeatable parameters are also counted as optional, which
            // lowers the required count used by IsValidCount.
            if (name.StartsWith("VDI"))
                m_OptionalCount += m_LoopCount;
        }

        /// <summary>
        /// Builds a copy whose extra last parameter "R2" is an Out parameter of the origin's return
        /// type; the copy's return type becomes string. The copy is created without a ParamChecker.
        /// </summary>
        public static FunctionInfo AddOutParameter(FunctionInfo origin)
        {
            return new FunctionInfo(
                origin.Name + SUFFIX_FOR_FUNCTION_WITH_OUT_PARAMETER,
                origin.Comment, origin.Function,
                new List<ParamInfo>(origin.Parameter) { new ParamInfo("R2", "", origin.ReturnType, ParamUsage.Out) }.ToArray(),
                typeof(string)
            );
        }

        #endregion Konstruktoren

        /// <summary>
        /// Does nothing when no checker was supplied.
        /// </summary>
        public void CheckParams(params object[] parameters)
        {
            m_CheckParams?.Invoke(parameters);
        }

        /// <summary>
        /// Out parameters are taken to be the last ones. For example, 4 parameters with 1 Out gives
        /// 3.
        /// </summary>
        public int OutFirst => (m_OutCount == 0) ? -1 : m_Parameter.Length - m_OutCount;

        public int OutCount => m_OutCount;

        public int OptionalFirst => m_OptionalFirst;

        public int OptionalCount => m_OptionalCount;

        public int LoopFirst => m_LoopFirst;

        public int LoopCount => m_LoopCount;

        public ParamInfo[] Parameter => m_Parameter;

        public Function Function => m_Function;

        public string Comment => m_Comment;

        public string Name => m_Name;

        public Type ReturnType => m_ReturnType;

        /// <summary>
        /// Subtracts the required count (length minus optional count); any surplus modulo the loop
        /// count must fit into the optional slots. Example: In, InLoop, InLoop, Optional gives
        /// required 3; counts 3, 4 and 5 are valid and 2 is not.
        /// </summary>
        public bool IsValidCount(int count)
        {
            if (count < 0)
                throw new ArgumentOutOfRangeException("count", "Die Anzahl darf nicht negativ sein!");
            count -= m_Parameter.Length - m_OptionalCount;
            if (count < 0)
                return false;
            if (m_LoopCount > 0)
                count %= m_LoopCount;
            return (count >= 0) && (count <= m_OptionalCount);
        }

        /// <summary>
        /// Validating total first keeps the loop below finite: without repeatable parameters a
        /// valid total never exceeds the parameter count. Indices past the list are stepped back by
        /// the loop count, so with 4 parameters and 2 repeatable ones, index 5 maps to 3.
        /// </summary>
        public int ParamIndex(int index, int total)
        {
            if (!IsValidCount(total))
                throw new ArgumentOutOfRangeException("total", string.Format("Die Funktion {0} erwartet nicht genau {1} Parameter!", m_Name, total));
            if (index < 0 || index >= total)
                throw new ArgumentOutOfRangeException("index", string.Format("Der Index muss von 0 bis {0} sein!", total - 1));
            while (index >= m_Parameter.Length)
                index -= m_LoopCount;
            return index;
        }

        public string ParamComment(int index, int total)
        {
            if (index < 0)
                throw new ArgumentOutOfRangeException("index", "Der Index darf nicht negativ sein!");
            if ((index >= m_Parameter.Length) && (m_LoopCount == 0))
                throw new ArgumentOutOfRangeException("index", string.Format("Die Funktion {0} erwartet maximal {1} Parameter!", m_Name, m_Parameter.Length));
            if (m_Parameter.Length == 0)
                return string.Empty;
            // i counts which repetition of a repeatable parameter index refers to. It fills the
            // {0} placeholder in the parameter's comment.
            int i = 1;
            while (index >= m_Parameter.Length)
            {
                i++;
                index -= m_LoopCount;
            }
            string comment = string.Format(m_Parameter[index].Comment, i);
            // For an optional slot with repeatable parameters where total does not exceed the
            // reduced index, the comment of the parameter one loop count earlier is appended as an
            // alternative, numbered one higher.
            if ((m_Parameter[index].Usage == ParamUsage.Optional) && (m_LoopCount > 0) && (total <= index))
            {
                i++;
                index -= m_LoopCount;
                comment += "\r\noder\r\n" + string.Format(m_Parameter[index].Comment, i);
            }
            return comment;
        }

        /// <summary>
        /// Starts a new line at each usage change, or "[OUT]: " before output parameters.
        /// Repeatable parameters are wrapped in "(...)+", each optional one opens a '[', and {0}
        /// placeholders are filled with "n". Example: In "a", InLoop "x{0}", Optional "o" gives
        /// "a", newline, "(xn", newline, ")+", newline, "[o]".
        /// </summary>
        public string BuildParamHelp()
        {
            StringBuilder text = new StringBuilder();
            ParamUsage last = ParamUsage.In;
            bool first = true;
            int opened = 0;
            foreach (ParamInfo p in m_Parameter)
            {
                if (last != p.Usage)
                {
                    if (p.Usage == ParamUsage.Out)
                        text.Append("[OUT]: ");
                    else
                        text.AppendLine();
                    if (p.Usage == ParamUsage.InLoop)
                        text.Append('(');
                    if (last == ParamUsage.InLoop)
                        text.AppendLine(")+");
                    last = p.Usage;
                    first = true;
                }
                if (!first)
                    text.Append(", ");
                if (p.Usage == ParamUsage.Optional)
                {
                    text.Append('[');
                    opened++;
                }
                text.AppendFormat(p.Comment, "n");
                first = false;
            }
            // Closes a repeatable group that ends the list, since no later usage change does it.
            if (last == ParamUsage.InLoop)
                text.AppendLine(")+");
            // One closing bracket for each '[' opened above, so nested optionals close together at
            // the end.
            text.Append(']', opened);
            return text.ToString();
        }
    }
}
