using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SonoSaver.Base
{
    /// <summary>
    /// def a liz
    /// </summary>
    public class Lic
    {
        const char SEP = '¦';
        string m_key;
        int m_keyLen;
        int m_keyB;
        string m_keyStr;
        /// <summary>
        /// <para>
        /// Licensing class.
        /// </para>
        /// </summary>
        public Lic() : this("LICENSE_KEY_PLACEHOLDER")
        { }

        
        string m_appName = string.Empty;
        int m_appMainVerson = -1;
        int m_appSubVerson = -1;
        string m_userEmail = string.Empty;
        string m_userName = string.Empty;
        string m_sonosID = string.Empty;
        DateTime m_licDate = DateTime.MinValue;
        int m_licVersion = -1;
        /// <summary>
        /// <para>
        /// Licensing class.
        /// </para>
        /// </summary>
        /// <param name="key">
        /// Key for encryption.
        /// </param>
        public Lic(string key)
        {
            m_key = key;
            m_keyLen = m_key.Length;
            // Worked example for a 10-character key: ~10 = -11, -11 / 997 = 0 (C# truncates toward
            // zero), 0 - 1 = -1, -1 % 254 = -1, +1 = 0.
            m_keyB = ((~m_keyLen / 997 - 1) % 254) + 1;
        }
        /// <summary>
        /// <para>
        /// <c>string appName</c> - App name.
        /// </para>
        /// </summary>
        public string AppName
        {
            get { return m_appName; }
            set { m_appName = value; }
        }
        /// <summary>
        /// <para>
        /// <c>int appMainVerson</c> - App main version.
        /// </para>
        /// </summary>
        public int AppMainVersion
        {
            get { return m_appMainVerson; }
            set { m_appMainVerson =value; }
        }
        /// <summary>
        /// <para>
        /// <c>int appSubVersion</c> - App sub version.
        /// </para>
        /// </summary>
        public int AppSubVersion
        {
            get { return m_appSubVerson; }
            set { m_appSubVerson = value; }
        }
        /// <summary>
        /// <para>
        /// <c>string UserEmail</c> - users Email.
        /// </para>
        /// </summary>
        public string UserEmail
        {
            get { return m_userEmail; }
            set { m_userEmail = value; }
        }
        /// <summary>
        /// <para>
        /// <c>string UserName</c> - user's name.
        /// </para>
        /// </summary>
        public string UserName
        {
            get { return m_userName; }
            set { m_userName = value; }
        }
        /// <summary>
        /// <para>
        /// <c>string SonosID</c> - id of licensed sonos system.
        /// </para>
        /// </summary>
        public string SonosID
        {
            get { return m_sonosID; }
            set { m_sonosID = value; }
        }
        /// <summary>
        /// <para>
        /// <c>List&lt;string&gt; SonosIDs</c> - list of sonos systems the program is licensed for.
        /// </para>
        /// </summary>
        public List<string> SonosIDs
        {
            // An empty SonosID yields a list holding one empty string.
            get { return SonosID.Split(',').Select(id => id.Trim()).ToList(); }
        }
        /// <summary>
        /// <para>
        /// <c>DateTime LicDate</c> - date of licensing.
        /// </para>
        /// </summary>
        public DateTime LicDate
        {
            get { return m_licDate; }
            set { m_licDate = value; }
        }
        /// <summary>
        /// <para>
        /// <c>int LicVersion</c> - license file version.
        /// </para>
        /// </summary>
        public int LicVersion
        {
            get { return m_licVersion; }
            set { m_licVersion = value; }
        }
        /// <summary>
        /// <para>
        /// <c>string KeyStr</c> - liz as encrypted string.
        /// </para>
        /// </summary>
        public string KeyStr
        {
            get { return m_keyStr;  }
            set { m_keyStr = value; }
        }
        bool ReadString(string s)
        {
            // Fields are positional. Trailing fields left out keep their current values (-1,
            // empty, DateTime.MinValue). Non-numeric version fields throw FormatException.
            string[] ss = s.Split(SEP);
             if (ss.Length > 0)
                LicVersion = Convert.ToInt32(ss[0]);

            if (ss.Length > 1)
                LicDate = ConvertStringToDateTime(ss[1]);

            if (ss.Length > 2)
                AppName = ss[2];

            if (ss.Length > 3)
                AppMainVersion = Convert.ToInt32(ss[3]);

            if (ss.Length > 4)
                AppSubVersion = Convert.ToInt32(ss[4]);

            if (ss.Length > 5)
                UserEmail = ss[5];

            if (ss.Length > 6)
                UserName = ss[6];

            if (ss.Length > 7)
                SonosID = ss[7];

            return true;
        }
        string Modulate(string s)
        {
            int n = s.Length;
            char[] chs = s.ToCharArray();
            char cr;
            int i, k;

            char b = (char)m_keyB;
            string sr = string.Empty;


            for (i = k = 0; i < n; i++)
            {
                // The step depends only on i and n, so two strings of equal length get the same
                // sequence. That is what lets FromIntHexString decode by calling Modulate again.
                b = (char)((b + (i - n) - 1) % 254 + 1);
                cr = (char)(chs[i] ^ (b ^ m_key[k]));

                // If the XOR would give a zero char, the input char is kept instead, so the output
                // never holds '\0'. A second pass leaves that char unchanged too.
                sr += (cr == 0 ? chs[i] : cr).ToString();    // treat byte overruns

                k = k < m_keyLen ? k++ : 0;
            }

            return sr;
        }
       /// <summary>
       /// <para>
       /// Generate license data from encoded license.
       /// </para>
       /// </summary>
       /// <param name="s">
       /// Encoded license.
       /// </param>
       /// <returns>
       /// true - license decoded.
       /// </returns>
        public bool FromIntHexString(string s)
        {
            bool b = false;
            // Set before decoding, so KeyStr keeps the input even when decoding throws.
            KeyStr = s;
            try
            {
                // remove BASE64
                byte[] bytes;
                bytes = Convert.FromBase64String(s);
                s = System.Text.Encoding.UTF8.GetString(bytes);
                // separate check and codes
                string[] t = s.Split('g');
                string sr = string.Empty;
                uint u = uint.Parse(t[0], NumberStyles.HexNumber);
                for (int i = 1; i < t.Length; i++)
                    sr += ((char)int.Parse(t[i], NumberStyles.HexNumber)).ToString();

                string x = Modulate(sr);
                // The checksum is taken over the decoded plain text, not over the encoded input.
                if (u != GetCheckSum(x))
                    throw new Exception("Decryption of string '" + s + "' failed!");

                b = ReadString(x);
            }
            catch
            {
                throw new Exception("Decryption of string '" + s + "' failed!");
            }
            return b;
        }
        uint GetCheckSum(string s)
        {
            uint cs = 0x9CF95F;
            int i = 0;

            foreach (char c in s)
            {
                uint n = Convert.ToUInt32(c);
                // + binds tighter than ^, so this is n ^ ((n >> 3) + (i << 4) + 0x701A), wrapping
                // in uint. Example: 'A' (65) at i = 0 gives 65 ^ 0x7022 = 0x7063.
                cs += n ^ (n >> 3) + (uint)(i++ << 4) + 0x701A;
            }

            return cs;
        }
        /// <summary>
        /// <para>
        /// Convert dd.mm.yyyy string to DateTime value.
        /// </para>
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static DateTime ConvertStringToDateTime(string s)
        {
            // Needs day.month.year. Fewer than three parts throws IndexOutOfRangeException, and an
            // impossible date throws ArgumentOutOfRangeException.
            string[] ss = s.Split('.');

            return new DateTime(Convert.ToInt32(ss[2]),
                Convert.ToInt32(ss[1]),
                Convert.ToInt32(ss[0]));
        }
    }
}
