/*
 * Stand-in for SQLite.Interop.dll, the native library that System.Data.SQLite
 * 1.0.111 calls (NuGet ships it for Windows and linux-x64 only).
 *
 * The build compiles this file with gcc against Debian's libsqlite3 into
 * src/CaldaBex/bin/SQLite.Interop.dll.  Every standard sqlite3_* entry point
 * resolves from libsqlite3, which this library links; here are only the
 * "_interop" entry points the managed assembly declares and libsqlite3 lacks,
 * plus the charindex() SQL function that the EF6 provider uses for
 * string.Contains.  Entry points that need SQLite's internals (cursor, index
 * and collation details) are not used by the site and answer SQLITE_ERROR.
 */
#include <sqlite3.h>
#include <string.h>

#define STR_LEN(p, len) do { if (len) *(len) = (p) ? (int)strlen((const char *)(p)) : 0; } while (0)

static int utf16_bytes(const void *p)
{
    const unsigned short *s = (const unsigned short *)p;
    int n = 0;
    if (!s) return 0;
    while (s[n]) n++;
    return n * 2;
}

#define STR_FN(name, call) \
    const char *sqlite3_##name##_interop(sqlite3_stmt *stmt, int i, int *len) \
    { const char *p = (const char *)call(stmt, i); STR_LEN(p, len); return p; } \
    const void *sqlite3_##name##16_interop(sqlite3_stmt *stmt, int i, int *len) \
    { const void *p = call##16(stmt, i); if (len) *len = utf16_bytes(p); return p; }

STR_FN(column_name, sqlite3_column_name)
STR_FN(column_decltype, sqlite3_column_decltype)
STR_FN(column_database_name, sqlite3_column_database_name)
STR_FN(column_table_name, sqlite3_column_table_name)
STR_FN(column_origin_name, sqlite3_column_origin_name)

const unsigned char *sqlite3_column_text_interop(sqlite3_stmt *stmt, int i, int *len)
{
    const unsigned char *p = sqlite3_column_text(stmt, i);
    *len = sqlite3_column_bytes(stmt, i);
    return p;
}

const void *sqlite3_column_text16_interop(sqlite3_stmt *stmt, int i, int *len)
{
    const void *p = sqlite3_column_text16(stmt, i);
    *len = sqlite3_column_bytes16(stmt, i);
    return p;
}

const unsigned char *sqlite3_value_text_interop(sqlite3_value *v, int *len)
{
    const unsigned char *p = sqlite3_value_text(v);
    *len = sqlite3_value_bytes(v);
    return p;
}

const void *sqlite3_value_text16_interop(sqlite3_value *v, int *len)
{
    const void *p = sqlite3_value_text16(v);
    *len = sqlite3_value_bytes16(v);
    return p;
}

const char *sqlite3_errmsg_interop(sqlite3 *db, int *len)
{
    const char *p = sqlite3_errmsg(db);
    STR_LEN(p, len);
    return p;
}

const char *sqlite3_bind_parameter_name_interop(sqlite3_stmt *stmt, int i, int *len)
{
    const char *p = sqlite3_bind_parameter_name(stmt, i);
    STR_LEN(p, len);
    return p;
}

int sqlite3_prepare_interop(sqlite3 *db, const char *sql, int nBytes, sqlite3_stmt **stmt, const char **tail, int *nTail)
{
    int rc = sqlite3_prepare_v2(db, sql, nBytes, stmt, tail);
    *nTail = (*tail) ? nBytes - (int)(*tail - sql) : 0;
    return rc;
}

/* charindex(needle, haystack[, start]): 1-based character position, 0 when absent */
static int utf8_chars(const unsigned char *s, int bytes)
{
    int n = 0;
    for (int i = 0; i < bytes; i++)
        if ((s[i] & 0xC0) != 0x80) n++;
    return n;
}

static void charindex_func(sqlite3_context *ctx, int argc, sqlite3_value **argv)
{
    if (sqlite3_value_type(argv[0]) == SQLITE_NULL || sqlite3_value_type(argv[1]) == SQLITE_NULL) {
        sqlite3_result_null(ctx);
        return;
    }
    const unsigned char *needle = sqlite3_value_text(argv[0]);
    int nNeedle = sqlite3_value_bytes(argv[0]);
    const unsigned char *hay = sqlite3_value_text(argv[1]);
    int nHay = sqlite3_value_bytes(argv[1]);
    int start = argc > 2 ? sqlite3_value_int(argv[2]) : 1;
    int offset = 0, skipped = 0;
    while (offset < nHay && skipped < start - 1) {
        offset++;
        while (offset < nHay && (hay[offset] & 0xC0) == 0x80) offset++;
        skipped++;
    }
    if (nNeedle == 0) {
        sqlite3_result_int(ctx, 0);
        return;
    }
    for (int i = offset; i + nNeedle <= nHay; i++) {
        if (memcmp(hay + i, needle, nNeedle) == 0) {
            sqlite3_result_int(ctx, utf8_chars(hay, i) + 1);
            return;
        }
    }
    sqlite3_result_int(ctx, 0);
}

static void register_functions(sqlite3 *db)
{
    sqlite3_create_function(db, "charindex", 2, SQLITE_UTF8 | SQLITE_DETERMINISTIC, 0, charindex_func, 0, 0);
    sqlite3_create_function(db, "charindex", 3, SQLITE_UTF8 | SQLITE_DETERMINISTIC, 0, charindex_func, 0, 0);
}

int sqlite3_open_interop(const char *filename, const char *vfs, int flags, int extFuncs, sqlite3 **db)
{
    int rc = sqlite3_open_v2(filename, db, flags, vfs);
    if (rc == SQLITE_OK && extFuncs)
        register_functions(*db);
    return rc;
}

int sqlite3_open16_interop(const char *filename, const char *vfs, int flags, int extFuncs, sqlite3 **db)
{
    int rc = sqlite3_open_interop(filename, vfs, flags, extFuncs, db);
    if (rc == SQLITE_OK)
        rc = sqlite3_exec(*db, "PRAGMA encoding = \"UTF-16\";", 0, 0, 0);
    return rc;
}

int sqlite3_close_interop(sqlite3 *db) { return sqlite3_close_v2(db); }
int sqlite3_finalize_interop(sqlite3_stmt *stmt) { return sqlite3_finalize(stmt); }
int sqlite3_reset_interop(sqlite3_stmt *stmt) { return sqlite3_reset(stmt); }
int sqlite3_changes_interop(sqlite3 *db) { return sqlite3_changes(db); }
int sqlite3_backup_finish_interop(sqlite3_backup *b) { return sqlite3_backup_finish(b); }
int sqlite3_blob_close_interop(sqlite3_blob *b) { return sqlite3_blob_close(b); }
int sqlite3_malloc_size_interop(void *p) { return (int)sqlite3_msize(p); }

int sqlite3_create_function_interop(sqlite3 *db, const char *name, int nArgs, int nType, void *pvUser,
    void (*func)(sqlite3_context *, int, sqlite3_value **), void (*fstep)(sqlite3_context *, int, sqlite3_value **),
    void (*ffinal)(sqlite3_context *), int needCollSeq)
{
    (void)needCollSeq;
    return sqlite3_create_function(db, name, nArgs, nType, pvUser, func, fstep, ffinal);
}

int sqlite3_table_column_metadata_interop(sqlite3 *db, const char *dbName, const char *tblName, const char *colName,
    const char **dataType, const char **collSeq, int *notNull, int *primaryKey, int *autoInc, int *dtLen, int *csLen)
{
    int rc = sqlite3_table_column_metadata(db, dbName, tblName, colName, dataType, collSeq, notNull, primaryKey, autoInc);
    STR_LEN(*dataType, dtLen);
    STR_LEN(*collSeq, csLen);
    return rc;
}

const char *interop_libversion(void) { return sqlite3_libversion(); }
const char *interop_sourceid(void) { return sqlite3_sourceid(); }
int interop_compileoption_used(const char *name) { return sqlite3_compileoption_used(name); }
const char *interop_compileoption_get(int n) { return sqlite3_compileoption_get(n); }

/* Need SQLite's internals; nothing the site does calls them. */
int sqlite3_cursor_rowid_interop(void *stmt, int cursor, long long *rowid) { (void)stmt; (void)cursor; (void)rowid; return SQLITE_ERROR; }
int sqlite3_table_cursor_interop(void *stmt, int db, int root) { (void)stmt; (void)db; (void)root; return -1; }
int sqlite3_index_column_info_interop(sqlite3 *db, const char *cat, const char *idx, const char *col,
    int *sortOrder, int *onError, char **coll, int *collLen)
{ (void)db; (void)cat; (void)idx; (void)col; (void)sortOrder; (void)onError; (void)coll; (void)collLen; return SQLITE_ERROR; }
const char *sqlite3_context_collseq_interop(sqlite3_context *ctx, int *type, int *enc, int *len)
{ (void)ctx; *type = 0; *enc = 0; *len = 0; return 0; }
int sqlite3_context_collcompare_interop(sqlite3_context *ctx, const void *p1, int l1, const void *p2, int l2)
{ (void)ctx; (void)p1; (void)l1; (void)p2; (void)l2; return 0; }
