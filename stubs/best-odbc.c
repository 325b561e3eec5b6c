/*
 * Stand-in for the "Microsoft Access Driver (*.mdb)" ODBC driver, for unixODBC.
 * It reads BEST day files written as text instead of Access databases: a file holds one section per
 * table, "[Table]", then a tab-separated line of column names, then one tab-separated line per row
 * (an empty cell is NULL). A column whose cells are all integers is INTEGER, all numbers DOUBLE,
 * all "yyyy-MM-dd[ HH:mm:ss]" dates TIMESTAMP, anything else VARCHAR.
 * It answers the SQL the BEST helpers send, read through a small parser:
 *   SELECT [TOP n] item, ... FROM table [WHERE expr op expr]
 * where an item is * or an expression [AS name], and an expression is an integer, #m/d/yyyy#,
 * a column ([table.]name) or DateDiff('s', expr, expr).
 * Built and registered by stubs/best-odbc.sh.
 */
#include <ctype.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sql.h>
#include <sqlext.h>

#define MAXC 64

enum { V_NULL, V_INT, V_DOUBLE, V_DATE, V_TEXT };
typedef struct { int type; long long i; double d; const char *s; } value;

typedef struct { char state[6]; char msg[512]; } diag;
typedef struct { diag d; char path[4096]; } dbc;

typedef struct expr {
    int kind; /* V_INT or V_DATE literal, 'c' column, 'f' DateDiff */
    value v; char name[128]; int col; struct expr *a, *b;
} expr;

typedef struct parser { const char *p; char tok[256]; int kind; expr pool[32]; int used; } parser;
typedef struct {
    diag d; dbc *c;
    char *buf;                          /* the file's text; cells point into it */
    char table[128]; int tcols; char *tnames[MAXC]; int ttypes[MAXC];
    int ncols; char names[MAXC][128]; int types[MAXC];
    value *rows; long nrows, row;
    SQLLEN off[MAXC]; int done[MAXC];
} stmt;

static SQLRETURN fail(diag *d, const char *state, const char *fmt, ...)
{
    va_list ap;
    va_start(ap, fmt);
    vsnprintf(d->msg, sizeof d->msg, fmt, ap);
    va_end(ap);
    snprintf(d->state, sizeof d->state, "%s", state);
    return SQL_ERROR;
}

/* Days since 1970-01-01 of a civil date (proleptic Gregorian), and back. */
static long long days_from_civil(long long y, int m, int d)
{
    y -= m <= 2;
    long long era = (y >= 0 ? y : y - 399) / 400;
    long long yoe = y - era * 400, doy = (153 * (m + (m > 2 ? -3 : 9)) + 2) / 5 + d - 1;
    return era * 146097 + yoe * 365 + yoe / 4 - yoe / 100 + doy - 719468;
}

static void civil_from_seconds(long long s, SQL_TIMESTAMP_STRUCT *t)
{
    long long z = (s >= 0 ? s : s - 86399) / 86400, r = s - z * 86400;
    z += 719468;
    long long era = (z >= 0 ? z : z - 146096) / 146097, doe = z - era * 146097;
    long long yoe = (doe - doe / 1460 + doe / 36524 - doe / 146096) / 365;
    long long doy = doe - (365 * yoe + yoe / 4 - yoe / 100), mp = (5 * doy + 2) / 153;
    t->day = doy - (153 * mp + 2) / 5 + 1;
    t->month = mp < 10 ? mp + 3 : mp - 9;
    t->year = yoe + era * 400 + (t->month <= 2);
    t->hour = r / 3600; t->minute = r / 60 % 60; t->second = r % 60; t->fraction = 0;
}

/* "yyyy-MM-dd[ HH:mm:ss]" (iso) or "M/d/yyyy[ H:mm:ss]" into seconds since 1970; 0 if not a date. */
static int parse_date(const char *s, int iso, long long *out)
{
    int y, m, d, H = 0, M = 0, S = 0, n = 0, k;
    k = iso ? sscanf(s, "%4d-%2d-%2d%n %2d:%2d:%2d%n", &y, &m, &d, &n, &H, &M, &S, &n)
            : sscanf(s, "%d/%d/%d%n %d:%d:%d%n", &m, &d, &y, &n, &H, &M, &S, &n);
    if ((k != 3 && k != 6) || s[n] || m < 1 || m > 12 || d < 1 || d > 31) return 0;
    *out = days_from_civil(y, m, d) * 86400 + H * 3600 + M * 60 + S;
    return 1;
}

static int column_type(char **cells, long n, int stride)
{
    int isint = 1, isnum = 1, isdate = 1, any = 0;
    for (long r = 0; r < n; r++) {
        const char *s = cells[r * stride];
        char *end;
        long long t;
        if (!*s) continue;
        any = 1;
        strtoll(s, &end, 10); if (*end) isint = 0;
        strtod(s, &end); if (*end) isnum = 0;
        if (!parse_date(s, 1, &t)) isdate = 0;
    }
    return !any ? V_TEXT : isint ? V_INT : isnum ? V_DOUBLE : isdate ? V_DATE : V_TEXT;
}

static value cell_value(const char *s, int type)
{
    value v = { V_NULL };
    if (!*s) return v;
    v.type = type;
    if (type == V_INT) v.i = strtoll(s, NULL, 10);
    else if (type == V_DOUBLE) v.d = strtod(s, NULL);
    else if (type == V_DATE) parse_date(s, 1, &v.i);
    else v.s = s;
    return v;
}

static void close_result(stmt *st)
{
    free(st->buf); free(st->rows);
    st->buf = NULL; st->rows = NULL; st->nrows = st->row = 0; st->ncols = st->tcols = 0;
}

/* Reads table st->table of the day file into st->buf; *cells gets nrows x tcols cell texts. */
static SQLRETURN load_table(stmt *st, char ***cells, long *nrows)
{
    FILE *f = fopen(st->c->path, "rb");
    if (!f) return fail(&st->d, "HY000", "cannot read %s", st->c->path);
    fseek(f, 0, SEEK_END);
    long size = ftell(f);
    fseek(f, 0, SEEK_SET);
    st->buf = malloc(size + 1);
    size = fread(st->buf, 1, size, f);
    st->buf[size] = 0;
    fclose(f);

    long cap = 16, n = 0;
    int found = 0, header = 0;
    *cells = malloc(cap * MAXC * sizeof(char *));
    for (char *line = st->buf, *next; line; line = next) {
        next = strchr(line, '\n');
        if (next) *next++ = 0;
        line[strcspn(line, "\r")] = 0;
        if (line[0] == '[') {
            if (found) break;
            char *end = strchr(line, ']');
            if (end) *end = 0;
            found = header = !strcasecmp(line + 1, st->table);
            continue;
        }
        if (!found || !*line) continue;
        char *fields[MAXC];
        int k = 0;
        for (char *p = line; p && k < MAXC; k++) {
            fields[k] = p;
            p = strchr(p, '\t');
            if (p) *p++ = 0;
        }
        if (header) {
            header = 0;
            st->tcols = k;
            memcpy(st->tnames, fields, k * sizeof(char *));
            continue;
        }
        if (n == cap) *cells = realloc(*cells, (cap *= 2) * MAXC * sizeof(char *));
        for (int c = 0; c < st->tcols; c++) (*cells)[n * MAXC + c] = c < k ? fields[c] : "";
        n++;
    }
    if (!found) {
        free(*cells);
        *cells = NULL;
        return fail(&st->d, "42S02", "no table %s in %s", st->table, st->c->path);
    }
    for (int c = 0; c < st->tcols; c++) st->ttypes[c] = column_type(*cells + c, n, MAXC);
    *nrows = n;
    return SQL_SUCCESS;
}

/* Tokenizer and parser for the query shapes above. */
static void next_token(parser *ps)
{
    while (isspace((unsigned char)*ps->p)) ps->p++;
    const char *s = ps->p;
    int n = 1;
    ps->kind = *s;
    if (!*s) ps->kind = 0, n = 0;
    else if (isalpha((unsigned char)*s) || *s == '_') {
        ps->kind = 'a';
        while (isalnum((unsigned char)s[n]) || s[n] == '_') n++;
    } else if (isdigit((unsigned char)*s) || (*s == '-' && isdigit((unsigned char)s[1]))) {
        ps->kind = '0';
        while (isdigit((unsigned char)s[n])) n++;
    } else if (*s == '\'' || *s == '#') {
        n = strchr(s + 1, *s) ? strchr(s + 1, *s) - s + 1 : (int)strlen(s);
    } else if ((*s == '<' && (s[1] == '>' || s[1] == '=')) || (*s == '>' && s[1] == '=')) {
        ps->kind = *s == '>' ? 'G' : s[1] == '>' ? 'N' : 'L', n = 2;
    }
    snprintf(ps->tok, sizeof ps->tok, "%.*s", n, s);
    if (ps->tok[0] == '\'' || ps->tok[0] == '#') {
        memmove(ps->tok, ps->tok + 1, strlen(ps->tok));
        ps->tok[strlen(ps->tok) - 1] = 0;
    }
    ps->p = s + n;
}

static int is_word(parser *ps, const char *w) { return ps->kind == 'a' && !strcasecmp(ps->tok, w); }

static int column_index(stmt *st, const char *name)
{
    for (int c = 0; c < st->tcols; c++)
        if (!strcasecmp(st->tnames[c], name)) return c;
    return -1;
}

/* Column names are resolved after the table is loaded; until then 'c' nodes keep their name. */
static expr *parse_expr(parser *ps)
{
    if (ps->used == 32) return NULL;
    expr *e = &ps->pool[ps->used++];
    memset(e, 0, sizeof *e);
    if (ps->kind == '0') {
        e->kind = e->v.type = V_INT;
        e->v.i = strtoll(ps->tok, NULL, 10);
    } else if (ps->kind == '#') {
        e->kind = e->v.type = V_DATE;
        if (!parse_date(ps->tok, 0, &e->v.i)) return NULL;
    } else if (is_word(ps, "DateDiff")) {
        e->kind = 'f';
        next_token(ps); if (ps->kind != '(') return NULL;
        next_token(ps); if (ps->kind != '\'' || strcmp(ps->tok, "s")) return NULL;
        next_token(ps); if (ps->kind != ',') return NULL;
        next_token(ps); if (!(e->a = parse_expr(ps))) return NULL;
        if (ps->kind != ',') return NULL;
        next_token(ps); if (!(e->b = parse_expr(ps))) return NULL;
        if (ps->kind != ')') return NULL;
    } else if (ps->kind == 'a') {
        e->kind = 'c';
        snprintf(e->name, sizeof e->name, "%s", ps->tok);
        next_token(ps);
        if (ps->kind != '.') return e;
        next_token(ps);
        if (ps->kind != 'a') return NULL;
        snprintf(e->name, sizeof e->name, "%s", ps->tok);
    } else return NULL;
    next_token(ps);
    return e;
}

static int resolve(stmt *st, expr *e)
{
    if (!e) return 1;
    if (e->kind == 'c' && (e->col = column_index(st, e->name)) < 0) {
        fail(&st->d, "42S22", "no column %s in %s", e->name, st->table);
        return 0;
    }
    return resolve(st, e->a) && resolve(st, e->b);
}

static value eval(expr *e, value *row, stmt *st)
{
    if (e->kind == 'c') return cell_value((const char *)row[e->col].s, st->ttypes[e->col]);
    if (e->kind != 'f') return e->v;
    value a = eval(e->a, row, st), b = eval(e->b, row, st), v = { V_NULL };
    if (a.type == V_DATE && b.type == V_DATE) v.type = V_INT, v.i = b.i - a.i;
    return v;
}

static int expr_type(expr *e, stmt *st)
{
    return e->kind == 'c' ? st->ttypes[e->col] : e->kind == 'f' ? V_INT : e->kind;
}

static double number(value v) { return v.type == V_DOUBLE ? v.d : (double)v.i; }

static int compare(value a, int op, value b)
{
    if (a.type == V_NULL || b.type == V_NULL) return 0;
    int c;
    if (a.type == V_TEXT || b.type == V_TEXT) {
        if (a.type != b.type) return 0;
        c = strcmp(a.s, b.s);
    } else c = number(a) < number(b) ? -1 : number(a) > number(b);
    switch (op) {
    case '=': return c == 0;
    case 'N': return c != 0;
    case '<': return c < 0;
    case '>': return c > 0;
    case 'L': return c <= 0;
    case 'G': return c >= 0;
    }
    return 0;
}

static SQLRETURN run_query(stmt *st, const char *sql)
{
    parser *ps = calloc(1, sizeof *ps);
    expr *items[MAXC], *left = NULL, *right = NULL;
    char alias[MAXC][128];
    int nitems = 0, op = 0;
    long top = -1;
    char **cells = NULL;
    SQLRETURN rc = SQL_ERROR;

    ps->p = sql;
    next_token(ps);
    if (!is_word(ps, "SELECT")) goto syntax;
    next_token(ps);
    if (is_word(ps, "TOP")) {
        next_token(ps);
        if (ps->kind != '0') goto syntax;
        top = atol(ps->tok);
        next_token(ps);
    }
    for (;;) {
        if (nitems == MAXC) goto syntax;
        alias[nitems][0] = 0;
        if (ps->kind == '*') { items[nitems] = NULL; next_token(ps); }
        else {
            if (!(items[nitems] = parse_expr(ps))) goto syntax;
            snprintf(alias[nitems], 128, "Expr%d", 1000 + nitems);
            if (items[nitems]->kind == 'c') snprintf(alias[nitems], 128, "%s", items[nitems]->name);
            if (is_word(ps, "AS")) {
                next_token(ps);
                if (ps->kind != 'a') goto syntax;
                snprintf(alias[nitems], 128, "%s", ps->tok);
                next_token(ps);
            }
        }
        nitems++;
        if (ps->kind != ',') break;
        next_token(ps);
    }
    if (!is_word(ps, "FROM")) goto syntax;
    next_token(ps);
    if (ps->kind != 'a') goto syntax;
    snprintf(st->table, sizeof st->table, "%s", ps->tok);
    next_token(ps);
    if (is_word(ps, "WHERE")) {
        next_token(ps);
        if (!(left = parse_expr(ps))) goto syntax;
        op = ps->kind;
        if (!strchr("=<>NLG", op) || !op) goto syntax;
        next_token(ps);
        if (!(right = parse_expr(ps))) goto syntax;
    }
    if (ps->kind == ';') next_token(ps);
    if (ps->kind) goto syntax;

    long n = 0;
    if (load_table(st, &cells, &n) != SQL_SUCCESS) goto done;
    for (int i = 0; i < nitems; i++)
        if (!resolve(st, items[i])) goto done;
    if (!resolve(st, left) || !resolve(st, right)) goto done;

    st->ncols = 0;
    for (int i = 0; i < nitems; i++) {
        if (items[i]) {
            if (st->ncols == MAXC) goto syntax;
            snprintf(st->names[st->ncols], 128, "%s", alias[i]);
            st->types[st->ncols++] = expr_type(items[i], st);
        } else for (int c = 0; c < st->tcols && st->ncols < MAXC; c++) {
            snprintf(st->names[st->ncols], 128, "%s", st->tnames[c]);
            st->types[st->ncols++] = st->ttypes[c];
        }
    }

    st->rows = malloc((n ? n : 1) * MAXC * sizeof(value));
    value raw[MAXC];
    for (long r = 0; r < n && (top < 0 || st->nrows < top); r++) {
        for (int c = 0; c < st->tcols; c++) raw[c].s = cells[r * MAXC + c];
        if (left && !compare(eval(left, raw, st), op, eval(right, raw, st))) continue;
        value *out = st->rows + st->nrows++ * MAXC;
        int k = 0;
        for (int i = 0; i < nitems; i++) {
            if (items[i]) out[k++] = eval(items[i], raw, st);
            else for (int c = 0; c < st->tcols && k < MAXC; c++) out[k++] = cell_value(cells[r * MAXC + c], st->ttypes[c]);
        }
    }
    st->row = -1;
    rc = SQL_SUCCESS;
    goto done;
syntax:
    rc = fail(&st->d, "42000", "syntax error near '%s' in: %s", ps->tok, sql);
done:
    free(ps);
    free(cells);
    if (rc != SQL_SUCCESS) close_result(st);
    return rc;
}

/* ODBC entry points. */

SQLRETURN SQL_API SQLAllocHandle(SQLSMALLINT type, SQLHANDLE in, SQLHANDLE *out)
{
    if (type == SQL_HANDLE_ENV) *out = calloc(1, sizeof(diag));
    else if (type == SQL_HANDLE_DBC) *out = calloc(1, sizeof(dbc));
    else if (type == SQL_HANDLE_STMT) {
        stmt *st = calloc(1, sizeof(stmt));
        st->c = in;
        *out = st;
    } else return SQL_ERROR;
    return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLFreeHandle(SQLSMALLINT type, SQLHANDLE h)
{
    if (type == SQL_HANDLE_STMT) close_result(h);
    free(h);
    return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLSetEnvAttr(SQLHENV h, SQLINTEGER a, SQLPOINTER v, SQLINTEGER l) { return SQL_SUCCESS; }
SQLRETURN SQL_API SQLSetConnectAttr(SQLHDBC h, SQLINTEGER a, SQLPOINTER v, SQLINTEGER l) { return SQL_SUCCESS; }
SQLRETURN SQL_API SQLSetStmtAttr(SQLHSTMT h, SQLINTEGER a, SQLPOINTER v, SQLINTEGER l) { return SQL_SUCCESS; }
SQLRETURN SQL_API SQLDisconnect(SQLHDBC h) { return SQL_SUCCESS; }
SQLRETURN SQL_API SQLMoreResults(SQLHSTMT h) { return SQL_NO_DATA; }
SQLRETURN SQL_API SQLRowCount(SQLHSTMT h, SQLLEN *n) { *n = -1; return SQL_SUCCESS; }

SQLRETURN SQL_API SQLGetConnectAttr(SQLHDBC h, SQLINTEGER a, SQLPOINTER v, SQLINTEGER l, SQLINTEGER *n)
{
    if (a != SQL_ATTR_CONNECTION_DEAD) return fail(h, "HY092", "attribute %d not supported", (int)a);
    *(SQLUINTEGER *)v = SQL_CD_FALSE;
    return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLFreeStmt(SQLHSTMT h, SQLUSMALLINT option)
{
    if (option == SQL_CLOSE) close_result(h);
    return SQL_SUCCESS;
}

static SQLRETURN put_string(const char *s, SQLPOINTER buf, SQLLEN max, SQLSMALLINT *len)
{
    SQLLEN n = strlen(s);
    if (buf && max > 0) snprintf(buf, max, "%s", s);
    if (len) *len = n;
    return buf && n >= max ? SQL_SUCCESS_WITH_INFO : SQL_SUCCESS;
}

SQLRETURN SQL_API SQLDriverConnect(SQLHDBC h, SQLHWND w, SQLCHAR *in, SQLSMALLINT inlen,
    SQLCHAR *out, SQLSMALLINT outmax, SQLSMALLINT *outlen, SQLUSMALLINT completion)
{
    dbc *c = h;
    char cs[4096];
    snprintf(cs, sizeof cs, "%.*s", inlen == SQL_NTS ? (int)strlen((char *)in) : inlen, (char *)in);
    for (char *p = cs; *p; p += strcspn(p, ";"), p += *p == ';') {
        if (!strncasecmp(p, "DBQ=", 4))
            snprintf(c->path, sizeof c->path, "%.*s", (int)strcspn(p + 4, ";"), p + 4);
    }
    FILE *f = c->path[0] ? fopen(c->path, "rb") : NULL;
    if (!f) return fail(&c->d, "08001", "cannot open database '%s'", c->path);
    fclose(f);
    put_string(cs, out, outmax, outlen);
    return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLGetInfo(SQLHDBC h, SQLUSMALLINT type, SQLPOINTER v, SQLSMALLINT max, SQLSMALLINT *len)
{
    switch (type) {
    case SQL_DRIVER_ODBC_VER: return put_string("03.00", v, max, len);
    case SQL_DRIVER_NAME: return put_string("libbest-odbc.so", v, max, len);
    }
    return fail(&((dbc *)h)->d, "HY096", "information type %d not supported", type);
}

/* Hands over the handle's one error, once. */
SQLRETURN SQL_API SQLError(SQLHENV e, SQLHDBC c, SQLHSTMT h, SQLCHAR *state, SQLINTEGER *native,
    SQLCHAR *msg, SQLSMALLINT max, SQLSMALLINT *len)
{
    diag *d = h ? h : c ? c : e; /* every handle starts with its diag */
    if (!d->state[0]) return SQL_NO_DATA;
    memcpy(state, d->state, 6);
    *native = 0;
    d->state[0] = 0;
    return put_string(d->msg, msg, max, len);
}

SQLRETURN SQL_API SQLExecDirect(SQLHSTMT h, SQLCHAR *sql, SQLINTEGER len)
{
    stmt *st = h;
    char *q = strndup((char *)sql, len == SQL_NTS ? strlen((char *)sql) : (size_t)len);
    close_result(st);
    st->d.state[0] = 0;
    SQLRETURN rc = run_query(st, q);
    free(q);
    return rc;
}

SQLRETURN SQL_API SQLNumResultCols(SQLHSTMT h, SQLSMALLINT *n) { *n = ((stmt *)h)->ncols; return SQL_SUCCESS; }

static SQLSMALLINT sql_type(int t)
{
    return t == V_INT ? SQL_INTEGER : t == V_DOUBLE ? SQL_DOUBLE : t == V_DATE ? SQL_TYPE_TIMESTAMP : SQL_VARCHAR;
}

SQLRETURN SQL_API SQLColAttribute(SQLHSTMT h, SQLUSMALLINT col, SQLUSMALLINT field, SQLPOINTER chars,
    SQLSMALLINT max, SQLSMALLINT *len, SQLLEN *num)
{
    stmt *st = h;
    if (col < 1 || col > st->ncols) return fail(&st->d, "07009", "no column %d", col);
    if (field == SQL_DESC_NAME) return put_string(st->names[col - 1], chars, max, len);
    *num = field == SQL_DESC_CONCISE_TYPE ? sql_type(st->types[col - 1]) : 0; /* SQL_DESC_UNSIGNED: no */
    return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLFetch(SQLHSTMT h)
{
    stmt *st = h;
    if (st->row + 1 >= st->nrows) return SQL_NO_DATA;
    st->row++;
    memset(st->off, 0, sizeof st->off);
    memset(st->done, 0, sizeof st->done);
    return SQL_SUCCESS;
}

/* Copies a text (UTF-8) as UTF-16, in pieces across calls when the buffer is short. */
static SQLRETURN get_text(stmt *st, int c, const char *s, SQLPOINTER buf, SQLLEN max, SQLLEN *ind)
{
    if (st->done[c]) return SQL_NO_DATA;
    size_t total = 0;
    unsigned char *bytes = malloc(strlen(s) * 2 + 2);
    for (const unsigned char *p = (const unsigned char *)s; *p;) {
        unsigned u = *p++;
        int more = u >= 0xF0 ? 3 : u >= 0xE0 ? 2 : u >= 0xC0 ? 1 : 0;
        u &= more ? 0x3F >> more : 0x7F;
        while (more-- && (*p & 0xC0) == 0x80) u = u << 6 | (*p++ & 0x3F);
        if (u >= 0x10000) {
            u -= 0x10000;
            unsigned hi = 0xD800 | u >> 10;
            bytes[total++] = hi & 0xFF; bytes[total++] = hi >> 8;
            u = 0xDC00 | (u & 0x3FF);
        }
        bytes[total++] = u & 0xFF; bytes[total++] = u >> 8;
    }
    size_t left = total - st->off[c], room = max >= 2 ? (max - 2) & ~1 : 0, k = left < room ? left : room;
    if (max >= 2) {
        memcpy(buf, bytes + st->off[c], k);
        memset((char *)buf + k, 0, 2);
    }
    free(bytes);
    *ind = left;
    st->off[c] += k;
    if (k < left) return SQL_SUCCESS_WITH_INFO;
    st->done[c] = 1;
    return SQL_SUCCESS;
}

/* Each column type is read as one C type: INTEGER as SLONG, DOUBLE, TIMESTAMP, VARCHAR as WCHAR. */
SQLRETURN SQL_API SQLGetData(SQLHSTMT h, SQLUSMALLINT col, SQLSMALLINT ctype, SQLPOINTER buf, SQLLEN max, SQLLEN *ind)
{
    stmt *st = h;
    if (st->row < 0 || st->row >= st->nrows) return fail(&st->d, "24000", "no current row");
    if (col < 1 || col > st->ncols) return fail(&st->d, "07009", "no column %d", col);
    value v = st->rows[st->row * MAXC + col - 1];
    int c = col - 1;
    if (v.type == V_NULL) {
        *ind = SQL_NULL_DATA;
        return SQL_SUCCESS;
    }
    if (ctype != (v.type == V_INT ? SQL_C_SLONG : v.type == V_DOUBLE ? SQL_C_DOUBLE : v.type == V_DATE ? SQL_C_TYPE_TIMESTAMP : SQL_C_WCHAR))
        return fail(&st->d, "HY003", "C type %d not supported for column %d", ctype, col);
    if (v.type == V_TEXT) return get_text(st, c, v.s, buf, max, ind);
    if (v.type == V_INT) *(SQLINTEGER *)buf = v.i, *ind = sizeof(SQLINTEGER);
    if (v.type == V_DOUBLE) *(SQLDOUBLE *)buf = v.d, *ind = sizeof(SQLDOUBLE);
    if (v.type == V_DATE) civil_from_seconds(v.i, buf), *ind = sizeof(SQL_TIMESTAMP_STRUCT);
    return SQL_SUCCESS;
}
