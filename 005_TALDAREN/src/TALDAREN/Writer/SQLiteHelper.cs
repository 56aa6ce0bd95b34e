/*
 * Wraps a native SQLite library behind a lazily created shared instance. The constructor opens the
 * database at a fixed relative path with a passcode. SQLiteExe sends a SQL string to native code
 * and copies the returned table of string pointers into managed lists, and Free closes the
 * connection. Each successful query overwrites the shared result fields, so callers should read
 * ColumnNames and QueryResult before the next query.
 */
using System;
using System.Collections.Generic;
	using System.Runtime.InteropServices;

	namespace TALDAREN.Writer
	{
		public class SQLiteHelper
		{
		    public static SQLiteHelper _instance;
		    private bool _isDbConnected = false;
		    private IntPtr _dbPasscodePtr;
		    private IntPtr _dbPathPtr;
		   
            public static SQLiteHelper Instance
            {
                get
                {
                    // The first access creates the helper, which connects to the database; later
                    // accesses reuse it.
                    if(_instance==null)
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
            public List<string> ColumnNames
            {
                get { return _columnNames; }
            }
		    public  Dictionary<int, List<string>> QueryResult
            {
                get { return _queryResult; }
            }
		    private List<string> _columnNames = new List<string>();
		    private Dictionary<int, List<string>> _queryResult = new Dictionary<int, List<string>>();
			 public SQLiteHelper()
			 {
          
      
                _dbPathPtr = Marshal.StringToHGlobalAnsi(@".\data\database.db");
                _dbPasscodePtr = Marshal.StringToHGlobalAnsi("<database-passcode>");
                int connectState = NativeMethod.sqlite_connect(_dbPathPtr, _dbPasscodePtr);
                // The native connect call signals success with 1; any other value counts as
                // failure.
                _isDbConnected = (connectState == 1 ? true : false);

			    if (!_isDbConnected)
			    {
			        Global.ShowMessage("database connected fail!");     
			    }
			 }
			 public  bool SQLiteExe(string sql)
			{
			    bool retval = false;
                IntPtr sqlPtr = Marshal.StringToHGlobalAnsi(sql);
                QureyResult queryResult = NativeMethod.sqlite_query(sqlPtr);
                Marshal.FreeHGlobal(sqlPtr);
			    // A result with no rows or no columns returns false and leaves the previous
			    // results in place.
			    if (queryResult.nRow > 0 && queryResult.nColumn > 0)
			    {
			        // The native table holds a header row of column names followed by nRow data
			        // rows, laid out row by row; for 2 rows and 3 columns that is (2+1)*3 = 9
			        // pointers.
			        int QueryReultCount = (queryResult.nRow + 1) * queryResult.nColumn;
			        IntPtr[] ptr = new IntPtr[QueryReultCount];          
			        Marshal.Copy(queryResult.pResult, ptr, 0, QueryReultCount);
			        _queryResult.Clear();
			        _columnNames.Clear();

			        int index;
			        for (index = 0; index < queryResult.nColumn; index++)
			        {
			            _queryResult.Add(index, new List<string>());
			            _columnNames.Add(Marshal.PtrToStringAnsi(ptr[index]));      
			        }

			        // Data starts after the header. Each pass of the while loop reads one row and
			        // appends cell j to column j's list, so QueryResult is keyed by column index,
			        // not by row.
			        index = queryResult.nColumn;
			        while (index < QueryReultCount)
			        {
			            for (int j = 0; j < queryResult.nColumn; j++)
			            {
			                _queryResult[j].Add(Marshal.PtrToStringAnsi(ptr[index++]));
			            }
			        }

			        retval = true;
			    }
			    // The native result is released on both paths, after its strings have been copied
			    // into managed strings.
			    NativeMethod.sqlite_free(queryResult);
			    return retval;
			}
		}
	}
