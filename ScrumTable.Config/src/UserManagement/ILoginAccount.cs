/*
 * Describes a stored login account: server, project, iteration and last used screen, plus name and
 * password pairs kept in separate crypted and decrypted lists, with pin-based Encrypt and Decrypt
 * that report success.
 */
using System.Collections.Generic;
using ScrumTable.Common.Collections;

namespace ScrumTable.Config.UserManagement {
    public interface ILoginAccount {
        /// <summary>
        /// Same long value the account manager uses to find and select accounts.
        /// </summary>
        long IdentityTagValue { get; set; }

        List<SerializablePair<string, string>> CryptedLogins { get; set; }
        List<SerializablePair<string, string>> DeCryptedLogins { get; set; }

        string ServerLoginName { get; }

        string ServerName { get; set; }

        string ProjectId { get; set; }
        string IterationId { get; set; }
        string LastUsedScreen { get; set; }
        bool IsEncrypted { get; set; }

        /// <summary>
        /// Write-only; the pin cannot be read back.
        /// </summary>
        string Pin { set; }

        void SetLogin(string name, string pwd);

        void SetLogins(List<SerializablePair<string, string>> logins);

        bool Encrypt(string pin);
        
        bool Decrypt(string pin);
    }
}
