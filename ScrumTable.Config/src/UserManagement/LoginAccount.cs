/*
 * Keeps one saved connection account: server, data type, per-connection config names, member
 * display settings and login name/password pairs, all serialized to XML. Passwords sit in two
 * lists: a private plaintext list filled by SetLogin or SetLogins, and the serialized
 * CryptedLogins list filled by Encrypt. Encrypt encrypts each password with AES using a pin and
 * its MD5 hash, and Decrypt reverses this into the plaintext list. IsEncrypted records which list
 * was filled last. The usual order is to set logins, then assign Pin or call Encrypt before
 * saving, and call Decrypt with the same pin to get the passwords back.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Serialization;
using ScrumTable.Common.Collections;
using ScrumTable.Common.Security;
using ScrumTable.DL.Data;


namespace ScrumTable.Config.UserManagement
{

    public class LoginAccount :ILoginAccount
    {
        /// <summary>
        /// ChangeLogins treats a submitted password equal to this value as unchanged and puts the
        /// stored password back in its place.
        /// </summary>
        public const string HiddenPassword = "$3_DEFAULT_2£";

        [XmlAttribute]
        public long IdentityTagValue { get; set; }

        [XmlArray("Logins")]
        [XmlArrayItem(Type = typeof(SerializablePair<string, string>), ElementName = "Login")]
        public List<SerializablePair<string, string>> CryptedLogins { get; set; }

        /// <summary>
        /// Plaintext name/password pairs. The field is private and its property is XmlIgnore, so
        /// plaintext passwords are never written to the XML.
        /// </summary>
        private List<SerializablePair<string, string>> _deCryptedLogins;


        [XmlIgnore]
        public List<SerializablePair<string, string>> DeCryptedLogins
        {
            get
            {
                // Returns a copy. When encrypted logins exist, the plaintext list is then cleared.
                // For example, after Decrypt of two encrypted logins, the first read returns two
                // pairs and a second read returns none.
                var lstLogins = new List<SerializablePair<string, string>>(_deCryptedLogins);
                if (CryptedLogins.Count > 0)
                {
                    _deCryptedLogins.Clear();
                    IsEncrypted = true;
                }
                return lstLogins;
            }
            set
            {
                // Stores the caller's list itself, not a copy.
                _deCryptedLogins = value;
            }
        }


        [XmlIgnore]
        public string ServerLoginName
        {
            get
            {
                // Gives the name from the first encrypted pair only. It returns an empty string
                // while nothing has been encrypted, even if plaintext logins were set.
                if (CryptedLogins.Count > 0)
                {
                    return CryptedLogins[0].Left;
                }
                return "";
            }
        }

        [XmlAttribute]
        public string ServerName { get; set; }

        [XmlAttribute]
        public string DataType { get; set; }


        [XmlArray("DataConfigs")]
        [XmlArrayItem(Type = typeof(SerializablePair<string, string>), ElementName = "DataConfig")]
        public List<SerializablePair<string, string>> DataConfigName { get; set; }


        /// <summary>
        /// Initialized here so HiddenMembers is not null right after construction.
        /// </summary>
        private List<string> _hidenMembers = new List<string>();
        [XmlArray("HiddenMembers")]
        [XmlArrayItem(Type = typeof (string), ElementName = "HiddenMembers")]
        public List<string> HiddenMembers { get {return _hidenMembers;} set{_hidenMembers = value;} }

        [XmlArray("MemberColors")]
        [XmlArrayItem(Type = typeof(SerializablePair<string, string>), ElementName = "MemberColor")]
        public List<SerializablePair<string, string>> MemberColors { get; set; }


        [XmlAttribute]
        public int ConfigId { get; set; }
        
        [XmlAttribute]
        public string LastUsedScreen { get; set; }

        [XmlAttribute]
        public string ProjectId { get; set; }

        [XmlAttribute]
        public string IterationId { get; set; }

        [XmlAttribute]
        public bool IsEncrypted { get;set;}

        /// <summary>
        /// Write-only. Assigning a pin encrypts the current plaintext logins with it, and the pin
        /// itself is not stored.
        /// </summary>
        [XmlIgnore]
        public string Pin
        {
            set
            {
                Encrypt(value);
            }
        }
        [XmlIgnore]
        public Bitmap DataConnectionIcon
        {
            get
            {
                // The first cached data assembly whose Description equals DataType supplies the
                // icon. If none matches, the result is null.
                foreach (var ass in DataConnectionFactory.CachedDataAssemblies)
                {
                    if (ass.Description == DataType)
                    {
                        return ass.AssemblyBitmap;
                    }
                }
                return null;
            }
        }
        [XmlIgnore]
        public bool IsLoginRequired
        {
            get
            {
                // When no cached assembly matches DataType, the result falls through to true, so
                // an unknown type is treated as needing a login.
                foreach (var ass in DataConnectionFactory.CachedDataAssemblies)
                {
                    if (ass.Description == DataType)
                    {
                        return ass.AssemblyRequiresStrongAuthentication;
                    }
                }
                return true;
            }
        }

        [XmlAttribute]
        public string SchemaName { get; set; }

        public LoginAccount()
        {
            IsEncrypted = false;
            // Goes through the setter, which assigns the private plaintext list.
            DeCryptedLogins = new List<SerializablePair<string, string>>();
            CryptedLogins = new List<SerializablePair<string, string>>();
            MemberColors = new List<SerializablePair<string, string>>();
            DataConfigName = new List<SerializablePair<string, string>>();                
        }

        public string GetConfigForConnection(string type)
        {
            // Returns the Right of the first pair whose Left equals type, or null when type is
            // null or no pair matches.
            if(type == null)
                return null;
            var config = DataConfigName.FirstOrDefault(x => x.Left == type);
            return config != null ? config.Right : null;
        }

        public void SetConfigForConnection(string type, string config)
        {
            // Updates the first pair with this type, or appends a new one. As long as pairs are
            // added only here, each type appears once.
            var con = DataConfigName.FirstOrDefault(x => x.Left == type);
            if(con == null)
                DataConfigName.Add(new SerializablePair<string, string>(type, config));
            else
                con.Right = config;
        }

        public bool CanLogin
        {
            get
            {
                // Requires at least one login in either list, a ServerName, and a non-empty
                // password on the first pair. That pair comes from the encrypted list when it has
                // entries, otherwise from the plaintext list.
                bool hasEmptyLogins = ( this.CryptedLogins.Count == 0 && this._deCryptedLogins.Count == 0);
                return !hasEmptyLogins && !string.IsNullOrEmpty(ServerName) && !string.IsNullOrEmpty(CryptedLogins.Count > 0 ? CryptedLogins[0].Right : _deCryptedLogins[0].Right);
            }
        }


        public bool Encrypt(string pin)
        {
            // With no plaintext logins this does nothing and keeps the existing CryptedLogins.
            // Otherwise it replaces all of them. Decrypt must pass the same pin, hash and fixed
            // arguments to recover the passwords.
            if (_deCryptedLogins.Count > 0)
            {
                this.CryptedLogins.Clear();
                foreach (var login in _deCryptedLogins)
                {
                    var encrypted = AESEncryption.Encrypt(login.Right, pin, MD5Encryption.CreateMD5Hash(pin), 2, "16CHARSLONG12345", 256);
                    CryptedLogins.Add(new SerializablePair<string, string>(login.Left,encrypted));
                    IsEncrypted = true;
                }
                // Clearing the plaintext list leaves the passwords only in encrypted form.
                _deCryptedLogins.Clear();
            }
            return true;
        }

        public void SetLogin(string name,string pwd)
        {
            // Replaces every existing login with this single pair.
            SetLogins(new List<SerializablePair<string, string>>(){new SerializablePair<string, string>(name,pwd)});
        }

        public void SetLogins(List<SerializablePair<string, string>> logins)
        {
            IsEncrypted = false;
            // Copying the list stops later changes to the caller's list from leaking in.
            // CryptedLogins stays unchanged until Encrypt runs.
            _deCryptedLogins = new List<SerializablePair<string, string>>(logins);
        }

        public void ChangeLogins(List<SerializablePair<string, string>> logins, string oldPin)
        {
            // Copying each pair lets the restore step below set passwords without changing the
            // caller's objects.
            var modifiedLogins = logins.Select(x => new SerializablePair<string, string>(x.Left,x.Right)).ToList();
            // Decrypting with the old pin recovers the stored passwords, which are then matched by
            // login name to the entries still holding the placeholder.
            Decrypt(oldPin);
            foreach (var newLogin in modifiedLogins)
            {
                if (newLogin.Right == HiddenPassword)
                {
                    var match = _deCryptedLogins.FirstOrDefault(x => x.Left == newLogin.Left);
                    if (match != null)
                    {
                        //Restore the password that was not modified in the form.
                        newLogin.Right = match.Right;
                    }
                }
            }
            // Leaves the result as plaintext with IsEncrypted false, so it has to be encrypted
            // again, possibly with a new pin, before it is saved.
            SetLogins(modifiedLogins);
        }

        public bool Decrypt(string pin)
        {
            // Skipped unless the account is flagged encrypted and holds encrypted logins. Like
            // Encrypt, this method returns true in every case.
            if (IsEncrypted && CryptedLogins.Count>0)
            {
                _deCryptedLogins.Clear();
                foreach (var login in CryptedLogins)
                {
                    var decrypted = AESEncryption.Decrypt(login.Right, pin, MD5Encryption.CreateMD5Hash(pin), 2, "16CHARSLONG12345", 256);
                    _deCryptedLogins.Add(new SerializablePair<string, string>(login.Left, decrypted));
                    // CryptedLogins is kept, so a decrypted account still serializes its encrypted
                    // logins.
                    IsEncrypted = false;
                }
            }
            return true;
        }




    }
}
