/*
 * Reads and writes simple key = value text. Every Parse overload funnels into one regex pass that
 * finds each line containing an equals sign, trims the key and value, and hands them to a callback
 * that fills a dictionary. Lines without an equals sign are skipped. The ToString overloads share
 * one writer that emits a key = value line for each entry.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace ScrumTable.Common.Text
{
    public class IniParser
    {
        private const string KeyValueSeparator = " = ";
        /// <summary>
        /// The key is the text before the first '=' on a line, and the value is the rest; e.g. "a =
        /// b = c" gives key "a" and value "b = c". Multiline makes ^ and $ match at every line, and
        /// a trailing carriage return left in the value is removed later by Trim.
        /// </summary>
        private static readonly Regex IniParserExpression = new Regex("^(?<key>[^=\\r\\n]*?)=(?<value>.*)$", RegexOptions.Multiline | RegexOptions.Compiled);

        public string ToString(IDictionary<string, string> toSerialize)
        {
            PreCondition.AssertNotNull(toSerialize, "toSerialize");
            return ToString<string>(toSerialize, s => s);
        }

        public string ToString(IDictionary<string, ICollection<string>> toSerialize, System.Func<ICollection<string>, string> valueSerializer)
        {
            PreCondition.AssertNotNull(toSerialize, "toSerialize");
            PreCondition.AssertNotNull(valueSerializer, "valueSerializer");
            return ToString<ICollection<string>>(toSerialize, valueSerializer);
        }

        public IDictionary<string, string> Parse(string toParse)
        {
            Dictionary<string, string> parsedData = new Dictionary<string, string>();
            // The indexer is used, so a later duplicate key overwrites an earlier one.
            Parse(toParse, (key, value) => { parsedData[key] = value; });
            return parsedData;
        }

        public IDictionary<string, ICollection<T>> Parse<T>(string toParse, System.Func<string, ICollection<T>> valueParseAction)
        {
            PreCondition.AssertNotNull(valueParseAction, "valueParseAction");
            Dictionary<string, ICollection<T>> parsedData = new Dictionary<string, ICollection<T>>();
            Parse(toParse, (key, value) => { parsedData[key] = valueParseAction(value); });
            return parsedData;
        }

        public IDictionary<string, string> Parse(Stream toParse)
        {
            PreCondition.AssertNotNull(toParse, "toParse");

            // Disposing the reader also closes the caller's stream.
            using (StreamReader reader = new StreamReader(toParse))
            {
                return Parse(reader.ReadToEnd());
            }
        }

        private void Parse(string toParse, System.Action<string, string> valueParsedAction)
        {
            // Null input parses to an empty result.
            foreach (Match match in IniParserExpression.Matches(toParse ?? string.Empty))
            {
                string key = match.Groups["key"].Value.Trim();
                string value = match.Groups["value"].Value.Trim();

                // Only a line that is just "=" is dropped; an empty key with a value, or a key
                // with an empty value, is still passed on.
                if (string.IsNullOrEmpty(key) && string.IsNullOrEmpty(value))
                {
                    continue;
                }

                valueParsedAction(key, value);
            }
        }

        private string ToString<T>(IDictionary<string, T> toSerialize, System.Func<T, string> valueSerializer)
        {
            StringBuilder builder = new StringBuilder();
            foreach (KeyValuePair<string, T> pair in toSerialize)
            {
                builder.Append(pair.Key);
                builder.Append(KeyValueSeparator);
                // AppendLine ends each entry with Environment.NewLine, which Parse accepts because
                // Trim removes a trailing carriage return.
                builder.AppendLine(valueSerializer(pair.Value));
            }

            return builder.ToString();
        }
    }
}
