/*
 * Declares four cdecl entry points in SqlciperDll.dll for connecting with a path and passcode,
 * running a query that returns a QureyResult, freeing a result, and closing. Strings are passed as
 * IntPtr, so callers marshal them to native memory and release that memory themselves.
 */
using System;
using System.Runtime.InteropServices;


namespace TALDAREN.Writer
{
    public class NativeMethod
    {
        #region 导出的函数
        [DllImport("SqlciperDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern TALDAREN.Writer.QureyResult sqlite_query(IntPtr sql);

        [DllImport("SqlciperDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void sqlite_free(TALDAREN.Writer.QureyResult result);
        
        [DllImport("SqlciperDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int sqlite_connect(IntPtr dbPath, IntPtr dbPasscode);

        [DllImport("SqlciperDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void sqlite_close();
        #endregion
    }

    

}
