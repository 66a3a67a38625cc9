/*
 * Copies a file while the thread presents another account's credentials on the network.
 * impersonateValidUser reverts the thread to the process identity and calls LogonUser with
 * LOGON32_LOGON_NEW_CREDENTIALS. That logon keeps the local identity but uses the given user,
 * domain and password for outgoing network connections. The method then duplicates the token,
 * impersonates it, and keeps the context in a static field. CopyAsUser wraps one File.Copy in that
 * impersonation and calls undoImpersonation in its finally whenever impersonation succeeded.
 * Because the context is one static field, each CopyAsUser must finish before another starts for
 * the undo to revert its own impersonation.
 */
using System;
using System.Security.Principal;
using System.Runtime.InteropServices;
using System.Windows.Forms;


namespace RoleCpy
{
    public class RoleCpy
    {

        const int LOGON32_LOGON_INTERACTIVE = 2;
        const int LOGON32_LOGON_NETWORK = 3;
        const int LOGON32_LOGON_NEW_CREDENTIALS = 9;
        const int LOGON32_PROVIDER_DEFAULT = 0;
        const int LOGON32_PROVIDER_WINNT50 = 3;
        const int LOGON32_PROVIDER_WINNT40 = 2;
        const int LOGON32_PROVIDER_WINNT35 = 1;

        /// <summary>
        /// Set by impersonateValidUser on success and read by undoImpersonation; null until the
        /// first success.
        /// </summary>
        private static System.Security.Principal.WindowsImpersonationContext impersonationContext;

        /// <summary>
        /// Returns nonzero on success. Because SetLastError is set, the Win32 error code can be
        /// read through Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int LogonUser(String lpszUserName, String lpszDomain, String lpszPassword, int dwLogonType, int dwLogonProvider, ref IntPtr phToken);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int DuplicateToken(IntPtr hToken, int impersonationLevel, ref IntPtr hNewToken);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool RevertToSelf();

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern bool CloseHandle(IntPtr handle);

        public static bool impersonateValidUser(String userName, String domain, String password)
        {
             System.Security.Principal.WindowsIdentity tempWindowsIdentity;
            IntPtr token = IntPtr.Zero;
            IntPtr tokenDuplicate = IntPtr.Zero;

            // Drops any impersonation already on the thread, so the logon starts from the process
            // identity. If this fails, nothing else is tried and false is returned.
            if (RevertToSelf())
            {
                if (LogonUser(userName, domain, password, LOGON32_LOGON_NEW_CREDENTIALS, LOGON32_PROVIDER_DEFAULT, ref token) != 0)
                {
                    // Level 2 is SecurityImpersonation in the Win32 enumeration, which lets the
                    // duplicate be used for impersonation.
                    if (DuplicateToken(token, 2, ref tokenDuplicate) != 0)
                    {
                        tempWindowsIdentity = new System.Security.Principal.WindowsIdentity(tokenDuplicate);
                        // Impersonate changes only the calling thread's identity.
                        impersonationContext = tempWindowsIdentity.Impersonate();
                        if (impersonationContext != null)
                        {
                            System.AppDomain.CurrentDomain.SetPrincipalPolicy(System.Security.Principal.PrincipalPolicy.WindowsPrincipal);
                           System.Security.Principal.IPrincipal usr = System.Threading.Thread.CurrentPrincipal; 
                           System.Security.Principal.IIdentity id = usr.Identity;
                            // On success both handles are closed here. On every failure path, the
                            // checks below close whichever handles were opened.
                            CloseHandle(token);
                            CloseHandle(tokenDuplicate);
                            return true;
                        }
                    }
                }
            }
            if (token != IntPtr.Zero)
                CloseHandle(token);
            if (tokenDuplicate != IntPtr.Zero)
                CloseHandle(tokenDuplicate);
            return false;
        }

        public static void undoImpersonation()
        {
            // Reverts the thread to the identity it had before Impersonate. It needs a prior
            // successful impersonateValidUser, which CopyAsUser ensures through isImpersonate.
            impersonationContext.Undo();
        }

        /// <summary>
        /// Copies Source to Dest under the given credentials. A failed logon returns without
        /// copying or logging, and an existing Dest is logged and left as it is. Any exception is
        /// logged both to DbHelper's log and to js.log.
        /// </summary>
        public static  void CopyAsUser(string userName,string WorkGroup,string Pwd, string Source, string Dest)
        {
            bool isImpersonate = false;

            try
            {
                if (impersonateValidUser(userName, WorkGroup, Pwd))
                {
                    isImpersonate = true;
                    // The check runs under the impersonated credentials, so network paths are
                    // resolved with them. The early return still passes through finally, which
                    // undoes the impersonation.
                    if (System.IO.File.Exists(Dest)) { DbHelper.WriteLog(string.Format("文件{0}已经存在！",Dest)); return; }
                    DbHelper.WriteLog("源文件："+Source+"目标文件："+Dest);
                    System.IO.File.Copy(Source, Dest ,true);

      
                }
            }
            catch (Exception ex)
            {
                DbHelper.WriteLog("创建角色出错！");
                // DbHelper.WriteLog on the line before creates the log folder under the program
                // folder, so the folder for js.log exists when this append runs.
                System.IO.File.AppendAllText(Application.StartupPath +
              @"\log\js.log", System.DateTime.Now.ToLongDateString() +
              System.DateTime.Now.ToLongTimeString() + "创建角色出错！" + ex.Message);
            }
            finally
            {
                if (isImpersonate)
                    undoImpersonation();
            }
        }
    }
}
