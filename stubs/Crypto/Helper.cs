// Stand-in for the outside SPS.Crypto library (Helper), which cannot be had; the work is done here
// with BouncyCastle and the framework.
using System;
using System.Collections.Generic;
using System.Text;

namespace SPS.Crypto
{
    /// <summary>Reads parts of distinguished names as the framework prints them ("CN=..., O=...").</summary>
    public static class Helper
    {
        // Other spellings of the attribute names the program asks for.
        static readonly string[][] Aliases =
        {
            new[] { "CN", "OID.2.5.4.3", "2.5.4.3" },
            new[] { "SN", "SURNAME", "OID.2.5.4.4", "2.5.4.4" },
            new[] { "G", "GN", "GIVENNAME", "OID.2.5.4.42", "2.5.4.42" },
            new[] { "O", "OID.2.5.4.10", "2.5.4.10" },
            new[] { "E", "EMAIL", "EMAILADDRESS", "OID.1.2.840.113549.1.9.1", "1.2.840.113549.1.9.1" },
        };

        /// <summary>The value of the first RDN named <paramref name="rdn"/> in <paramref name="dn"/>, or "" if there is none.</summary>
        public static string GetNameComponent(string dn, string rdn)
        {
            if (string.IsNullOrEmpty(dn) || string.IsNullOrEmpty(rdn)) return string.Empty;
            string[] names = new[] { rdn };
            foreach (string[] a in Aliases)
                if (Array.Exists(a, n => string.Equals(n, rdn, StringComparison.OrdinalIgnoreCase))) names = a;
            foreach (KeyValuePair<string, string> part in Parse(dn))
                if (Array.Exists(names, n => string.Equals(n, part.Key, StringComparison.OrdinalIgnoreCase)))
                    return part.Value;
            return string.Empty;
        }

        /// <summary>A person's full name: surname (SN) and given names (G), else the common name (CN).</summary>
        public static string GetFioFromNameComponent(string dn)
        {
            string fio = (GetNameComponent(dn, "SN") + " " + GetNameComponent(dn, "G")).Trim();
            return fio.Length > 0 ? fio : GetNameComponent(dn, "CN");
        }

        // Splits "A=v, B=\"x, y\"; C=z+D=w" into (name, value) pairs, unquoting and unescaping values.
        static List<KeyValuePair<string, string>> Parse(string dn)
        {
            List<KeyValuePair<string, string>> result = new List<KeyValuePair<string, string>>();
            StringBuilder name = new StringBuilder(), value = new StringBuilder();
            bool inValue = false, quoted = false;
            for (int i = 0; i <= dn.Length; i++)
            {
                char c = i < dn.Length ? dn[i] : ',';
                if (quoted)
                {
                    if (c == '"' && i + 1 < dn.Length && dn[i + 1] == '"') { value.Append('"'); i++; }
                    else if (c == '"') quoted = false;
                    else value.Append(c);
                }
                else if (c == '\\' && i + 1 < dn.Length) { (inValue ? value : name).Append(dn[++i]); }
                else if (c == '"' && inValue && value.ToString().Trim().Length == 0) { value.Clear(); quoted = true; }
                else if (c == '=' && !inValue) inValue = true;
                else if (c == ',' || c == ';' || c == '+')
                {
                    if (name.ToString().Trim().Length > 0)
                        result.Add(new KeyValuePair<string, string>(name.ToString().Trim(), value.ToString().Trim()));
                    name.Clear(); value.Clear(); inValue = false;
                }
                else (inValue ? value : name).Append(c);
            }
            return result;
        }
    }
}
