using System.Collections.Generic;
using System.Text;

namespace Xom.Generator
{
    public static class XsdHelper
    {
        /// <summary>
        /// C# types of the xs: built-ins that are not mapped to string. All of them are value types.
        /// </summary>
        static readonly Dictionary<string, string> SimpleTypes = new Dictionary<string, string>
        {
            { "boolean", "bool" },
            { "int", "int" },
            { "integer", "int" },
            { "long", "long" },
            { "short", "short" },
            { "byte", "sbyte" },
            { "unsignedByte", "byte" },
            { "unsignedShort", "ushort" },
            { "unsignedInt", "uint" },
            { "unsignedLong", "ulong" },
            { "decimal", "decimal" },
            { "float", "float" },
            { "double", "double" },
            { "dateTime", "DateTime" },
            { "date", "DateTime" },
            { "duration", "TimeSpan" }
        };

        /// <summary>
        /// Makes a C# identifier of a schema name, e.g. "tns:order-line" gives "OrderLine". A name
        /// that would start with a digit gets a leading "_".
        /// </summary>
        public static string FilterName(string name)
        {
            var result = new StringBuilder();
            bool upper = true;
            foreach (char c in name.Substring(name.LastIndexOf(':') + 1))
            {
                if (!char.IsLetterOrDigit(c) && c != '_')
                {
                    upper = true;
                    continue;
                }
                result.Append(upper ? char.ToUpperInvariant(c) : c);
                upper = false;
            }
            if (result.Length > 0 && char.IsDigit(result[0])) result.Insert(0, '_');
            return result.ToString();
        }

        /// <summary>
        /// Gives the C# type of an "xs:" built-in, e.g. "xs:int" gives "int", or "int?" when it is
        /// not required. Every type not listed is a string.
        /// </summary>
        public static string GetSimpleBaseType(string xsType, bool isRequired)
        {
            string type;
            if (!SimpleTypes.TryGetValue(xsType.Substring(xsType.IndexOf(':') + 1), out type)) return "string";
            return isRequired ? type : type + "?";
        }
    }
}
