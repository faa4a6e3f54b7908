/*
 * Computes time-based one-time codes from Base32 secrets and keeps accounts, settings and a
 * licence under the user's application-data folder. Store.Load decrypts the account file with
 * DPAPI, parses pipe-separated lines into Account objects through Totp.Base32Decode, and migrates
 * a plain-text file once if no encrypted file exists. Store.Save writes the same line format back
 * through Base32Encode, so the two must stay in step. AppSettings reads and writes simple
 * key=value lines with defaults for anything missing or invalid. License.Load must run before
 * IsActivated is read; it checks the saved key against an RSA signature over the product id and
 * this PC's code, and ActivationForm feeds pasted keys to License.Activate.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Microsoft.Win32;

namespace TotpAuthenticator
{
    /// <summary>
    /// Follows the HOTP/TOTP scheme: the time step becomes an 8-byte big-endian counter, it is
    /// HMAC'd with the shared key, and the result is cut down to a decimal code.
    /// </summary>
    public static class Totp
    {
        /// <summary>
        /// Standard RFC 4648 Base32 alphabet, also reused by Store.Base32Encode and License.PcCode.
        /// </summary>
        public const string B32 = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";
        /// <summary>
        /// Spaces, dashes, case and '=' padding are ignored, so "abcd efgh==" decodes like
        /// "ABCDEFGH". Leftover bits that do not fill a byte are dropped.
        /// </summary>
        public static byte[] Base32Decode(string s)
        {
            s = s.Trim().Replace(" ", "").Replace("-", "").ToUpperInvariant().TrimEnd('=');
            if (s.Length == 0) throw new ArgumentException("Empty secret");
            int buffer = 0, bits = 0; var output = new List<byte>();
            foreach (char c in s)
            {
                int v = B32.IndexOf(c);
                if (v < 0) throw new ArgumentException("Invalid base32 char: " + c);   // validate FIRST
                // Only the low 13 bits of buffer are ever read, so the int wrapping on long
                // secrets does not change the output. Example "MY": M=12, Y=24,
                // buffer=12<<5|24=408, bits=10, then bits=2 and the byte is 408>>2=102.
                buffer = (buffer << 5) | v; bits += 5;
                if (bits >= 8) { bits -= 8; output.Add((byte)((buffer >> bits) & 0xFF)); }
            }
            return output.ToArray();
        }
        public static string Generate(byte[] key, long unixTime, int period, int digits)
        { return Generate(key, unixTime, period, digits, "SHA1"); }
        public static string Generate(byte[] key, long unixTime, int period, int digits, string algo)
        {
            // Integer division gives the time step number, e.g. unixTime 59 with period 30 gives
            // counter 1, so every code lasts exactly one period.
            long counter = unixTime / period;
            byte[] c = BitConverter.GetBytes(counter);
            // The counter must be big-endian for standard-compatible codes, and GetBytes follows
            // machine byte order.
            if (BitConverter.IsLittleEndian) Array.Reverse(c);
            HMAC hmac;
            if (algo == "SHA256") hmac = new HMACSHA256(key);
            else if (algo == "SHA512") hmac = new HMACSHA512(key);
            else hmac = new HMACSHA1(key);
            using (hmac)
            {
                byte[] hash = hmac.ComputeHash(c);
                // Dynamic truncation: the low nibble of the last hash byte (0 to 15) picks where
                // four bytes are read, which always stays inside even the 20-byte SHA1 hash.
                int offset = hash[hash.Length - 1] & 0x0F;
                // Masking the top byte with 0x7F clears the sign bit so bin is never negative
                // before the modulo.
                int bin = ((hash[offset] & 0x7F) << 24) | (hash[offset + 1] << 16) | (hash[offset + 2] << 8) | hash[offset + 3];
                // mod becomes 10^digits, e.g. 1000000 for 6 digits. It is a long, as 10^10 for 10
                // digits does not fit in an int.
                long mod = 1; for (int i = 0; i < digits; i++) mod *= 10;
                // The zero-filled format pads short results, e.g. 1234 with 6 digits becomes
                // "001234".
                return (bin % mod).ToString(new string('0', digits));
            }
        }
        /// <summary>
        /// Returns 1 to period, never 0: at an exact step boundary now % period is 0 and the result
        /// is the full period.
        /// </summary>
        public static int SecondsRemaining(int period)
        { return period - (int)(DateTimeOffset.UtcNow.ToUnixTimeSeconds() % period); }
    }

    /// <summary>
    /// Field defaults are what ParseLines keeps when an option is absent or out of range, and what
    /// Save omits from the file.
    /// </summary>
    public class Account
    {
        public string Name;
        public byte[] Key;
        public string Algo = "SHA1";   // SHA1 | SHA256 | SHA512
        public int Digits = 6;         // 6-10
        public int Period = 30;        // seconds
        public bool Pinned;
    }

    public class Store
    {
        /// <summary>
        /// Shared root folder for accounts, settings and the licence file.
        /// </summary>
        public static string Dir
        { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TOTPAuthenticator"); } }
        static string File_ { get { return Path.Combine(Dir, "accounts.dat"); } }
        static string LegacyFile_ { get { return Path.Combine(Dir, "accounts.txt"); } }
        /// <summary>
        /// Extra DPAPI entropy. Protect and Unprotect must use the same bytes, or existing account
        /// files can no longer be read.
        /// </summary>
        static readonly byte[] Entropy = System.Text.Encoding.UTF8.GetBytes("ENTROPY_PLACEHOLDER");

        /// <summary>
        /// Never throws. Any failure, such as a file from another user that DPAPI cannot decrypt,
        /// yields an empty list, so callers cannot tell a missing file from an unreadable one.
        /// </summary>
        public static List<Account> Load()
        {
            var list = new List<Account>();
            try
            {
                // The encrypted file wins, and the legacy file is only read when no encrypted file
                // exists.
                if (File.Exists(File_))
                {
                    byte[] enc = File.ReadAllBytes(File_);
                    byte[] dec = ProtectedData.Unprotect(enc, Entropy, DataProtectionScope.CurrentUser);
                    var text = System.Text.Encoding.UTF8.GetString(dec);
                    ParseLines(text, list);
                }
                else if (File.Exists(LegacyFile_))
                {
                    // migrate plain accounts.txt -> encrypted, then remove the plain file
                    ParseLines(File.ReadAllText(LegacyFile_), list);
                    // Save can throw; the outer catch then skips the delete, so the plain file
                    // remains for the next attempt.
                    if (list.Count > 0) Save(list);
                    // The legacy file is removed even when it held no valid accounts.
                    SecureDelete(LegacyFile_);
                }
            }
            catch { }
            return list;
        }

        /// <summary>
        /// Line format is Name|Base32Secret|options, where options are optional and separated by
        /// ';'. Invalid lines are skipped one by one rather than aborting the whole load.
        /// </summary>
        static void ParseLines(string text, List<Account> list)
        {
            // Splitting on '\n' and trimming '\r' accepts both LF and CRLF files.
            foreach (var raw in text.Split('\n'))
            {
                var line = raw.TrimEnd('\r');
                if (string.IsNullOrWhiteSpace(line)) continue;
                var parts = line.Split('|');
                // A line needs at least a name and a secret field, and the name must not be empty.
                if (parts.Length < 2 || parts[0].Length == 0) continue;
                try
                {
                    // Base32Decode throws on bad or empty secrets, and the per-line catch then
                    // drops just this account.
                    var a = new Account { Name = parts[0], Key = Totp.Base32Decode(parts[1]) };
                    if (parts.Length >= 3)   // options: algo=SHA256;digits=8;period=60
                    {
                        foreach (var opt in parts[2].Split(';'))
                        {
                            int k = opt.IndexOf('=');
                            if (k <= 0) continue;
                            var key = opt.Substring(0, k).Trim().ToLowerInvariant();
                            var val = opt.Substring(k + 1).Trim();
                            // Unknown keys or out-of-range values are ignored silently, leaving
                            // the defaults: digits 6 to 10, period 15 to 120 seconds, algo only
                            // the three names Generate accepts.
                            if (key == "algo" && (val == "SHA1" || val == "SHA256" || val == "SHA512")) a.Algo = val;
                            else if (key == "digits") { int d; if (int.TryParse(val, out d) && d >= 6 && d <= 10) a.Digits = d; }
                            else if (key == "period") { int p; if (int.TryParse(val, out p) && p >= 15 && p <= 120) a.Period = p; }
                            else if (key == "pinned") { a.Pinned = val == "1"; }
                        }
                    }
                    list.Add(a);
                }
                catch { }
            }
        }

        /// <summary>
        /// Rewrites the whole file each time, so the list passed in becomes the full stored set.
        /// Exceptions from file access or DPAPI reach the caller.
        /// </summary>
        public static void Save(List<Account> accounts)
        {
            // DPAPI-protect (current user) so it can't be decrypted on another PC/profile
            Directory.CreateDirectory(Dir);
            var sb = new StringBuilder();
            foreach (var a in accounts)
            {
                sb.Append(a.Name).Append('|').Append(Base32Encode(a.Key));
                var opts = new StringBuilder();
                // Only non-default options are written, mirroring ParseLines; an account with all
                // defaults becomes just "Name|SECRET".
                if (a.Algo != "SHA1") opts.Append("algo=").Append(a.Algo).Append(';');
                if (a.Digits != 6) opts.Append("digits=").Append(a.Digits).Append(';');
                if (a.Period != 30) opts.Append("period=").Append(a.Period).Append(';');
                if (a.Pinned) opts.Append("pinned=1;");
                // The trailing ';' is removed, and the options field is added only when there is
                // something in it.
                if (opts.Length > 0) sb.Append('|').Append(opts.ToString().TrimEnd(';'));
                sb.AppendLine();
            }
            byte[] plain = Encoding.UTF8.GetBytes(sb.ToString());
            // CurrentUser scope means only the same Windows user can decrypt it, through
            // Store.Load.
            byte[] enc = ProtectedData.Protect(plain, Entropy, DataProtectionScope.CurrentUser);
            File.WriteAllBytes(File_, enc);
        }

        /// <summary>
        /// Overwrites the file with random bytes, 64 longer than its current size, before deleting
        /// it. Any error is ignored, and the file may then remain.
        /// </summary>
        static void SecureDelete(string path)
        {
            try
            {
                int len = (int)new FileInfo(path).Length + 64;
                var junk = new byte[len]; new Random().NextBytes(junk);
                File.WriteAllBytes(path, junk);
                File.Delete(path);
            }
            catch { }
        }

        /// <summary>
        /// Produces no '=' padding, which Base32Decode does not need.
        /// </summary>
        public static string Base32Encode(byte[] data)
        {
            var sb = new StringBuilder(); int buffer = 0, bits = 0;
            foreach (byte b in data)
            {
                buffer = (buffer << 8) | b; bits += 8;
                while (bits >= 5) { bits -= 5; sb.Append(Totp.B32[(buffer >> bits) & 31]); }
            }
            // Remaining bits are left-aligned with zero fill. Example: one byte 102 gives 'M'
            // (102>>3=12), then (102<<2)&31=24 gives 'Y', and decoding "MY" returns 102.
            if (bits > 0) sb.Append(Totp.B32[(buffer << (5 - bits)) & 31]);
            return sb.ToString();
        }
    }

    /// <summary>
    /// All fields have usable defaults, so a missing or partly bad settings file still loads.
    /// </summary>
    public class AppSettings
    {
        public bool TrayEnabled = true;
        public bool StartWithWindows = false;
        public int HkMods = 3;                 // Ctrl+Alt
        public int HkKey = 65;                 // 'A'
        public bool WinSaved = false;          // window bounds remembered across reopens
        public int WinX = 0;
        public int WinY = 0;
        public int WinW = 900;
        public int WinH = 640;
        public bool WinMax = false;
        public string PinHash = "";            // hash of the PIN (empty = no PIN)
        public string Lang = "en";             // "en" or "ur"
        /// <summary>
        /// Static and set only by Load when the file is missing; nothing shown resets it.
        /// </summary>
        public static bool WasFirstRun = false;   // true if no settings file existed (fresh install)
        static string File_ { get { return Path.Combine(Store.Dir, "settings.txt"); } }
        /// <summary>
        /// Keys are matched without regard to case. Unparsable numbers keep the default, and read
        /// errors return whatever was parsed so far.
        /// </summary>
        public static AppSettings Load()
        {
            var s = new AppSettings();
            try
            {
                if (!File.Exists(File_)) { WasFirstRun = true; return s; }
                foreach (var raw in File.ReadAllLines(File_))
                {
                    int k = raw.IndexOf('=');
                    if (k <= 0) continue;
                    var key = raw.Substring(0, k).Trim().ToLowerInvariant();
                    var val = raw.Substring(k + 1).Trim(); var lv = val.ToLowerInvariant();
                    // tray stays on unless it is explicitly "0" or "false", while the other flags
                    // are on only for "1" or "true".
                    if (key == "tray") s.TrayEnabled = (lv != "0" && lv != "false");
                    else if (key == "autostart") s.StartWithWindows = (lv == "1" || lv == "true");
                    else if (key == "hkmods") { int m; if (int.TryParse(val, out m)) s.HkMods = m; }
                    else if (key == "hkkey") { int c; if (int.TryParse(val, out c)) s.HkKey = c; }
                    else if (key == "winx") { int v; if (int.TryParse(val, out v)) s.WinX = v; }
                    else if (key == "winy") { int v; if (int.TryParse(val, out v)) s.WinY = v; }
                    else if (key == "winw") { int v; if (int.TryParse(val, out v) && v > 0) s.WinW = v; }
                    else if (key == "winh") { int v; if (int.TryParse(val, out v) && v > 0) s.WinH = v; }
                    else if (key == "winmax") { s.WinMax = (lv == "1" || lv == "true"); }
                    else if (key == "winsaved") { s.WinSaved = (lv == "1" || lv == "true"); }
                    else if (key == "pinhash") { s.PinHash = val; }
                    else if (key == "lang") { s.Lang = (val == "ur") ? "ur" : "en"; }
                }
            }
            catch { }
            return s;
        }
        /// <summary>
        /// Writes every field on each call, so the file is always complete. Failures are swallowed
        /// and the previous file then remains.
        /// </summary>
        public void Save()
        {
            try
            {
                Directory.CreateDirectory(Store.Dir);
                File.WriteAllText(File_, "tray=" + (TrayEnabled ? "1" : "0") + "\r\nautostart=" + (StartWithWindows ? "1" : "0")
                    + "\r\nhkmods=" + HkMods + "\r\nhkkey=" + HkKey
                    + "\r\nwinsaved=" + (WinSaved ? "1" : "0") + "\r\nwinx=" + WinX + "\r\nwiny=" + WinY
                    + "\r\nwinw=" + WinW + "\r\nwinh=" + WinH + "\r\nwinmax=" + (WinMax ? "1" : "0")
                    + "\r\npinhash=" + PinHash + "\r\nlang=" + Lang + "\r\n");
            }
            catch { }
        }
    }

    /// <summary>Free-tier license. Each PC gets its own PC Code; a signed key bound to that
    /// code is verified offline with the embedded RSA public key.</summary>
    public static class License
    {
        /// <summary>
        /// Computed once when the class is first used, from Store.Dir.
        /// </summary>
        static readonly string LicenseFile_ = Path.Combine(Store.Dir, "license.txt");
        public static string ActivatedKey = "";
        public static string LicenseName = "";                        // 2nd line of license.txt
        public static bool IsActivated = false;
        public const string ProductId = "EasyAuthenticator";
        const string PubKey = "<RSAKeyValue><Modulus>zVxJwG7QXDKWvBP/7/Vq+qpxQlrtfHJ/QJHtOqhQB7jVJIyvNFgFyDaaoUb2DolfrbGt9sqfkmVqzFK1UfRsKfJ4ZfLh6oDGqOaxsempn6lQv5C06AX6UvjvAkB4GTns7Lid/YAugAQqXEs+xhQmqX4uNTS6podUIe/8xeJ7SaTuZIbKY7cro8NH79MQ/QVjtVWxdVfuy2Th4+Hk0Au35oppgBf2KgHoilbK+5KN24Lm83G/e4gOWqD/YIRo1iR6CGqFcSqClVMkg2mkKg/Maue7zySTE4hfV3s86BzWfGET4nfr48djVdbAjEoibvKdni3Ux6rpXMDVZhYUNVUmjQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        public const int FreeLimit = 10;                              // free-tier account cap

        /// <summary>
        /// Resets state first, so calling Load again cannot keep an old activation. The licence
        /// name defaults to the Windows user name.
        /// </summary>
        public static void Load()
        {
            IsActivated = false; ActivatedKey = ""; LicenseName = Environment.UserName;
            try
            {
                if (!File.Exists(LicenseFile_)) return;
                var lines = File.ReadAllLines(LicenseFile_);
                if (lines.Length < 1) return;
                // The key is checked against this PC's code on every load, so a licence file
                // copied to another machine loads as not activated.
                if (VerifyKey(lines[0], ProductId, PcCode())) { ActivatedKey = lines[0].Trim(); IsActivated = true; }
                // The name line is applied even when the key fails verification.
                if (lines.Length >= 2 && lines[1].Trim().Length > 0) LicenseName = lines[1].Trim();   // Name:
            }
            catch { IsActivated = false; }   // any read/format error -> free
        }

        /// <summary>Stable 10-char PC Code derived from the Windows MachineGuid (empty if unavailable). No key material in it.</summary>
        public static string PcCode()
        {
            // A missing key or read error falls back to an empty guid instead of failing, so a
            // code is always returned.
            string guid;
            try
            {
                using (var k = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
                    guid = k == null ? "" : Convert.ToString(k.GetValue("MachineGuid"));
            }
            catch { guid = ""; }
            using (var sha = SHA256.Create())
            {
                // The fixed prefix separates this hash from other uses of the same MachineGuid.
                var h = sha.ComputeHash(Encoding.UTF8.GetBytes("EasyAuthPcCode|" + guid));
                var sb = new StringBuilder();
                // Each of the first five hash bytes gives two characters: the low 5 bits index the
                // full alphabet, and the top 3 bits give one of the first eight letters. Example:
                // byte 197 gives index 5 'F' and index 6 'G'.
                for (int i = 0; i < 5; i++) sb.Append(Totp.B32[h[i] & 31]).Append(Totp.B32[(h[i] >> 5) & 7]); // 10 chars
                return sb.ToString(0, 5) + "-" + sb.ToString(5, 5);
            }
        }

        public static string PurchaseUrl
        {
            get { return "https://shop.example/purchasekey/?pc=" + PcCode(); }   // pcCode passed every time
        }

        // Strip whitespace/line wraps and dashes, map _ -> / and . -> +, pad for FromBase64String.
        static string NormalizeKey(string key)
        {
            if (key == null) return "";
            var k = Regex.Replace(key, @"\s|-", "");
            k = k.Replace('_', '/').Replace('.', '+');
            // Restores Base64 padding, e.g. a length of 10 leaves remainder 2, so "==" is
            // appended.
            int m = k.Length % 4; if (m > 0) k += new string('=', 4 - m);
            return k;
        }

        /// <summary>
        /// The key is a Base64 RSA signature over "productId|PCCODE", hashed with SHA-256. Any
        /// decode or crypto error returns false instead of throwing.
        /// </summary>
        public static bool VerifyKey(string key, string productId, string pcCode)
        {
            try
            {
                var k = NormalizeKey(key);
                if (k.Length == 0) return false;
                var sig = Convert.FromBase64String(k);
                using (var rsa = new RSACryptoServiceProvider(2048))
                {
                    rsa.FromXmlString(PubKey);
                    // The PC code is normalised before signing, so the dashed and undashed forms
                    // verify alike.
                    var data = Encoding.UTF8.GetBytes(productId + "|" + Normalize(pcCode));
                    return rsa.VerifyData(data, new SHA256CryptoServiceProvider(), sig);
                }
            }
            catch { return false; }
        }

        /// <summary>Normalize a PC code: uppercase + strip non-alphanumerics, so XXXXX-XXXXX and XXXXXXXXXX match.</summary>
        public static string Normalize(string code)
        {
            if (code == null) return "";
            var sb = new StringBuilder();
            foreach (var c in code.ToUpperInvariant()) if (char.IsLetterOrDigit(c)) sb.Append(c);
            return sb.ToString();
        }

        /// <summary>
        /// Stores the normalised key so that later loads verify the same text. A failed file write
        /// is ignored, leaving the activation valid only until the next Load.
        /// </summary>
        public static bool Activate(string key)
        {
            if (!VerifyKey(key, ProductId, PcCode())) return false;
            ActivatedKey = NormalizeKey(key); IsActivated = true;
            try { Directory.CreateDirectory(Store.Dir); File.WriteAllLines(LicenseFile_, new[] { ActivatedKey, LicenseName }); } catch { }
            return true;
        }

        /// <summary>Re-write license file preserving key + current LicenseName.</summary>
        public static void SaveName()
        {
            // If no key is active, an empty first line is written, and Load then treats the
            // licence as not activated.
            try { Directory.CreateDirectory(Store.Dir); File.WriteAllLines(LicenseFile_, new[] { ActivatedKey, LicenseName }); } catch { }
        }
    }

    /// <summary>
    /// Modal dialog: it shows this PC's code, opens the purchase page, and closes with OK only
    /// after License.Activate accepts the pasted key.
    /// </summary>
    public class ActivationForm : Form
    {
        readonly TextBox keyBox_ = new TextBox();
        public ActivationForm()
        {
            this.Text = "Activate License";
            FormBorderStyle = FormBorderStyle.FixedDialog; MaximizeBox = false; MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent; ClientSize = new Size(460, 260);
            BackColor = Color.White;

            var captionLbl = new Label { Text = "Your PC code (auto-attached when you buy):", Font = new Font("Segoe UI", 9.5f, FontStyle.Bold) };
            captionLbl.SetBounds(16, 14, 300, 20);
            // A read-only label showing the same code that VerifyKey checks against.
            var codeBox = new Label { Text = License.PcCode(), Font = new Font("Consolas", 13f, FontStyle.Bold), ForeColor = UiTheme.AccentText };
            codeBox.SetBounds(16, 36, 240, 26);
            var buyBtn = new Button { Text = "Get Key / Buy", Font = new Font("Segoe UI", 9.5f, FontStyle.Bold) };
            buyBtn.SetBounds(320, 34, 124, 28);
            buyBtn.Click += delegate
            {
                // The browser is opened through the shell. On failure the URL is shown so it can
                // be copied by hand.
                try { Process.Start(License.PurchaseUrl); }
                catch (Exception ex) { MessageBox.Show(this, "Could not open the browser: " + ex.Message + "\nURL: " + License.PurchaseUrl, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning); }
            };

            var hint = new Label { Text = "Click \"Get Key / Buy\" to purchase your key (opens the website).\nWhen you receive it, paste it below and click Activate:", Font = new Font("Segoe UI", 9f) };
            hint.ForeColor = UiTheme.TextGray;
            hint.SetBounds(16, 70, 428, 34);

            keyBox_.Multiline = true; keyBox_.ScrollBars = ScrollBars.Vertical;
            keyBox_.Font = new Font("Consolas", 8.5f); keyBox_.SetBounds(16, 108, 428, 90);

            var ok = new Button { Text = "Activate" };
            ok.SetBounds(254, 212, 90, 30);
            ok.Click += delegate
            {
                // A rejected key keeps the dialog open so the user can correct it.
                if (License.Activate(keyBox_.Text)) { DialogResult = DialogResult.OK; Close(); }
                else MessageBox.Show(this, "Invalid key for this PC. Check the key and your PC code.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            };
            var cancel = new Button { Text = "Cancel" };
            cancel.SetBounds(352, 212, 90, 30);
            cancel.Click += delegate { DialogResult = DialogResult.Cancel; Close(); };

            Controls.Add(captionLbl); Controls.Add(codeBox); Controls.Add(buyBtn);
            Controls.Add(hint); Controls.Add(keyBox_); Controls.Add(ok); Controls.Add(cancel);
            // The multiline key box does not accept Return by default, so Enter triggers Activate
            // and Esc cancels.
            AcceptButton = ok; CancelButton = cancel;
        }
    }
}
