// Stand-in for the host application's API (not the real library): only what the parts call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>
    /// The where clauses of the stand-in's tables: comparisons, AND/OR/NOT, IN lists, IS [NOT]
    /// NULL, [NOT] LIKE, BETWEEN, arithmetic, string concatenation (||), date literals (date '...',
    /// timestamp '...', #...#, TO_DATE('...')), CURRENT_TIMESTAMP / CURRENT_DATE and the usual
    /// scalar functions. NULL follows SQL: any comparison with it is unknown, which never matches.
    /// An invalid clause throws a COMException, as the host does.
    /// </summary>
    public sealed class SqlWhereClause
    {
        private readonly Func<Func<string, object>, object> _eval;

        private SqlWhereClause(Func<Func<string, object>, object> eval)
        {
            _eval = eval;
        }

        /// <summary>An empty clause matches every row.</summary>
        public static SqlWhereClause Parse(string whereClause)
        {
            if (string.IsNullOrWhiteSpace(whereClause))
                return new SqlWhereClause(f => true);
            Parser parser = new Parser(whereClause);
            Func<Func<string, object>, object> eval = parser.ParseExpression();
            if (!parser.AtEnd)
                throw Invalid(whereClause);
            return new SqlWhereClause(eval);
        }

        /// <summary>True when the row whose field values the lookup gives matches.</summary>
        public bool Matches(Func<string, object> fieldValue)
        {
            return _eval(fieldValue) is bool b && b;
        }

        /// <summary>The value of a scalar expression (used for ORDER BY items).</summary>
        public object Evaluate(Func<string, object> fieldValue)
        {
            return _eval(fieldValue);
        }

        internal static COMException Invalid(string clause)
        {
            return new COMException("An invalid SQL statement was used: " + clause, unchecked((int)0x80041051));
        }

        #region values

        internal static bool IsNull(object v)
        {
            return v == null || v is DBNull;
        }

        private static bool IsNumber(object v)
        {
            // A bool counts as a number here, so true equals 1 and false equals 0 in comparisons
            // and arithmetic, whereas standard SQL does not compare booleans with numbers.
            return v is sbyte || v is byte || v is short || v is ushort || v is int || v is uint || v is long ||
                   v is ulong || v is float || v is double || v is decimal || v is bool;
        }

        /// <summary>Orders two non-null values: numbers as numbers, dates as dates, the rest as text.</summary>
        public static int Compare(object a, object b)
        {
            if (IsNumber(a) && IsNumber(b))
                return Convert.ToDouble(a, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(b, CultureInfo.InvariantCulture));
            if (IsNumber(a) && b is string sb && double.TryParse(sb, NumberStyles.Float, CultureInfo.InvariantCulture, out double db))
                return Convert.ToDouble(a, CultureInfo.InvariantCulture).CompareTo(db);
            if (IsNumber(b) && a is string sa && double.TryParse(sa, NumberStyles.Float, CultureInfo.InvariantCulture, out double da))
                return da.CompareTo(Convert.ToDouble(b, CultureInfo.InvariantCulture));
            if (a is DateTime || b is DateTime)
            {
                DateTime? x = ToDate(a), y = ToDate(b);
                if (x.HasValue && y.HasValue)
                    return x.Value.CompareTo(y.Value);
            }
            if (a is Guid || b is Guid)
                return string.Compare(Convert.ToString(a), Convert.ToString(b), StringComparison.OrdinalIgnoreCase);
            return string.CompareOrdinal(Convert.ToString(a, CultureInfo.InvariantCulture), Convert.ToString(b, CultureInfo.InvariantCulture));
        }

        internal static DateTime? ToDate(object v)
        {
            if (v is DateTime d)
                return d;
            if (v is string s && DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime parsed))
                return parsed;
            return null;
        }

        private static bool? ToBool(object v)
        {
            if (IsNull(v))
                return null;
            if (v is bool b)
                return b;
            if (IsNumber(v))
                return Convert.ToDouble(v, CultureInfo.InvariantCulture) != 0;
            throw new COMException("An invalid SQL statement was used: a value is used as a condition.", unchecked((int)0x80041051));
        }

        private static object Arith(object a, object b, char op)
        {
            if (IsNull(a) || IsNull(b))
                return null;
            // Standard SQL joins text only with ||, but here + also joins when neither side is a
            // number. So 'a' + 'b' gives 'ab', while '1' + 2 is read as numbers and gives 3 as a
            // double.
            if (op == '+' && (a is string || b is string) && !(IsNumber(a) || IsNumber(b)))
                return Convert.ToString(a, CultureInfo.InvariantCulture) + Convert.ToString(b, CultureInfo.InvariantCulture);
            if (a is DateTime da && IsNumber(b))
                return op == '+' ? da.AddDays(Convert.ToDouble(b)) : op == '-' ? da.AddDays(-Convert.ToDouble(b)) : throw Invalid(op.ToString());
            double x = Convert.ToDouble(a, CultureInfo.InvariantCulture), y = Convert.ToDouble(b, CultureInfo.InvariantCulture);
            switch (op)
            {
                case '+': return x + y;
                case '-': return x - y;
                case '*': return x * y;
                // Both sides are doubles here, so dividing by zero gives infinity or NaN instead
                // of the division error that standard SQL raises. For example, 1 / 0 gives
                // positive infinity and 0 / 0 gives NaN.
                default: return x / y;
            }
        }

        private static Regex LikeRegex(string pattern, char? escape)
        {
            StringBuilder sb = new StringBuilder("^");
            for (int i = 0; i < pattern.Length; i++)
            {
                char c = pattern[i];
                if (escape.HasValue && c == escape.Value && i + 1 < pattern.Length)
                    sb.Append(Regex.Escape(pattern[++i].ToString()));
                else if (c == '%')
                    sb.Append(".*");
                else if (c == '_')
                    sb.Append('.');
                else
                    sb.Append(Regex.Escape(c.ToString()));
            }
            return new Regex(sb.Append('$').ToString(), RegexOptions.Singleline);
        }

        #endregion

        #region parser

        private enum Tok { Word, Quoted, Number, String, Symbol, End }

        private sealed class Parser
        {
            private readonly string _text;
            private readonly List<KeyValuePair<Tok, string>> _tokens = new List<KeyValuePair<Tok, string>>();
            private int _pos;

            public Parser(string text)
            {
                _text = text;
                Tokenize();
            }

            public bool AtEnd
            {
                get { return Peek.Key == Tok.End; }
            }

            private KeyValuePair<Tok, string> Peek
            {
                get { return _tokens[_pos]; }
            }

            private KeyValuePair<Tok, string> PeekAt(int offset)
            {
                return _tokens[Math.Min(_pos + offset, _tokens.Count - 1)];
            }

            private KeyValuePair<Tok, string> Next()
            {
                KeyValuePair<Tok, string> t = _tokens[_pos];
                if (t.Key != Tok.End)
                    _pos++;
                return t;
            }

            private bool IsWord(string word, int offset = 0)
            {
                KeyValuePair<Tok, string> t = PeekAt(offset);
                return t.Key == Tok.Word && string.Equals(t.Value, word, StringComparison.OrdinalIgnoreCase);
            }

            private bool IsSymbol(string symbol)
            {
                return Peek.Key == Tok.Symbol && Peek.Value == symbol;
            }

            private void Expect(string symbol)
            {
                if (!IsSymbol(symbol))
                    throw Invalid(_text);
                _pos++;
            }

            private void Tokenize()
            {
                int i = 0;
                string s = _text;
                while (i < s.Length)
                {
                    char c = s[i];
                    if (char.IsWhiteSpace(c)) { i++; continue; }
                    if (c == '\'')
                    {
                        StringBuilder sb = new StringBuilder();
                        i++;
                        while (true)
                        {
                            if (i >= s.Length) throw Invalid(_text);
                            if (s[i] == '\'')
                            {
                                if (i + 1 < s.Length && s[i + 1] == '\'') { sb.Append('\''); i += 2; continue; }
                                i++;
                                break;
                            }
                            sb.Append(s[i++]);
                        }
                        _tokens.Add(new KeyValuePair<Tok, string>(Tok.String, sb.ToString()));
                        continue;
                    }
                    if (c == '"' || c == '[')
                    {
                        char close = c == '"' ? '"' : ']';
                        int end = s.IndexOf(close, i + 1);
                        if (end < 0) throw Invalid(_text);
                        _tokens.Add(new KeyValuePair<Tok, string>(Tok.Quoted, s.Substring(i + 1, end - i - 1)));
                        i = end + 1;
                        continue;
                    }
                    if (c == '#')
                    {
                        int end = s.IndexOf('#', i + 1);
                        if (end < 0) throw Invalid(_text);
                        _tokens.Add(new KeyValuePair<Tok, string>(Tok.Word, "DATE"));
                        _tokens.Add(new KeyValuePair<Tok, string>(Tok.String, s.Substring(i + 1, end - i - 1)));
                        i = end + 1;
                        continue;
                    }
                    if (char.IsDigit(c) || (c == '.' && i + 1 < s.Length && char.IsDigit(s[i + 1])))
                    {
                        int start = i;
                        while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                        if (i < s.Length && (s[i] == 'e' || s[i] == 'E') && i + 1 < s.Length &&
                            (char.IsDigit(s[i + 1]) || ((s[i + 1] == '-' || s[i + 1] == '+') && i + 2 < s.Length && char.IsDigit(s[i + 2]))))
                        {
                            i += 2;
                            while (i < s.Length && char.IsDigit(s[i])) i++;
                        }
                        _tokens.Add(new KeyValuePair<Tok, string>(Tok.Number, s.Substring(start, i - start)));
                        continue;
                    }
                    if (char.IsLetter(c) || c == '_' || c == '@')
                    {
                        int start = i;
                        while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '.' || s[i] == '@' || s[i] == '$')) i++;
                        _tokens.Add(new KeyValuePair<Tok, string>(Tok.Word, s.Substring(start, i - start)));
                        continue;
                    }
                    string two = i + 1 < s.Length ? s.Substring(i, 2) : null;
                    if (two == "<>" || two == "!=" || two == "<=" || two == ">=" || two == "||")
                    {
                        _tokens.Add(new KeyValuePair<Tok, string>(Tok.Symbol, two == "!=" ? "<>" : two));
                        i += 2;
                        continue;
                    }
                    if ("=<>(),+-*/".IndexOf(c) >= 0)
                    {
                        _tokens.Add(new KeyValuePair<Tok, string>(Tok.Symbol, c.ToString()));
                        i++;
                        continue;
                    }
                    throw Invalid(_text);
                }
                _tokens.Add(new KeyValuePair<Tok, string>(Tok.End, null));
            }

            public Func<Func<string, object>, object> ParseExpression()
            {
                Func<Func<string, object>, object> left = ParseAnd();
                while (IsWord("OR"))
                {
                    Next();
                    Func<Func<string, object>, object> l = left, r = ParseAnd();
                    left = f =>
                    {
                        bool? a = ToBool(l(f));
                        if (a == true) return true;
                        bool? b = ToBool(r(f));
                        if (b == true) return true;
                        if (a == null || b == null) return null;
                        return false;
                    };
                }
                return left;
            }

            private Func<Func<string, object>, object> ParseAnd()
            {
                Func<Func<string, object>, object> left = ParseNot();
                while (IsWord("AND"))
                {
                    Next();
                    Func<Func<string, object>, object> l = left, r = ParseNot();
                    left = f =>
                    {
                        bool? a = ToBool(l(f));
                        if (a == false) return false;
                        bool? b = ToBool(r(f));
                        if (b == false) return false;
                        if (a == null || b == null) return null;
                        return true;
                    };
                }
                return left;
            }

            private Func<Func<string, object>, object> ParseNot()
            {
                if (IsWord("NOT"))
                {
                    Next();
                    Func<Func<string, object>, object> inner = ParseNot();
                    return f =>
                    {
                        bool? v = ToBool(inner(f));
                        return v.HasValue ? (object)!v.Value : null;
                    };
                }
                return ParsePredicate();
            }

            private Func<Func<string, object>, object> ParsePredicate()
            {
                Func<Func<string, object>, object> left = ParseAdditive();
                if (Peek.Key == Tok.Symbol && (Peek.Value == "=" || Peek.Value == "<>" || Peek.Value == "<" ||
                                               Peek.Value == ">" || Peek.Value == "<=" || Peek.Value == ">="))
                {
                    string op = Next().Value;
                    Func<Func<string, object>, object> right = ParseAdditive();
                    return f =>
                    {
                        object a = left(f), b = right(f);
                        if (IsNull(a) || IsNull(b)) return null;
                        int c = Compare(a, b);
                        switch (op)
                        {
                            case "=": return c == 0;
                            case "<>": return c != 0;
                            case "<": return c < 0;
                            case ">": return c > 0;
                            case "<=": return c <= 0;
                            default: return c >= 0;
                        }
                    };
                }
                if (IsWord("IS"))
                {
                    Next();
                    bool not = false;
                    if (IsWord("NOT")) { Next(); not = true; }
                    if (!IsWord("NULL")) throw Invalid(_text);
                    Next();
                    return f => IsNull(left(f)) != not;
                }
                bool negate = false;
                if (IsWord("NOT") && (IsWord("IN", 1) || IsWord("LIKE", 1) || IsWord("BETWEEN", 1)))
                {
                    Next();
                    negate = true;
                }
                Func<Func<string, object>, object> result = null;
                if (IsWord("IN"))
                {
                    Next();
                    Expect("(");
                    if (IsWord("SELECT"))
                        throw new COMException("Sub-queries are not supported by the stand-in: " + _text, unchecked((int)0x80041051));
                    List<Func<Func<string, object>, object>> items = new List<Func<Func<string, object>, object>>();
                    if (!IsSymbol(")"))
                    {
                        items.Add(ParseAdditive());
                        while (IsSymbol(",")) { Next(); items.Add(ParseAdditive()); }
                    }
                    Expect(")");
                    result = f =>
                    {
                        object a = left(f);
                        if (IsNull(a)) return null;
                        bool sawNull = false;
                        foreach (Func<Func<string, object>, object> item in items)
                        {
                            object b = item(f);
                            if (IsNull(b)) { sawNull = true; continue; }
                            if (Compare(a, b) == 0) return true;
                        }
                        return sawNull ? null : (object)false;
                    };
                }
                else if (IsWord("LIKE"))
                {
                    Next();
                    Func<Func<string, object>, object> pattern = ParseAdditive();
                    char? escape = null;
                    if (IsWord("ESCAPE"))
                    {
                        Next();
                        KeyValuePair<Tok, string> e = Next();
                        if (e.Key != Tok.String || e.Value.Length != 1) throw Invalid(_text);
                        escape = e.Value[0];
                    }
                    result = f =>
                    {
                        object a = left(f), p = pattern(f);
                        if (IsNull(a) || IsNull(p)) return null;
                        return LikeRegex(Convert.ToString(p, CultureInfo.InvariantCulture), escape).IsMatch(Convert.ToString(a, CultureInfo.InvariantCulture));
                    };
                }
                else if (IsWord("BETWEEN"))
                {
                    Next();
                    Func<Func<string, object>, object> low = ParseAdditive();
                    if (!IsWord("AND")) throw Invalid(_text);
                    Next();
                    Func<Func<string, object>, object> high = ParseAdditive();
                    result = f =>
                    {
                        object a = left(f), lo = low(f), hi = high(f);
                        if (IsNull(a) || IsNull(lo) || IsNull(hi)) return null;
                        return Compare(a, lo) >= 0 && Compare(a, hi) <= 0;
                    };
                }
                else if (negate)
                {
                    throw Invalid(_text);
                }
                if (result == null)
                    return left;
                if (!negate)
                    return result;
                return f =>
                {
                    bool? v = ToBool(result(f));
                    return v.HasValue ? (object)!v.Value : null;
                };
            }

            private Func<Func<string, object>, object> ParseAdditive()
            {
                Func<Func<string, object>, object> left = ParseMultiplicative();
                while (IsSymbol("+") || IsSymbol("-") || IsSymbol("||"))
                {
                    string op = Next().Value;
                    Func<Func<string, object>, object> l = left, r = ParseMultiplicative();
                    if (op == "||")
                        left = f =>
                        {
                            object a = l(f), b = r(f);
                            if (IsNull(a) || IsNull(b)) return null;
                            return Convert.ToString(a, CultureInfo.InvariantCulture) + Convert.ToString(b, CultureInfo.InvariantCulture);
                        };
                    else
                        left = f => Arith(l(f), r(f), op[0]);
                }
                return left;
            }

            private Func<Func<string, object>, object> ParseMultiplicative()
            {
                Func<Func<string, object>, object> left = ParseUnary();
                while (IsSymbol("*") || IsSymbol("/"))
                {
                    char op = Next().Value[0];
                    Func<Func<string, object>, object> l = left, r = ParseUnary();
                    left = f => Arith(l(f), r(f), op);
                }
                return left;
            }

            private Func<Func<string, object>, object> ParseUnary()
            {
                if (IsSymbol("-"))
                {
                    Next();
                    Func<Func<string, object>, object> inner = ParseUnary();
                    return f => Arith(0d, inner(f), '-');
                }
                if (IsSymbol("+"))
                {
                    Next();
                    return ParseUnary();
                }
                return ParsePrimary();
            }

            private Func<Func<string, object>, object> ParsePrimary()
            {
                KeyValuePair<Tok, string> t = Next();
                switch (t.Key)
                {
                    case Tok.Number:
                    {
                        object value;
                        if (t.Value.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && long.TryParse(t.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out long l))
                            value = l;
                        else
                            value = double.Parse(t.Value, NumberStyles.Float, CultureInfo.InvariantCulture);
                        return f => value;
                    }
                    case Tok.String:
                    {
                        string value = t.Value;
                        return f => value;
                    }
                    case Tok.Quoted:
                    {
                        string name = t.Value;
                        return f => f(name);
                    }
                    case Tok.Symbol:
                        if (t.Value == "(")
                        {
                            Func<Func<string, object>, object> inner = ParseExpression();
                            Expect(")");
                            return inner;
                        }
                        throw Invalid(_text);
                    case Tok.Word:
                        return ParseWord(t.Value);
                    default:
                        throw Invalid(_text);
                }
            }

            private Func<Func<string, object>, object> ParseWord(string word)
            {
                string upper = word.ToUpperInvariant();
                if (upper == "NULL")
                    return f => null;
                if (upper == "CURRENT_TIMESTAMP" || upper == "SYSDATE" || upper == "NOW")
                {
                    if (IsSymbol("(")) { Next(); Expect(")"); }
                    // DateTime.Now is read each time a row is tested, so rows checked a moment
                    // apart can see different times. Standard SQL fixes CURRENT_TIMESTAMP once for
                    // the whole statement, and CURRENT_DATE below is read per row the same way.
                    return f => DateTime.Now;
                }
                if (upper == "CURRENT_DATE")
                    return f => DateTime.Today;
                if ((upper == "DATE" || upper == "TIMESTAMP") && Peek.Key == Tok.String)
                {
                    string text = Next().Value;
                    // Standard SQL date and timestamp literals each take one fixed form, but here
                    // any text the invariant culture can parse is taken, a time part included. The
                    // #...# form also arrives here, because the tokenizer rewrites it as DATE
                    // followed by a string.
                    DateTime? d = ToDate(text);
                    if (!d.HasValue) throw Invalid(_text);
                    DateTime value = d.Value;
                    return f => value;
                }
                if (IsSymbol("("))
                {
                    Next();
                    List<Func<Func<string, object>, object>> args = new List<Func<Func<string, object>, object>>();
                    if (!IsSymbol(")"))
                    {
                        args.Add(ParseExpression());
                        while (IsSymbol(",")) { Next(); args.Add(ParseExpression()); }
                    }
                    Expect(")");
                    return Function(upper, args);
                }
                return f => f(word);
            }

            private Func<Func<string, object>, object> Function(string name, List<Func<Func<string, object>, object>> args)
            {
                Func<Func<string, object>, object> a0 = args.Count > 0 ? args[0] : null;
                switch (name)
                {
                    case "UPPER":
                    case "UCASE":
                        return f => IsNull(a0(f)) ? null : Convert.ToString(a0(f), CultureInfo.InvariantCulture).ToUpperInvariant();
                    case "LOWER":
                    case "LCASE":
                        return f => IsNull(a0(f)) ? null : Convert.ToString(a0(f), CultureInfo.InvariantCulture).ToLowerInvariant();
                    case "TRIM":
                        // The .NET trim strips every kind of white space, tabs and line breaks
                        // included, whereas SQL TRIM by default removes only spaces. The
                        // TRIM(LEADING ... FROM ...) form does not parse here at all and throws
                        // the invalid-statement error.
                        return f => IsNull(a0(f)) ? null : Convert.ToString(a0(f), CultureInfo.InvariantCulture).Trim();
                    case "LTRIM":
                        return f => IsNull(a0(f)) ? null : Convert.ToString(a0(f), CultureInfo.InvariantCulture).TrimStart();
                    case "RTRIM":
                        return f => IsNull(a0(f)) ? null : Convert.ToString(a0(f), CultureInfo.InvariantCulture).TrimEnd();
                    case "LEN":
                    case "LENGTH":
                    case "CHAR_LENGTH":
                        // The length counts UTF-16 code units, so a character outside the Basic
                        // Multilingual Plane counts as two, whereas SQL CHAR_LENGTH counts it as
                        // one.
                        return f => IsNull(a0(f)) ? null : (object)(long)Convert.ToString(a0(f), CultureInfo.InvariantCulture).Length;
                    case "ABS":
                        return f => IsNull(a0(f)) ? null : (object)Math.Abs(Convert.ToDouble(a0(f), CultureInfo.InvariantCulture));
                    case "FLOOR":
                        return f => IsNull(a0(f)) ? null : (object)Math.Floor(Convert.ToDouble(a0(f), CultureInfo.InvariantCulture));
                    case "CEILING":
                    case "CEIL":
                        return f => IsNull(a0(f)) ? null : (object)Math.Ceiling(Convert.ToDouble(a0(f), CultureInfo.InvariantCulture));
                    case "ROUND":
                        return f =>
                        {
                            object v = a0(f);
                            if (IsNull(v)) return null;
                            int digits = args.Count > 1 ? Convert.ToInt32(args[1](f), CultureInfo.InvariantCulture) : 0;
                            return Math.Round(Convert.ToDouble(v, CultureInfo.InvariantCulture), digits, MidpointRounding.AwayFromZero);
                        };
                    case "COALESCE":
                    case "ISNULL":
                    case "NVL":
                        return f =>
                        {
                            foreach (Func<Func<string, object>, object> arg in args)
                            {
                                object v = arg(f);
                                if (!IsNull(v)) return v;
                            }
                            return null;
                        };
                    case "SUBSTRING":
                    case "SUBSTR":
                        return f =>
                        {
                            object v = a0(f);
                            if (IsNull(v)) return null;
                            string s = Convert.ToString(v, CultureInfo.InvariantCulture);
                            // A start below 1 is moved up to 1 with the full length kept, so
                            // SUBSTRING('abc', 0, 2) gives 'ab', where standard SQL counts
                            // positions 0 and 1 and gives 'a'. A negative length gives an empty
                            // string instead of the error standard SQL raises.
                            int start = Math.Max(1, Convert.ToInt32(args[1](f), CultureInfo.InvariantCulture)) - 1;
                            if (start >= s.Length) return string.Empty;
                            int length = args.Count > 2 ? Convert.ToInt32(args[2](f), CultureInfo.InvariantCulture) : s.Length - start;
                            return s.Substring(start, Math.Max(0, Math.Min(length, s.Length - start)));
                        };
                    case "TO_DATE":
                        // Any second argument, such as an Oracle-style format mask, is parsed but
                        // never evaluated, so the text is read by invariant-culture rules whatever
                        // format it names. Text that does not parse gives null rather than an
                        // error.
                        return f => IsNull(a0(f)) ? null : (object)ToDate(a0(f));
                    default:
                        throw new COMException("The function " + name + " is not supported by the stand-in: " + _text, unchecked((int)0x80041051));
                }
            }
        }

        #endregion
    }
}
