using System;
using System.Collections.Generic;
using System.Linq;

namespace ValriRex.Common.Commands
{
    /// <summary>
    /// Conversions of command payloads into forms that travel as XML or as plain strings.
    /// </summary>
    public static class CommandExtensions
    {
        public static string ToBase64(this byte[] data)
        {
            return Convert.ToBase64String(data);
        }

        /// <summary>
        /// One KeyValue per entry, since a dictionary does not go through XmlSerializer.
        /// </summary>
        public static List<KeyValue> ToKeyValues(this Dictionary<string, string> values)
        {
            return values.Select(o => new KeyValue { Key = o.Key, Value = o.Value }).ToList();
        }
    }
}
