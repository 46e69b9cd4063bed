// Part of the stand-in for the VFPCMDS add-in (see vfpcmdsClass.cs): evaluates a FoxPro expression.
// Values are string (C), decimal (N), bool (L) and DateTime (D, null when blank).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace vfpcmds
{
    /// <summary>
    /// Splits the text into tokens once with an anchored regex, then parses them by recursive
    /// descent from lowest precedence up, Or through And, Not, Comparison and Sum to Primary, which
    /// reads literals, parentheses, calls, bare fields and alias.field references.
    /// </summary>
    class Expression
    {
        static readonly Regex Token = new Regex(@"\G\s*('[^']*'|""[^""]*""|\d+(\.\d+)?|\.(AND|OR|NOT|T|F|Y|N)\.|\w+|==|[=+!(),.])", RegexOptions.IgnoreCase);
        static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;
        readonly vfpcmdsClass owner;
        readonly Area row;
        List<string> tokens = new List<string>();
        int pos;

        // A bare field name is read from the row's area.
        public Expression(vfpcmdsClass owner, Area row)
        {
            this.owner = owner;
            this.row = row;
        }

        public object Evaluate(string text)
        {
            int at = 0;
            for (Match m; (m = Token.Match(text, at)).Success; at += m.Length) tokens.Add(m.Groups[1].Value);
            object value = Or();
            if (pos < tokens.Count || text.Substring(at).Trim() != "") throw new Exception("Syntax error.");
            return value;
        }

        public static T As<T>(object value)
        {
            if (value is T) return (T)value;
            throw new Exception("Operator/operand type mismatch.");
        }

        public static int Compare(object a, object b)
        {
            return a is string && b is string ? string.CompareOrdinal((string)a, (string)b) : Comparer<object>.Default.Compare(a, b);
        }

        bool Accept(params string[] options)
        {
            if (pos >= tokens.Count || !options.Any(o => string.Equals(o, tokens[pos], StringComparison.OrdinalIgnoreCase))) return false;
            pos++;
            return true;
        }

        void Expect(params string[] options)
        {
            if (!Accept(options)) throw new Exception("Syntax error.");
        }

        object Or()
        {
            object value = And();
            while (Accept(".OR.", "OR")) value = As<bool>(value) | As<bool>(And());
            return value;
        }

        object And()
        {
            object value = Not();
            while (Accept(".AND.", "AND")) value = As<bool>(value) & As<bool>(Not());
            return value;
        }

        object Not()
        {
            return Accept("!", ".NOT.", "NOT") ? !As<bool>(Not()) : Comparison();
        }

        /// <summary>
        /// Besides the logical ones, only =, ==, BETWEEN and + are operators here; FoxPro's -, *,
        /// /, &lt;, &gt;, &lt;&gt; and # are not parsed, and = ignores SET EXACT, which in FoxPro
        /// makes it compare whole strings.
        /// </summary>
        object Comparison()
        {
            object value = Sum();
            if (Accept("==")) return Equal(value, Sum(), true);
            if (Accept("=")) return Equal(value, Sum(), false);
            if (!Accept("BETWEEN")) return value;
            object low = Sum();
            Expect(".AND.", "AND");
            object high = Sum();
            return Compare(value, low) >= 0 && Compare(value, high) <= 0;
        }

        // With = a string equals any string that begins it, as under SET EXACT OFF.
        static bool Equal(object a, object b, bool exact)
        {
            if (a is string && b is string) return exact ? (string)a == (string)b : ((string)a).StartsWith((string)b, StringComparison.Ordinal);
            if (a != null && b != null && a.GetType() != b.GetType()) throw new Exception("Operator/operand type mismatch.");
            return Equals(a, b);
        }

        object Sum()
        {
            object value = Primary();
            while (Accept("+"))
            {
                object next = Primary();
                value = value is string ? (object)(As<string>(value) + As<string>(next)) : As<decimal>(value) + As<decimal>(next);
            }
            return value;
        }

        object Primary()
        {
            if (pos >= tokens.Count) throw new Exception("Syntax error.");
            string token = tokens[pos++], name = token.ToUpperInvariant();
            if (token[0] == '\'' || token[0] == '"') return token.Substring(1, token.Length - 2);
            if (char.IsDigit(token[0])) return decimal.Parse(token, Invariant);
            if (token == "(")
            {
                object value = Or();
                Expect(")");
                return value;
            }
            if (name == ".T." || name == ".Y.") return true;
            if (name == ".F." || name == ".N.") return false;
            if (!char.IsLetter(token[0]) && token[0] != '_') throw new Exception("Syntax error.");
            if (Accept("("))
            {
                List<object> args = new List<object>();
                if (!Accept(")"))
                {
                    do args.Add(Or()); while (Accept(","));
                    Expect(")");
                }
                return Call(name, args);
            }
            if (!Accept(".")) return Target(new List<object>()).Get(token);
            Area area = owner.Find(token);
            return area.Get(pos < tokens.Count ? tokens[pos++] : "");
        }

        object Call(string name, List<object> args)
        {
            switch (name)
            {
                case "ALLTRIM": return As<string>(args[0]).Trim();
                case "PADL":
                    string text = As<string>(args[0]);
                    int width = (int)As<decimal>(args[1]);
                    return text.Length >= width ? text.Substring(0, width) : text.PadLeft(width, args.Count > 2 ? As<string>(args[2])[0] : ' ');
                case "CHR": return ((char)(int)As<decimal>(args[0])).ToString();
                // DTOC and CTOD always use month/day/year with four digits, whereas FoxPro follows
                // SET DATE and SET CENTURY.
                case "DTOC": return args[0] == null ? "  /  /    " : As<DateTime>(args[0]).ToString("MM/dd/yyyy", Invariant);
                case "DTOS": return args[0] == null ? "        " : As<DateTime>(args[0]).ToString("yyyyMMdd", Invariant);
                case "CTOD":
                    DateTime date;
                    return DateTime.TryParseExact(As<string>(args[0]).Trim(), "M/d/yyyy", Invariant, DateTimeStyles.None, out date) ? (object)date : null;
                case "DATE": return DateTime.Today;
                case "EOF": return Target(args).Eof;
                case "FOUND": return Target(args).Found;
                case "DELETED": return Target(args).Deleted;
                default: throw new Exception("File '" + name.ToLower() + ".prg' does not exist.");
            }
        }

        // The area that a function's optional alias argument names, else the row's.
        Area Target(List<object> args)
        {
            return args.Count > 0 ? owner.Find(As<string>(args[0])) : row ?? throw new Exception("No table is open in the current work area.");
        }
    }
}
