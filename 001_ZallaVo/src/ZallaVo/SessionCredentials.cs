/*
 * Holds the Exchange login settings of one session in one of two modes: Web (username, password
 * and domain) or OAuth2 (token plus account name and address). It picks the server URL from either
 * a manual URL or an autodiscovered one that is tied to the domain and username it was found for.
 * GetHash turns the identity and URL into a normalized string key. RegSave, RegLoad, RegClear and
 * IsRegSaved keep an encrypted copy under the current user's registry hive in one
 * semicolon-delimited layout. Loading also passes the saved contacts folder id and name back to
 * the session through OnRegLoaded.
 */
using System;
using System.Linq;
using Microsoft.Win32;

namespace ZallaVo
{
    /// <summary>
    /// Register-saved parameters
    /// </summary>
    public class SessionCredentials
    {
        private const string MODULENAME = "SessionCredentials";
        private const string URL_OFFICE365 = "https://outlook.office365.com/EWS/Exchange.asmx";
        /// <summary>
        /// Resolved through the owning session on every use, so logging works only once that
        /// session's library is set up.
        /// </summary>
        private JaldaRel.IO.Log Log { get { return m_session.Lib.Log; } }

        /// <summary>
        /// type of session credentials
        /// </summary>
        public enum EType : int
        {
            Web = 0,
            OAuth2 = 1,
        }

        /// <summary>
        /// Remembers the domain and username in effect when the URL was found, so a later change to
        /// either one makes the URL stale.
        /// </summary>
        private class CAutodiscoveredUrl
        {
            public readonly string Url;
            public readonly string UsedDomain;
            public readonly string UsedUsername;
            public CAutodiscoveredUrl(string sUrl, string sUsedDomain, string sUsedUsername)
            {
                Url = sUrl;
                UsedDomain = sUsedDomain;
                UsedUsername = sUsedUsername;
            }
        }

        private Session m_session;
        private EType m_eType;
        private string m_sDomain;
        private string m_sUsername;
        private string m_sPassword;
        private string m_sOAuth2Token;
        private string m_sOAuth2AccountName;
        private string m_sOAuth2AccountAddress;
        private string m_sManualUrl;
        private CAutodiscoveredUrl m_oAutodiscovered;
        private bool m_bRememberCredentials = true;
        /// <summary>
        /// Key and IV shared by RegSave_ToBinary and RegLoad; a stored blob is decrypted with the
        /// same pair it was encrypted with.
        /// </summary>
        private readonly byte[] CRYPTO_KEY = new byte[32] /* placeholder key */;
        private readonly byte[] CRYPTO_IV = new byte[16] /* placeholder IV */;

        /// <summary>
        /// type of session credentials
        /// </summary>
        public EType eType
        {
            get { return m_eType; }
            set { SetType(value); }
        }
        /// <summary>
        /// user name for email access
        /// </summary>
        public string Username { get { return m_sUsername; } set { m_sUsername = value; } }
        /// <summary>
        /// password for email access
        /// </summary>
        public string Password { get { return m_sPassword; } set { m_sPassword = value; } }
        /// <summary>
        /// Active directory domain for email access
        /// </summary>
        public string Domain { get { return m_sDomain; } set { m_sDomain = value; } }
        /// <summary>
        /// OAuth2 token
        /// </summary>
        public string OAuth2Token { get { return m_sOAuth2Token; } set { m_sOAuth2Token = value; } }
        /// <summary>
        /// username of account which OAuth2 token was sent for
        /// </summary>
        public string OAuth2AccountName { get { return m_sOAuth2AccountName; } internal set { m_sOAuth2AccountName = value; } }
        /// <summary>
        /// email address of account which OAuth2 token was sent for
        /// </summary>
        public string OAuth2AccountAddress { get { return m_sOAuth2AccountAddress; } internal set { m_sOAuth2AccountAddress = value; } }
        /// <summary>
        /// returns account display name, using m_sOAuth2AccountName, m_sOAuth2AccountAddress and m_sOAuth2Token
        /// </summary>
        public string OAuth2AccountDisplayName
        {
            get
            {
                // Order of precedence: no token gives null, then the address, then the name; a
                // token with neither gives an empty string rather than null.
                if (String.IsNullOrEmpty(OAuth2Token))
                    return null;
                if (!String.IsNullOrEmpty(OAuth2AccountAddress))
                    return OAuth2AccountAddress;
                if (!String.IsNullOrEmpty(OAuth2AccountName))
                    return OAuth2AccountName;
                return string.Empty;
            }
        }
        /// <summary>
        /// Uses exact, case-sensitive string equality. Example: a URL found for user "bob" stops
        /// counting as valid once Username becomes "alice" or "Bob".
        /// </summary>
        private bool IsAutodiscoveredUrlValid { get { return m_oAutodiscovered != null && m_oAutodiscovered.UsedDomain == m_sDomain && m_oAutodiscovered.UsedUsername == m_sUsername; } }
        /// <summary>
        /// URL of Exchange server automatically disovered by domain and username
        /// </summary>
        public string AutodiscoveredUrl
        {
            // A stale URL reads as null, so Url falls back to null and IsAutoDiscoverRequired
            // turns true unless a manual URL is set.
            get { return IsAutodiscoveredUrlValid ? m_oAutodiscovered.Url : null; } 
            // Captures the current domain and username, so set those before assigning the URL;
            // null or empty forgets the URL.
            internal set { m_oAutodiscovered = String.IsNullOrEmpty(value) ? null : new CAutodiscoveredUrl(value, m_sDomain, m_sUsername); }
        }
        /// <summary>
        /// URL of Exchange server manually defined by user
        /// </summary>
        public string ManualUrl { get { return m_sManualUrl; } set { m_sManualUrl = value; } }
        /// <summary>
        /// manual or autodiscovered URL
        /// </summary>
        public string Url { get { return String.IsNullOrEmpty(ManualUrl) ? AutodiscoveredUrl : ManualUrl; } }
        /// <summary>
        /// true if Url is Office365 url
        /// </summary>
        public bool Url_IsOffice365 { get { return String.Compare(Url ?? string.Empty, URL_OFFICE365, true) == 0; } }
        /// <summary>
        /// true if Url should be detected by Autodiscover webservice request
        /// </summary>
        public bool IsAutoDiscoverRequired { get { return String.IsNullOrEmpty(Url); } }
        /// <summary>
        /// save those settings in register
        /// </summary>
        public bool IsRememberCredentials { get { return m_bRememberCredentials; } set { m_bRememberCredentials = value; } }
        /// <summary>
        /// true if all necessary data defined
        /// </summary>
        public bool IsValid
        {
            get 
            {
                // Web needs both username and password, while the domain is optional; OAuth2 needs
                // only the token.
                switch (m_eType)
                {
                    case EType.Web:
                        return !String.IsNullOrEmpty(Username) 
                            && !String.IsNullOrEmpty(Password);
                    case EType.OAuth2:
                        return !String.IsNullOrEmpty(OAuth2Token);
                    default:
                        throw new Exception("Invalid eType = " + m_eType.ToString());
                }
            }
        }

        /// <summary>
        /// constructor
        /// </summary>
        internal SessionCredentials(Session session)
        {
            m_session = session;
        }

        /// <summary>
        /// clear data
        /// </summary>
        public void Clear()
        {
            m_eType = eType;
            // The type is kept; every other field goes back to its initial value, including
            // remembering, which returns to true.
            m_sDomain = null;
            m_sUsername = null;
            m_sPassword = null;
            m_sOAuth2Token = null;
            m_sOAuth2AccountName = null;
            m_sOAuth2AccountAddress = null;
            m_bRememberCredentials = true;
            m_sManualUrl = null;
            m_oAutodiscovered = null;
        }

        /// <summary>
        /// clear data and set given eType
        /// </summary>
        public void ClearEx(EType eType)
        {
            // Forcing SetType reapplies the OAuth2 defaults even when the type does not change.
            Clear();
            SetType(eType, true);
        }

        private void SetType(EType value, bool force = false)
        {
            // Assigning the current type through eType changes nothing; assigning a different type
            // wipes all credentials and URLs first.
            if (m_eType != value || force)
            {
                Clear();
                m_eType = value;

                // OAuth2 presets the manual URL to the Office 365 endpoint, so Url resolves
                // without autodiscovery, and it turns remembering back on.
                if (value == EType.OAuth2)
                {
                    m_sManualUrl = URL_OFFICE365;
                    m_bRememberCredentials = true;
                }
            }
        }

        /// <summary>
        /// builds hash for current username/domain/url
        /// </summary>
        public string GetHash()
        {
            // Uses the effective Url: the manual URL if set, else a still-valid autodiscovered
            // one, else null, which hashes as empty.
            return GetHashEx(Url);
        }
        internal string GetHashEx(string sCustomUrl)
        {
            switch (m_eType)
            {
                case EType.Web:
                    return BuildHashBasic(Username, Domain, sCustomUrl);
                case EType.OAuth2:
                    return BuildHashOAuth2(OAuth2AccountName, OAuth2AccountAddress, sCustomUrl, OAuth2Token);
                default:
                    throw new Exception("Invalid m_eType (" + m_eType.ToString() + ")");
            }
        }
        private static string BuildHashBasic(string sUsername, string sDomain, string sServerUrl)
        {
            // Without a username there is no identity to key on, so the hash is empty whatever the
            // domain and URL are.
            if (String.IsNullOrEmpty(sUsername))
                return string.Empty;
            return String.Format(
                "{0}\n{1}\n{2}\n{3}",
                SessionCredentials.EType.Web.ToString(), 
                (!Tools.IsEmailAddress(sUsername) ? sUsername : sUsername.ToLower()),
                (sDomain == null ? string.Empty : sDomain.ToUpper()),
                (sServerUrl == null ? string.Empty : sServerUrl.ToUpper())
                );
        }
        private static string BuildHashOAuth2(string sOAuth2AccountName, string sOAuth2AccountAddress, string sServerUrl, string sOAuth2Token)
        {
            string sAccountOrToken = null;

            // The address wins over the name, and the name wins over the raw token; prefixes E:,
            // N: and T: keep the three kinds from colliding. The address is lowercased, while the
            // name and token keep their case.
            if (!String.IsNullOrEmpty(sOAuth2AccountAddress))
                sAccountOrToken = "E:" + sOAuth2AccountAddress.ToLower();
            else if (!String.IsNullOrEmpty(sOAuth2AccountName))
                sAccountOrToken = "N:" + sOAuth2AccountName;
            else if (!String.IsNullOrEmpty(sOAuth2Token))
                sAccountOrToken = "T:" + sOAuth2Token;

            // No address, name or token means no identity, so the hash is empty.
            if (String.IsNullOrEmpty(sAccountOrToken))
                return string.Empty;

            return String.Format(
                "{0}\n{1}\n{2}",
                SessionCredentials.EType.OAuth2.ToString(),
                sAccountOrToken,
                (sServerUrl == null ? string.Empty : sServerUrl.ToUpper())
                );
        }

        /// <summary>
        /// save settings into register
        /// </summary>
        public bool RegSave(string sRegPath, string sRegName)
        {
            byte[] arData = null;
            RegistryKey objKey = null;

            // With remembering off, saving means deleting any earlier stored value, and the result
            // is whatever RegClear returns.
            if (!m_bRememberCredentials)
                return RegClear(sRegPath, sRegName);

            arData = RegSave_ToBinary();
            if( arData == null )
                return false;

            try
            {
                // CreateSubKey opens the key under HKEY_CURRENT_USER or creates it; any registry
                // failure is logged and reported as false.
                objKey = Registry.CurrentUser.CreateSubKey(sRegPath);
                objKey.SetValue(sRegName, arData, RegistryValueKind.Binary);
            }
            catch (Exception ex)
            {
                Log.Error("SessionCredentials.RegSave", ex, sRegPath + "\\" + sRegName);
                return false;
            }
            finally
            {
                if (objKey != null)
                    objKey.Dispose();
            }
            return true;
        }
        private byte[] RegSave_ToBinary()
        {
            string[] arData = null;
            string sTemp = string.Empty;
            byte[] arBin = null;

            // The position of each field is the stored layout, and RegLoad reads fields by index,
            // so new fields belong at the end with the length check there updated. The
            // autodiscovered URL is stored only while it is still valid, and slots 6 and 7 come
            // from the session.
            arData = new string[]{
                m_sDomain,
                m_sUsername,
                m_sPassword,
                m_bRememberCredentials ? "1" : "0",
                m_sManualUrl,
                IsAutodiscoveredUrlValid ? m_oAutodiscovered.Url : null,
                m_session.ContactsFolderInnerID,
                m_session.ContactsFolderDisplayName,
                ((int)m_eType).ToString(),
                m_sOAuth2Token,
                m_sOAuth2AccountName,
                m_sOAuth2AccountAddress
            };
            for (int i = 0; i < arData.Length; i++)
            {
                // Null is stored as empty, so it comes back from RegLoad as an empty string, not
                // null.
                string sLine = arData[i] ?? string.Empty;
                // Backslashes are escaped before semicolons; the other order would double the
                // backslash added in front of each semicolon. Example: a;b\c becomes a\;b\\c.
                sLine = sLine.Replace("\\", "\\\\").Replace(";", "\\;");
                // Fields are joined with ";;". An escaped semicolon cannot form that separator,
                // because SplitSaved takes the character after a backslash literally.
                sTemp += (i == 0 ? "" : ";;") + sLine;
            }
            try
            {
                // An encryption failure is logged and gives null; RegSave then reports false and
                // IsRegSaved reports not saved.
                arBin = Crypto.EncryptStringToBytes(sTemp, CRYPTO_KEY, CRYPTO_IV);
            }
            catch (Exception ex)
            {
                Log.Error("SessionCredentials.RegSave_ToBinary", ex, "Encrypt");
                arBin = null;
            }
            return arBin;
        }

        /// <summary>
        /// clear register
        /// </summary>
        public bool RegClear(string sRegPath, string sRegName)
        {
            RegistryKey objKey = null;
            try
            {
                objKey = Registry.CurrentUser.CreateSubKey(sRegPath);
                // With throwOnMissingValue false, a value that is already absent still counts as
                // success.
                objKey.DeleteValue(sRegName, false);
            }
            catch (Exception ex)
            {
                Log.Error("SessionCredentials.RegClear", ex, sRegPath + "\\" + sRegName);
                return false;
            }
            finally
            {
                if (objKey != null)
                    objKey.Dispose();
            }
            return true;
        }

        /// <summary>
        /// restore settings from register
        /// </summary>
        public bool RegLoad(string sRegPath, string sRegName)
        {
            RegistryKey objKey = null;
            byte[] arData = null;
            try
            {
                string sValue = null;
                string[] arData2 = null;

                // OpenSubKey returns null for a missing key, so nothing saved gives false without
                // logging.
                objKey = Registry.CurrentUser.OpenSubKey(sRegPath);
                if (objKey != null)
                    arData = (byte[])objKey.GetValue(sRegName, null);
                if( arData == null || arData.Length <= 0)
                    return false;

                try
                {
                    sValue = Crypto.DecryptStringFromBytes(arData, CRYPTO_KEY, CRYPTO_IV);
                }
                catch (Exception ex)
                {
                    Log.Error("SessionCredentials.RegSave", ex, "Encrypt");
                    return false;
                }
                // A legacy blob has 8 fields and the current layout has 12; any other count is
                // rejected below.
                arData2 = SplitSaved(sValue);

                //for backward compatibility: 1st version has 8 items
                if (arData2.Length != 8 && arData2.Length != 12)
                {
                    Log.Error("SessionCredentials.RegSave", 0, "ivalid data");
                    return false;
                }

                // Indices 0 to 5 mean the same thing in both layouts.
                m_sDomain = arData2[0];
                m_sUsername = arData2[1];
                m_sPassword = arData2[2];
                // Any value other than "0", including an empty one, means remember.
                m_bRememberCredentials = arData2[3] != "0";
                m_sManualUrl = arData2[4];
                // The URL is bound to the domain and username just loaded, so it counts as valid
                // right away.
                m_oAutodiscovered = String.IsNullOrEmpty(arData2[5]) ? null : new CAutodiscoveredUrl(arData2[5], arData2[0], arData2[1]);
                if (arData2.Length == 8)
                {
                    // The 8-field layout has no type or OAuth2 data, so it loads as Web; the
                    // OAuth2 account name and address keep their current values.
                    m_eType = EType.Web;
                    m_sOAuth2Token = null;
                }
                else if (arData2.Length == 12)
                {
                    // int.Parse throws on a non-number, and the outer catch turns that into false.
                    m_eType = (EType)int.Parse(arData2[8]);
                    m_sOAuth2Token = arData2[9];
                    m_sOAuth2AccountName = arData2[10];
                    m_sOAuth2AccountAddress = arData2[11];
                }
                else
                    throw new Exception("Invalid arData.Length");

                // Both layouts carry the contacts folder id and name at 6 and 7; the session is
                // told only after every field has been assigned.
                m_session.OnRegLoaded(arData2[6], arData2[7]);
            }
            catch (Exception ex)
            {
                Log.Error("SessionCredentials.RegSave", ex, sRegPath + "\\" + sRegName);
                return false;
            }
            finally
            {
                if (objKey != null)
                    objKey.Dispose();
            }
            return true;
        }

        /// <summary>
        /// Reverses the encoding in RegSave_ToBinary: a backslash escapes the character that
        /// follows it, and ";;" ends a field.
        /// </summary>
        private static string[] SplitSaved(string sValue)
        {
            var list = new System.Collections.Generic.List<string>();
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < sValue.Length; i++)
            {
                char c = sValue[i];
                // A backslash that is the last character has nothing to escape and is kept as it
                // is.
                if (c == '\\' && i + 1 < sValue.Length)
                    sb.Append(sValue[++i]);
                else if (c == ';' && i + 1 < sValue.Length && sValue[i + 1] == ';')
                {
                    // Only a pair of semicolons splits a field; a single unescaped semicolon is
                    // kept as text.
                    list.Add(sb.ToString());
                    sb.Clear();
                    i++;
                }
                else
                    sb.Append(c);
            }
            // The last field is always added, so n separators give n+1 fields, and an empty string
            // gives one empty field. Example: twelve saved fields produce eleven separators.
            list.Add(sb.ToString());
            return list.ToArray();
        }

        /// <summary>
        /// returns True is register contains the same credentials and URL
        /// </summary>
        public bool IsRegSaved(string sRegPath, string sRegName)
        {
            byte[] arSaveData = null;
            int uiSaveDataLen = 0;
            byte[] arRegData = null;
            int uiRegRegDataLen = 0;
            RegistryKey objKey = null;

            // Builds the bytes from the current state with the same encoding RegSave would write.
            arSaveData = RegSave_ToBinary();
            uiSaveDataLen = arSaveData == null ? 0 : arSaveData.Length;

            try
            {
                objKey = Registry.CurrentUser.OpenSubKey(sRegPath);
                if (objKey != null)
                    arRegData = (byte[])objKey.GetValue(sRegName, null);
                uiRegRegDataLen = arRegData == null ? 0 : arRegData.Length;
            }
            catch (Exception ex)
            {
                Log.Error("SessionCredentials.IsRegSaved", ex, sRegPath + "\\" + sRegName);
            }
            finally
            {
                if (objKey != null)
                    objKey.Dispose();
            }

            // Returns false when the key is missing, the lengths differ, or there is nothing to
            // compare, for example when encryption failed.
            if (objKey == null || uiSaveDataLen != uiRegRegDataLen || uiSaveDataLen <= 0)
                return false;

            bool bEqual = true;
            // Compares byte by byte and stops at the first difference.
            for (int i = 0; i < uiSaveDataLen && bEqual; i++)
                bEqual = arSaveData[i] == arRegData[i];
            return bEqual;
        }
    }
}
