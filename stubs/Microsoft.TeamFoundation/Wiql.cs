// Stand-in for the query language of the Team Foundation Server work item store: reads
// "select ... from WorkItems where ..." with [field] =, <>, <, >, <=, >=, in (...) and under,
// joined by and, or, not and parentheses, values given as 'text', numbers or @parameters.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
    internal class Wiql
    {
        private static readonly Regex TokenPattern = new Regex(@"\s*(\[[^\]]*\]|'(?:[^']|'')*'|@\w+|-?\d+(?:\.\d+)?|<>|<=|>=|[=<>(),*]|[A-Za-z_][\w.]*)", RegexOptions.Compiled);

        private readonly IList<string> _tokens;
        private readonly IDictionary _parameters;
        private int _position;

        private Wiql(IList<string> tokens, IDictionary parameters)
        {
            _tokens = tokens;
            _parameters = parameters;
        }

        internal static Func<Func<string, object>, bool> Parse(string wiql, IDictionary parameters)
        {
            var tokens = new List<string>();
            int index = 0;
            string text = wiql.TrimEnd();
            while (index < text.Length)
            {
                Match match = TokenPattern.Match(text, index);
                if (!match.Success || match.Index != index) throw new InvalidQueryTextException("TF51005: The query references an unknown text at " + index + ": " + text.Substring(index));
                tokens.Add(match.Groups[1].Value);
                index += match.Length;
            }
            var parser = new Wiql(tokens, parameters);
            while (parser._position < tokens.Count && !parser.Is("where")) parser._position++;
            if (parser._position == tokens.Count) return values => true;
            parser._position++;
            Func<Func<string, object>, bool> condition = parser.ParseOr();
            if (parser._position < tokens.Count && !parser.Is("order")) throw new InvalidQueryTextException("TF51006: The query has an unexpected " + tokens[parser._position] + ".");
            return condition;
        }

        private bool Is(string keyword)
        {
            return _position < _tokens.Count && string.Equals(_tokens[_position], keyword, StringComparison.OrdinalIgnoreCase);
        }

        private string Next()
        {
            if (_position >= _tokens.Count) throw new InvalidQueryTextException("TF51006: The query ends too early.");
            return _tokens[_position++];
        }

        private void Expect(string token)
        {
            if (!Is(token)) throw new InvalidQueryTextException("TF51006: Expected " + token + " in the query.");
            _position++;
        }

        private Func<Func<string, object>, bool> ParseOr()
        {
            Func<Func<string, object>, bool> left = ParseAnd();
            while (Is("or"))
            {
                _position++;
                Func<Func<string, object>, bool> first = left, second = ParseAnd();
                left = values => first(values) || second(values);
            }
            return left;
        }

        private Func<Func<string, object>, bool> ParseAnd()
        {
            Func<Func<string, object>, bool> left = ParseCondition();
            while (Is("and"))
            {
                _position++;
                Func<Func<string, object>, bool> first = left, second = ParseCondition();
                left = values => first(values) && second(values);
            }
            return left;
        }

        private Func<Func<string, object>, bool> ParseCondition()
        {
            if (Is("not"))
            {
                _position++;
                Func<Func<string, object>, bool> inner = ParseCondition();
                return values => !inner(values);
            }
            if (Is("("))
            {
                _position++;
                Func<Func<string, object>, bool> inner = ParseOr();
                Expect(")");
                return inner;
            }
            string field = Next();
            if (!field.StartsWith("[")) throw new InvalidQueryTextException("TF51006: Expected a field in the query, found " + field + ".");
            field = field.Substring(1, field.Length - 2);
            bool negate = false;
            if (Is("not"))
            {
                negate = true;
                _position++;
            }
            string op = Next().ToLowerInvariant();
            if (op == "in")
            {
                Expect("(");
                var list = new List<object> { Value(Next()) };
                while (Is(","))
                {
                    _position++;
                    list.Add(Value(Next()));
                }
                Expect(")");
                return values => list.Any(item => Compare(values(field), item) == 0) != negate;
            }
            object value = Value(Next());
            switch (op)
            {
                case "=": return values => Compare(values(field), value) == 0;
                case "<>": return values => Compare(values(field), value) != 0;
                case "<": return values => Compare(values(field), value) < 0;
                case ">": return values => Compare(values(field), value) > 0;
                case "<=": return values => Compare(values(field), value) <= 0;
                case ">=": return values => Compare(values(field), value) >= 0;
                case "under":
                    return values =>
                    {
                        string path = values(field) as string, root = Convert.ToString(value, CultureInfo.InvariantCulture);
                        return path != null && (string.Equals(path, root, StringComparison.OrdinalIgnoreCase) || path.StartsWith(root + "\\", StringComparison.OrdinalIgnoreCase)) != negate;
                    };
                // Operators the server also accepts, such as contains, ever and in group, are
                // unknown here and throw InvalidQueryTextException.
                default: throw new InvalidQueryTextException("TF51006: The query has an unknown operator " + op + ".");
            }
        }

        private object Value(string token)
        {
            if (token.StartsWith("'")) return token.Substring(1, token.Length - 2).Replace("''", "'");
            if (token.StartsWith("@"))
            {
                string name = token.Substring(1);
                // Each @name must come from the parameters passed in; the server's own macros such
                // as @Me and @Today are not predefined here and throw unless a caller supplies
                // them.
                if (_parameters == null || !_parameters.Contains(name)) throw new InvalidQueryTextException("TF51011: The variable " + token + " is not defined.");
                return _parameters[name];
            }
            decimal number;
            if (decimal.TryParse(token, NumberStyles.Number, CultureInfo.InvariantCulture, out number)) return number;
            throw new InvalidQueryTextException("TF51006: Expected a value in the query, found " + token + ".");
        }

        private static int Compare(object fieldValue, object value)
        {
            if (fieldValue == null || value == null) return fieldValue == null && (value == null || value as string == string.Empty) ? 0 : (fieldValue == null ? -1 : 1);
            if (fieldValue is DateTime) return ((DateTime)fieldValue).CompareTo(Convert.ToDateTime(value, CultureInfo.InvariantCulture));
            decimal left, right;
            if (decimal.TryParse(Convert.ToString(fieldValue, CultureInfo.InvariantCulture), NumberStyles.Number, CultureInfo.InvariantCulture, out left)
                && decimal.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Number, CultureInfo.InvariantCulture, out right))
            {
                return left.CompareTo(right);
            }
            return string.Compare(Convert.ToString(fieldValue, CultureInfo.InvariantCulture), Convert.ToString(value, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);
        }
    }

    public class InvalidQueryTextException : Exception
    {
        public InvalidQueryTextException(string message) : base(message) { }
    }
}
