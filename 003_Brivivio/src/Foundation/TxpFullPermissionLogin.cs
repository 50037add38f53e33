/*
 * Impersonates a Windows account on the calling thread by logging on with a user name, password
 * and domain, duplicating the token and impersonating the resulting identity. Calls nest. The
 * first ImpersonateNow on a thread logs on and stores the context, and later calls only raise a
 * per-thread count. Each Undo lowers that count, and impersonation ends when it reaches zero. The
 * parameterless ImpersonateNow uses the super user credentials from xpApp and does nothing when
 * xpApp reports that impersonation is not needed or is already in effect.
 */
namespace Brivivio.Foundation
{
    using System;
    using System.Runtime.InteropServices;
    using System.Security.Principal;

    /// <summary>
    /// Summary description for FullPermissionLogin.
    /// </summary>
    public sealed class TxpFullPermissionLogin
    {
        private const int LOGON32_LOGON_INTERACTIVE = 2;
        private const int LOGON32_LOGON_NETWORK = 3;
        private const int LOGON32_LOGON_BATCH = 4;
        private const int LOGON32_LOGON_SERVICE = 5;
        private const int LOGON32_PROVIDER_DEFAULT = 0;
        private const int LOGON32_PROVIDER_WINNT35 = 1;
        private const int LOGON32_PROVIDER_WINNT40 = 2;
        private const int LOGON32_PROVIDER_WINNT50 = 3;
        /// <summary>
        /// One impersonation context per thread, as Windows impersonates each thread apart.
        /// </summary>
        [ThreadStatic]
        private static WindowsImpersonationContext TheContext;

        #region Meober variables
        /// <summary>
        /// Nesting count of this thread's context.
        /// </summary>
        [ThreadStatic]
        static int Count;
        #endregion

        #region External methods
        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool LogonUser(String lpszUsername, String lpszDomain, String lpszPassword, int dwLogonType, int dwLogonProvider, ref IntPtr phToken);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern int DuplicateToken(IntPtr ExistingTokenHandle, int ImpersonationLevel, ref IntPtr DuplicateTokenHandle);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool CloseHandle(IntPtr hObject);
        #endregion

        ///<summary>
        ///Obtiene el usuario impersonalisado
        ///</summary>
        private static WindowsImpersonationContext ImpersonateAs(string aUID, string aPWD, string aDomain)
        {
            // Both handles start at zero, and ImpersonateAs returns null if logon or duplication
            // fails, so callers test the result rather than an error code.
            IntPtr dupeTokenHandle = new IntPtr(0);
            IntPtr tokenHandle = new IntPtr(0);
            WindowsImpersonationContext context = null;
            if (LogonUser(aUID,						// User name
                            aDomain,					// domain or server
                            aPWD,						// password
                            LOGON32_LOGON_NETWORK,		// logon type
                            LOGON32_PROVIDER_DEFAULT,	// logon provider
                            ref tokenHandle)) 
            {
                // The value 2 passed here is the impersonation level, which equals
                // SecurityImpersonation and is taken from the interactive logon constant;
                // DuplicateToken returns nonzero on success.
                if (DuplicateToken(tokenHandle,
                                   /*SecurityImpersonation*/LOGON32_LOGON_INTERACTIVE,
                                   ref dupeTokenHandle) != 0)
                {
                    try
                    {
                        context = new WindowsIdentity(dupeTokenHandle).Impersonate();
                    }
                    finally
                    {
                        // The duplicated handle is closed in finally, so it is released even if
                        // creating the identity or impersonating throws.
                        CloseHandle(dupeTokenHandle);
                    }
                }
                CloseHandle(tokenHandle);
            }
            return context;
        }

        public bool ImpersonateNow() //Impersonalisa con el super user
        {
            // Returns true without logging on or raising Count when impersonation is not needed or
            // is already in effect.
            if (! xpApp.NeedImpersonation || xpApp.IsImpersonated)
                return true;
            this.ImpersonateNow(xpApp.SuperUserUID, xpApp.SuperUserPWD, xpApp.SuperUserDOMAIN);
            return (TheContext != null);
        }

        /// <summary>
        /// Impersonalisa con un usuario en particular
        /// </summary>
        public bool ImpersonateNow(string aUser, string aUserPwd, string aUserDomain)
        {
            // Only the outermost call logs on; a nested call keeps the existing context, even if
            // it passes other credentials, and just adds one to Count.
            if (TheContext == null)
            {
                TheContext = ImpersonateAs(aUser, aUserPwd, aUserDomain);
                if (TheContext == null)
                    throw new Exception("XPCFramework: Invalid super user credentials.");
                Count = 1;
            }
            else
                Count++;
            return true;
        }

        public void Undo()
        {
            Count--;
            // Example: two ImpersonateNow calls leave Count at 2. The first Undo makes it 1 and
            // impersonation continues. The second makes it 0, reverts the thread and clears
            // TheContext, so the next call logs on again.
            if (Count <= 0 && TheContext != null)
            {
                TheContext.Undo();
                TheContext = null;
            }
        }
    }
}
