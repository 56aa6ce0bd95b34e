/* Stand-in for the native SqlciperDll.dll that NativeMethod (001 NativeMethod.cs) P/Invokes:
 * one SQLCipher connection on Debian's libsqlcipher; queries return sqlite3_get_table results
 * (first row the column names) in the QureyResult layout of 001 Types.cs. */
#define SQLITE_HAS_CODEC 1
#include <sqlcipher/sqlite3.h>
#include <string.h>
#include <stdlib.h>

typedef struct { int nRow; int nColumn; int nIndex; char **pResult; } QureyResult;

static sqlite3 *db;

void sqlite_close(void) { sqlite3_close(db); db = NULL; }

/* Opens and keys the database; 1 when the key reads it, 0 otherwise. ".\data\x.db" -> "./data/x.db". */
int sqlite_connect(const char *path, const char *passcode)
{
    char *p = strdup(path);
    for (char *c = p; *c; c++) if (*c == '\\') *c = '/';
    sqlite_close();
    int rc = sqlite3_open_v2(p, &db, SQLITE_OPEN_READWRITE, NULL);
    free(p);
    if (rc == SQLITE_OK) rc = sqlite3_key(db, passcode, (int)strlen(passcode));
    if (rc == SQLITE_OK) rc = sqlite3_exec(db, "SELECT count(*) FROM sqlite_master", NULL, NULL, NULL);
    if (rc != SQLITE_OK) { sqlite_close(); return 0; }
    return 1;
}

QureyResult sqlite_query(const char *sql)
{
    QureyResult r = { 0, 0, 0, NULL };
    if (db && sqlite3_get_table(db, sql, &r.pResult, &r.nRow, &r.nColumn, NULL) != SQLITE_OK)
        r.nRow = r.nColumn = 0;
    return r;
}

void sqlite_free(QureyResult r) { sqlite3_free_table(r.pResult); }
