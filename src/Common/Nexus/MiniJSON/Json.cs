/*
 * Serialize walks a value recursively and picks the JSON form from its runtime type; it can indent
 * nested containers by two spaces per level. Deserialize runs a recursive-descent Parser that
 * shares one cursor over the string. ParseValue picks a branch from the next character, containers
 * call back into ParseValue, and every syntax error is a FormatException that Deserialize turns
 * into null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Common.Nexus.MiniJSON
{
    /// <summary>
    /// Minimal JSON: objects become Dictionary&lt;string, object&gt;, arrays List&lt;object&gt;,
    /// whole numbers long, other numbers double. Deserialize returns null on malformed text.
    /// </summary>
    public static class Json
    {
        public static object Deserialize(string json)
        {
            // Null text gives null, the same result as malformed text or a JSON null.
            if (json == null)
                return null;
            try
            {
                var parser = new Parser(json);
                var value = parser.ParseValue();
                // Only whitespace may follow the value, so "1 2" gives null.
                parser.SkipWhite();
                return parser.AtEnd ? value : null;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        public static string Serialize(object obj, bool pretty = false)
        {
            var builder = new StringBuilder();
            // Starts at depth 0, so a top-level value is not indented.
            Write(builder, obj, pretty, 0);
            return builder.ToString();
        }

        private static void Write(StringBuilder b, object value, bool pretty, int depth)
        {
            // The order of tests matters. Strings and chars become quoted text. Floats, doubles
            // and decimals go through double and "R", so decimals can lose precision. Enums become
            // their numeric value, not their name. Other IConvertible values use invariant text,
            // and DateTime is excluded from that step. Anything left, DateTime included, becomes
            // its quoted ToString.
            if (value == null)
                b.Append("null");
            else if (value is string || value is char)
                WriteString(b, value.ToString());
            else if (value is bool)
                b.Append((bool)value ? "true" : "false");
            else if (value is float || value is double || value is decimal)
                b.Append(Convert.ToDouble(value).ToString("R", CultureInfo.InvariantCulture));
            else if (value is Enum)
                b.Append(Convert.ToInt64(value).ToString(CultureInfo.InvariantCulture));
            else if (value is IConvertible && !(value is DateTime))
                b.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            else if (value is IDictionary)
            {
                // Tested before IEnumerable, since a dictionary is also enumerable and would
                // otherwise print as an array of entries.
                var dict = (IDictionary)value;
                b.Append('{');
                var first = true;
                foreach (DictionaryEntry entry in dict)
                {
                    if (!first)
                        b.Append(',');
                    first = false;
                    NewLine(b, pretty, depth + 1);
                    // Keys of any type are written as their ToString in quotes.
                    WriteString(b, entry.Key.ToString());
                    b.Append(pretty ? ": " : ":");
                    Write(b, entry.Value, pretty, depth + 1);
                }
                // An empty container prints as {} or [] with no line break, even when pretty.
                if (!first)
                    NewLine(b, pretty, depth);
                b.Append('}');
            }
            else if (value is IEnumerable)
            {
                b.Append('[');
                var first = true;
                foreach (var item in (IEnumerable)value)
                {
                    if (!first)
                        b.Append(',');
                    first = false;
                    NewLine(b, pretty, depth + 1);
                    Write(b, item, pretty, depth + 1);
                }
                if (!first)
                    NewLine(b, pretty, depth);
                b.Append(']');
            }
            else
                WriteString(b, value.ToString());
        }

        private static void NewLine(StringBuilder b, bool pretty, int depth)
        {
            // Each level indents two spaces, so depth 2 starts its line with four.
            if (pretty)
                b.Append('\n').Append(' ', depth * 2);
        }

        private static void WriteString(StringBuilder b, string s)
        {
            b.Append('"');
            foreach (var c in s)
            {
                switch (c)
                {
                    case '"': b.Append("\\\""); break;
                    case '\\': b.Append("\\\\"); break;
                    case '\n': b.Append("\\n"); break;
                    case '\r': b.Append("\\r"); break;
                    case '\t': b.Append("\\t"); break;
                    case '\b': b.Append("\\b"); break;
                    case '\f': b.Append("\\f"); break;
                    default:
                        if (c < ' ')
                            b.Append("\\u").Append(((int)c).ToString("x4"));
                        else
                            b.Append(c);
                        break;
                }
            }
            b.Append('"');
        }

        private class Parser
        {
            private readonly string _s;
            /// <summary>
            /// Cursor into _s shared by every parse method; each method leaves it just past what it
            /// consumed.
            /// </summary>
            private int _i;

            public Parser(string s)
            {
                _s = s;
            }

            public bool AtEnd { get { return _i >= _s.Length; } }

            public void SkipWhite()
            {
                while (!AtEnd && char.IsWhiteSpace(_s[_i]))
                    ++_i;
            }

            private char Next()
            {
                if (AtEnd)
                    throw new FormatException("Unexpected end of JSON");
                return _s[_i++];
            }

            private void Expect(string word)
            {
                // Compares the word in place at the cursor, so "tree" is rejected where "true" is
                // expected.
                if (string.CompareOrdinal(_s, _i, word, 0, word.Length) != 0)
                    throw new FormatException("Bad JSON at " + _i);
                _i += word.Length;
            }

            public object ParseValue()
            {
                SkipWhite();
                if (AtEnd)
                    throw new FormatException("Unexpected end of JSON");
                switch (_s[_i])
                {
                    case '{': return ParseObject();
                    case '[': return ParseArray();
                    case '"': return ParseString();
                    case 't': Expect("true"); return true;
                    case 'f': Expect("false"); return false;
                    case 'n': Expect("null"); return null;
                    // Anything that is not a container, string or literal goes to ParseNumber,
                    // which throws if no number parses.
                    default: return ParseNumber();
                }
            }

            private Dictionary<string, object> ParseObject()
            {
                var result = new Dictionary<string, object>();
                // Consumes the opening brace, which ParseValue only looked at.
                ++_i;
                SkipWhite();
                // Handles {} here, since the loop below requires a key.
                if (!AtEnd && _s[_i] == '}')
                {
                    ++_i;
                    return result;
                }
                while (true)
                {
                    SkipWhite();
                    if (AtEnd || _s[_i] != '"')
                        throw new FormatException("Bad JSON key at " + _i);
                    var key = ParseString();
                    SkipWhite();
                    // Next consumes the colon; any other character fails the parse.
                    if (Next() != ':')
                        throw new FormatException("Bad JSON at " + _i);
                    // A repeated key overwrites the earlier value, so the last one wins.
                    result[key] = ParseValue();
                    SkipWhite();
                    // Next throws at the end of the text, so an unclosed object is a
                    // FormatException.
                    var c = Next();
                    if (c == '}')
                        return result;
                    if (c != ',')
                        throw new FormatException("Bad JSON at " + _i);
                }
            }

            private List<object> ParseArray()
            {
                var result = new List<object>();
                ++_i;
                SkipWhite();
                if (!AtEnd && _s[_i] == ']')
                {
                    ++_i;
                    return result;
                }
                while (true)
                {
                    result.Add(ParseValue());
                    SkipWhite();
                    var c = Next();
                    if (c == ']')
                        return result;
                    // A missing comma or bracket, as in [1 2], fails here.
                    if (c != ',')
                        throw new FormatException("Bad JSON at " + _i);
                }
            }

            private string ParseString()
            {
                var b = new StringBuilder();
                // Skips the opening quote; the callers have already checked it.
                ++_i;
                while (true)
                {
                    var c = Next();
                    if (c == '"')
                        return b.ToString();
                    if (c != '\\')
                    {
                        b.Append(c);
                        continue;
                    }
                    c = Next();
                    switch (c)
                    {
                        case 'n': b.Append('\n'); break;
                        case 'r': b.Append('\r'); break;
                        case 't': b.Append('\t'); break;
                        case 'b': b.Append('\b'); break;
                        case 'f': b.Append('\f'); break;
                        case 'u':
                            if (_i + 4 > _s.Length)
                                throw new FormatException("Bad JSON escape");
                            b.Append((char)int.Parse(_s.Substring(_i, 4), NumberStyles.HexNumber));
                            _i += 4;
                            break;
                        // Covers \", \\ and \/, and keeps any other escaped character as itself.
                        default: b.Append(c); break;
                    }
                }
            }

            private object ParseNumber()
            {
                var start = _i;
                // Takes the longest run of sign, digit, dot and exponent characters and leaves
                // validation to the parsers below.
                while (!AtEnd && "+-0123456789.eE".IndexOf(_s[_i]) >= 0)
                    ++_i;
                var text = _s.Substring(start, _i - start);
                long l;
                // Whole numbers that fit a long stay exact: "42" gives 42L, while "4.2", "1e3" or
                // a value beyond long's range becomes a double.
                if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out l))
                    return l;
                double d;
                if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                    return d;
                // Also reached when the run is empty, as happens for an unexpected character.
                throw new FormatException("Bad JSON number at " + start);
            }
        }
    }
}
