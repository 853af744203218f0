/*
 * Wraps a loaded library handle so that the runtime frees it through FreeLibrary when the wrapper
 * is released.
 */
using System;
using System.Security;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;

namespace Pelroria.RP1210.Communication
{
    [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
    internal class SafeDllHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeDllHandle(IntPtr preexistingHandle, bool ownsHandle) : base(ownsHandle)
        {
            SetHandle(preexistingHandle);
        }

        protected override bool ReleaseHandle()
        {
            // A nonzero result from FreeLibrary counts as a successful release.
            return NativeWin32Methods.FreeLibrary(handle) != 0;
        }
    }
}
