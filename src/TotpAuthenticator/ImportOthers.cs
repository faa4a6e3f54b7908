/*
 * Converts exported text into Account objects by trying structured JSON layouts first and falling
 * back to a scan for otpauth links. FromText parses the text once and offers a dictionary root to
 * FromAegis, From2Fas and FromBitwarden in that order; the first one that recognises its top-level
 * key claims the document. Every path ends in ParseUri or Make, which build accounts through
 * ComposeName, NormAlgo and Totp.Base32Decode and return null instead of throwing, so bad entries
 * are dropped one at a time. The Dict, Arr, Str and ToInt helpers accept a null dictionary, which
 * lets lookups chain through missing objects without checks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web.Script.Serialization;

namespace TotpAuthenticator
{
    public static class ImportOthers
    {
        static readonly JavaScriptSerializer Json;
        /// <summary>
        /// Lifts the serializer's default length limit so that large exports are not rejected. One
        /// shared instance serves all calls.
        /// </summary>
        static ImportOthers() { Json = new JavaScriptSerializer(); Json.MaxJsonLength = int.MaxValue; }

        public static List<Account> FromText(string text)
        {
            List<Account> list = new List<Account>();
            // Empty or whitespace input gives an empty list, never null.
            if (string.IsNullOrWhiteSpace(text)) return list;
            object root = null;
            // Text that is not JSON is not an error; it only skips the structured formats.
            try { root = Json.DeserializeObject(text); } catch { root = null; }
            Dictionary<string, object> rootDict = root as Dictionary<string, object>;
            if (rootDict != null)
            {
                // A format that recognises the document returns even when it found no accounts, so
                // the link scan below does not run.
                if (FromAegis(rootDict, list)) return list;
                if (From2Fas(rootDict, list)) return list;
                if (FromBitwarden(rootDict, list)) return list;
            }
            // The scan runs for non-JSON text, for JSON arrays or scalars, and for JSON objects
            // that no format claimed. Each link ends at whitespace, a quote or an angle bracket.
            // The same link appearing twice gives two accounts.
            foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(text, "otpauth://[^\\s\"'<>]+"))
            {
                Account a = ParseUri(m.Value);
                if (a != null) list.Add(a);
            }
            return list;
        }

        public static Account ParseUri(string uriText)
        {
            if (string.IsNullOrEmpty(uriText)) return null;
            if (!uriText.StartsWith("otpauth://", StringComparison.OrdinalIgnoreCase)) return null;
            Uri uri; try { uri = new Uri(uriText); } catch { return null; }
            // Only time-based links become accounts; a counter-based (hotp) link gives null.
            if (!string.Equals(uri.Host, "totp", StringComparison.OrdinalIgnoreCase)) return null;
            string label = Uri.UnescapeDataString(uri.AbsolutePath.TrimStart('/'));
            string issuer = "";
            string secret = "";
            string algo = "SHA1";
            int digits = 6;
            int period = 30;

            if (!string.IsNullOrEmpty(uri.Query))
            {
                // Parameter names are case-insensitive. Pairs without '=' or with an empty name
                // are skipped, and a repeated name keeps its last value. Digits outside 6 to 10 or
                // a period outside 15 to 120 seconds silently keep the defaults of 6 and 30.
                foreach (string kv in uri.Query.TrimStart('?').Split('&'))
                {
                    int eq = kv.IndexOf('=');
                    if (eq <= 0) continue;
                    string k = kv.Substring(0, eq).Trim().ToLowerInvariant();
                    string v = Uri.UnescapeDataString(kv.Substring(eq + 1));
                    if (k == "secret") secret = v.Trim();
                    else if (k == "issuer") issuer = v.Trim();
                    else if (k == "algorithm") algo = NormAlgo(v);
                    else if (k == "digits") { int d; if (int.TryParse(v, out d) && d >= 6 && d <= 10) digits = d; }
                    else if (k == "period") { int p; if (int.TryParse(v, out p) && p >= 15 && p <= 120) period = p; }
                }
            }
            // A link without a secret gives null. A secret that fails decoding also ends in null
            // through the catch.
            if (secret.Length == 0) return null;
            try
            {
                return new Account
                {
                    Name = ComposeName(issuer, label),
                    Key = Totp.Base32Decode(secret),
                    Algo = algo,
                    Digits = digits,
                    Period = period
                };
            }
            catch { return null; }
        }

        // Aegis (plain JSON): { "db": { "entries": [ { type, name, issuer, info: { secret, algo, digits, period } } ] } }
        static bool FromAegis(Dictionary<string, object> root, List<Account> list)
        {
            // Returns false only when there is no db object, which lets the next format try. A db
            // without an entries array still returns true and adds nothing.
            Dictionary<string, object> db = Dict(root, "db");
            if (db == null) return false;
            object[] entries = Arr(db, "entries");
            if (entries == null) return true;
            foreach (object entryObj in entries)
            {
                Dictionary<string, object> entry = entryObj as Dictionary<string, object>;
                if (entry == null) continue;
                string type = Str(entry, "type");
                // A missing type reads as empty and is skipped along with non-TOTP types. A
                // missing info object gives an empty secret and is skipped as well.
                if (type.ToLowerInvariant() != "totp") continue;
                Dictionary<string, object> info = Dict(entry, "info");
                string secret = Str(info, "secret");
                if (secret.Length == 0) continue;
                // Digits and period fall back to 6 and 30 when they are absent or not whole
                // numbers.
                Account a = Make(Str(entry, "issuer"), Str(entry, "name"), secret, Str(info, "algo"), ToInt(info, "digits", 6), ToInt(info, "period", 30));
                if (a != null) list.Add(a);
            }
            return true;
        }

        // 2FAS: { "services": [ { name, issuer, secret: { seed } } ] }
        static bool From2Fas(Dictionary<string, object> root, List<Account> list)
        {
            // Claims the document whenever a services array exists, even an empty one.
            object[] services = Arr(root, "services");
            if (services == null) return false;
            foreach (object svcObj in services)
            {
                Dictionary<string, object> svc = svcObj as Dictionary<string, object>;
                if (svc == null) continue;
                // If secret is a string rather than an object, secretObj is null, both lookups
                // give empty text, and the service is skipped.
                Dictionary<string, object> secretObj = Dict(svc, "secret");
                string secret = Str(secretObj, "seed");
                // When seed is empty, a key named secret inside the same object is used instead.
                if (secret.Length == 0) secret = Str(secretObj, "secret");
                if (secret.Length == 0) continue;
                Account a = Make(Str(svc, "issuer"), Str(svc, "name"), secret, Str(secretObj, "algorithm"), ToInt(secretObj, "digits", 6), ToInt(secretObj, "period", 30));
                if (a != null) list.Add(a);
            }
            return true;
        }

        // Bitwarden export: { "items": [ { name, login: { totp } } ] } where totp maybe a bare secret or otpauth URI
        static bool FromBitwarden(Dictionary<string, object> root, List<Account> list)
        {
            // Items with no login object or an empty totp are skipped.
            object[] items = Arr(root, "items");
            if (items == null) return false;
            foreach (object itemObj in items)
            {
                Dictionary<string, object> item = itemObj as Dictionary<string, object>;
                if (item == null) continue;
                Dictionary<string, object> login = Dict(item, "login");
                string totp = Str(login, "totp");
                if (totp.Length == 0) continue;
                if (totp.StartsWith("otpauth://", StringComparison.OrdinalIgnoreCase))
                {
                    Account a = ParseUri(totp);
                    if (a != null) list.Add(a);
                }
                else
                {
                    // A bare secret carries no issuer or parameters, so the item name becomes the
                    // account name and SHA1, 6 digits and 30 seconds are assumed.
                    Account a = Make("", Str(item, "name"), totp, "SHA1", 6, 30);
                    if (a != null) list.Add(a);
                }
            }
            return true;
        }

        /// <summary>
        /// Unlike ParseUri, this replaces only a non-positive digits or period with the default and
        /// keeps any positive value as given. Any exception while building the account gives null.
        /// </summary>
        static Account Make(string issuer, string label, string secret, string algo, int digits, int period)
        {
            if (string.IsNullOrEmpty(secret)) return null;
            try
            {
                return new Account
                {
                    Name = ComposeName(issuer, label),
                    Key = Totp.Base32Decode(secret),
                    Algo = NormAlgo(algo),
                    Digits = digits > 0 ? digits : 6,
                    Period = period > 0 ? period : 30
                };
            }
            catch { return null; }
        }

        /// <summary>
        /// Drops everything up to the first colon in the label and joins issuer and account. With
        /// issuer Mail and label Mail:user the result is Mail - user, and with no issuer it is
        /// user. When the account part equals the issuer ignoring case, only the account part is
        /// kept. If both are empty the name is Imported Account.
        /// </summary>
        static string ComposeName(string issuer, string label)
        {
            string iss = (issuer ?? "").Trim();
            string lbl = (label ?? "").Trim();
            int colon = lbl.IndexOf(':');
            string local = colon >= 0 ? lbl.Substring(colon + 1).Trim() : lbl;
            if (iss.Length > 0 && local.Length > 0 && !local.Equals(iss, StringComparison.OrdinalIgnoreCase))
                return iss + " - " + local;
            if (local.Length > 0) return local;
            if (iss.Length > 0) return iss;
            return "Imported Account";
        }

        static string NormAlgo(string a)
        {
            // Case, dashes and slashes are ignored, so sha-256 and SHA/256 both give SHA256.
            // Anything unrecognised, including empty, becomes SHA1.
            a = (a ?? "").Trim().ToUpperInvariant().Replace("-", "").Replace("/", "");
            if (a == "SHA256") return "SHA256";
            if (a == "SHA512") return "SHA512";
            return "SHA1";
        }

        static Dictionary<string, object> Dict(Dictionary<string, object> d, string key)
        {
            if (d == null) return null;
            object o;
            if (!d.TryGetValue(key, out o)) return null;
            // JavaScriptSerializer returns JSON objects as Dictionary<string, object>, so a
            // missing key or a value of another type gives null.
            return o as Dictionary<string, object>;
        }

        static object[] Arr(Dictionary<string, object> d, string key)
        {
            if (d == null) return null;
            object o;
            if (!d.TryGetValue(key, out o)) return null;
            // JSON arrays arrive from JavaScriptSerializer as object[]; a missing key or any other
            // type gives null.
            return o as object[];
        }

        static string Str(Dictionary<string, object> d, string key)
        {
            if (d == null) return "";
            object o;
            if (!d.TryGetValue(key, out o) || o == null) return "";
            // Missing or null values give an empty string so that callers can test Length. Numbers
            // and booleans are formatted invariantly, so true becomes True.
            return Convert.ToString(o, CultureInfo.InvariantCulture);
        }

        static int ToInt(Dictionary<string, object> d, string key, int def)
        {
            if (d == null) return def;
            object o;
            if (!d.TryGetValue(key, out o) || o == null) return def;
            int v;
            // The value goes through text so that both JSON numbers and numeric strings such as
            // "8" parse. Fractional or non-numeric values fall back to def.
            return int.TryParse(Convert.ToString(o, CultureInfo.InvariantCulture), out v) ? v : def;
        }
    }
}
