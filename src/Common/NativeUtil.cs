using System;
using System.Runtime.InteropServices;

namespace IxbeVio.Common
{
    /// <summary>
    /// Unmanaged memory from the phone's local heap.
    /// </summary>
    static class NativeUtil
    {
        private const int LMEM_FIXED = 0x0000;
        private const int LMEM_ZEROINIT = 0x0040;

        [DllImport("coredll.dll", EntryPoint = "LocalAlloc", SetLastError = true)]
        private static extern IntPtr LocalAlloc(int uFlags, int uBytes);

        [DllImport("coredll.dll", EntryPoint = "LocalFree", SetLastError = true)]
        private static extern IntPtr LocalFreeNative(IntPtr hMem);

        /// <summary>
        /// A fixed, zeroed block of size bytes.
        /// </summary>
        public static IntPtr LocalAlloc(int size)
        {
            return LocalAlloc(LMEM_FIXED | LMEM_ZEROINIT, size);
        }

        public static void LocalFree(IntPtr hMem)
        {
            LocalFreeNative(hMem);
        }
    }
}
