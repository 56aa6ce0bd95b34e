/*
 * Wraps the native database calls in a lazily created singleton. The constructor connects to
 * .\data\database.db. SQLiteExe runs a statement and copies the returned table into ColumnNames
 * and into QueryResult, which maps a column index to that column's values. Free closes the
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace TALDAREN.Writer
{
    public class SQLiteHelper
    {
        public static SQLiteHelper _instance;
        public static SQLiteHelper Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SQLiteHelper();
                }
                return _instance;
            }
        }

        public void Free()
        {
            NativeMethod.sqlite_close();
        }

        private List<string> _columnNames = new List<string>();
        public List<string> ColumnNames
        {
            get { return _columnNames; }
        }

        private Dictionary<int, List<string>> _queryResult = new Dictionary<int, List<string>>();
        public Dictionary<int, List<string>> QueryResult
        {
            get { return _queryResult; }
        }

        public SQLiteHelper()
        {
            _dbPathPtr = Marshal.StringToHGlobalAnsi(".\\" + "data" + "\\" + "database" + ".db");
            _dbPasscodePtr = Marshal.StringToHGlobalAnsi("<db-passcode>");

            int retVal = NativeMethod.sqlite_connect(_dbPathPtr, _dbPasscodePtr);
            // sqlite_connect returns 1 on success. Any other value shows a message, but the object
            // is still built.
            _isDbConnected = (retVal == 1) ? true : false;
            if (!_isDbConnected)
            {
                Global.ShowMessage("database connected fail!");
            }
        }

        private bool _isDbConnected;
        private IntPtr _dbPasscodePtr;
        private IntPtr _dbPathPtr;

        public bool SQLiteExe(string sql)
        {
            bool ret = false;

            // The unmanaged copy of the SQL text is freed as soon as the query has run.
            IntPtr sqlPointer = Marshal.StringToHGlobalAnsi(sql);
            QureyResult result = NativeMethod.sqlite_query(sqlPointer);
            Marshal.FreeHGlobal(sqlPointer);

            // Only a result with rows and columns replaces the stored data. An empty result leaves
            // the previous query's data in place and returns false.
            if(result.nRow > 0 && result.nColumn > 0)
            {
                // The table is a flat, row-major array: one header row, then nRow data rows. With
                // 2 rows and 3 columns it holds 9 pointers, and the first 3 are column names.
                int total = (result.nRow + 1) * result.nColumn;

                IntPtr[] outArray = new IntPtr[total];
                Marshal.Copy(result.pResult, outArray, 0, total);

                _queryResult.Clear();
                _columnNames.Clear();

                //Get ColumnNames
                for (int i = 0; i < result.nColumn; i++)
                {
                    _queryResult.Add(i, new List<string>());
                    _columnNames.Add(Marshal.PtrToStringAnsi(outArray[i]));
                }

                //Get Datas
                int offset = result.nColumn;
                // Each pass reads one data row and appends each cell to its column's list.
                while(offset < total)
                {
                    for (int i = 0; i < result.nColumn; i++)
                    {
                        _queryResult[i].Add(Marshal.PtrToStringAnsi(outArray[offset++]));
                    }
                }

                ret = true;
            }

            // The native result is released whether or not rows came back. Every string was
            // already copied by PtrToStringAnsi.
            NativeMethod.sqlite_free(result);
            return ret;
        }


    }
}
