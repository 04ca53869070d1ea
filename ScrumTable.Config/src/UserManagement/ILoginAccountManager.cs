/*
 * Holds the known login accounts and server names and which account is current, looked up and
 * selected by a long identity tag value.
 */
using System.Collections.Generic;

namespace ScrumTable.Config.UserManagement
{
    public interface ILoginAccountManager
    {
        List<LoginAccount> UserList { get; }
        List<string> ServerList { get; }

        LoginAccount CurrentLoginAccount { get; set; }

        bool ContainsLoginAccount(long identityTagValue);

        LoginAccount GetLoginAccount(long identityTagValue);

        void SetCurrentLoginAccount(long identityTagValue);
        
        void SaveLogin();
    }
}
