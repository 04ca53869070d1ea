using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ScrumTable.Common.FileSystem;

namespace ScrumTable.Config.UserManagement
{
    /// <summary>
    /// The login accounts of the users (LoginAccounts.xml), the servers they connect to, and the
    /// account logged in now.
    /// </summary>
    [XmlRoot(ElementName = "LoginAccounts")]
    public class LoginAccountManager : ILoginAccountManager, ISerializationMarker<LoginAccountManager>
    {
        public const string FileName = "LoginAccounts.xml";

        public LoginAccountManager()
        {
            UserList = new List<LoginAccount>();
            ServerList = new List<string>();
        }

        [XmlArray("Users"), XmlArrayItem(ElementName = "User")]
        public List<LoginAccount> UserList { get; set; }

        [XmlArray("Servers"), XmlArrayItem(ElementName = "Server")]
        public List<string> ServerList { get; set; }

        [XmlIgnore]
        public LoginAccount CurrentLoginAccount { get; set; }

        [XmlIgnore]
        public ConfigSerializer<LoginAccountManager> Serializer { get; set; }

        /// <summary>
        /// Reads the accounts from the user's copy of the file (or the default beside the program).
        /// </summary>
        public static LoginAccountManager Load()
        {
            return new ConfigSerializer<LoginAccountManager>(DataFolderUtil.GetConfigFile(FileName), DataFolderUtil.GetConfigUserPath(FileName)).Deserialize();
        }

        public bool ContainsLoginAccount(long identityTagValue)
        {
            return GetLoginAccount(identityTagValue) != null;
        }

        public LoginAccount GetLoginAccount(long identityTagValue)
        {
            return UserList.FirstOrDefault(account => account.IdentityTagValue == identityTagValue);
        }

        public void SetCurrentLoginAccount(long identityTagValue)
        {
            CurrentLoginAccount = GetLoginAccount(identityTagValue);
        }

        /// <summary>
        /// Adds a new account, with an identity tag no other account has, and logs it in.
        /// </summary>
        public void AddAndSetLoginAccount()
        {
            LoginAccount account = new LoginAccount { IdentityTagValue = UserList.Select(user => user.IdentityTagValue).DefaultIfEmpty(0).Max() + 1 };
            UserList.Add(account);
            CurrentLoginAccount = account;
        }

        public void SaveLogin()
        {
            Serializer.Serialize(this);
        }
    }
}
