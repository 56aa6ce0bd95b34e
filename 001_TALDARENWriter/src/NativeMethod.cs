/*
 * Declares the cdecl entry points of SqlciperDll.dll: connect, query, free a query result and
 * close. Strings go in as unmanaged ANSI pointers that the caller prepares.
 */
using System;
using System.Runtime.InteropServices;

namespace TALDAREN.Writer
{
    public class NativeMethod
    {
        [DllImport("SqlciperDll.dll", EntryPoint = "sqlite_query", CallingConvention = CallingConvention.Cdecl)]
        public static extern QureyResult sqlite_query(IntPtr sql);

        /// <summary>
        /// Takes the result struct returned by sqlite_query, once the caller has read it.
        /// </summary>
        [DllImport("SqlciperDll.dll", EntryPoint = "sqlite_free", CallingConvention = CallingConvention.Cdecl)]
        public static extern void sqlite_free(QureyResult result);

        [DllImport("SqlciperDll.dll", EntryPoint = "sqlite_connect", CallingConvention = CallingConvention.Cdecl)]
        public static extern int sqlite_connect(IntPtr dbPath, IntPtr dbPasscode);

        [DllImport("SqlciperDll.dll", EntryPoint = "sqlite_close", CallingConvention = CallingConvention.Cdecl)]
        public static extern void sqlite_close();
    }
}
