/*
 * Copies a SecureString into a plain managed string through unmanaged Unicode memory. The finally
 * block zeroes and frees that buffer even when the conversion throws.
 */
using System.Runtime.InteropServices;
using System.Security;

namespace Velvotro
{
    public static class SecureStringExtensions
    {
        public static string SecureStringToString(this SecureString value)
        {
            var valuePtr = System.IntPtr.Zero;
            try
            {
                valuePtr = Marshal.SecureStringToGlobalAllocUnicode(value);
                return Marshal.PtrToStringUni(valuePtr);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(valuePtr);
            }
        }
    }
}
