/* Stand-in for Win32 kernel32 profile-string functions (GetPrivateProfileString/WritePrivateProfileString), used by Inifile under Mono. */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <strings.h>
#include "winpath.h"

/* Where a key was found, and where its section's last non-blank line ends (-1: no section). */
struct hit { long line, next, send; const char *v, *ve; };

static char *slurp(const char *path, long *n)
{
    FILE *f = fopen(path, "rb");
    char *b = NULL;
    *n = 0;
    if (!f)
        return NULL;
    if (!fseek(f, 0, SEEK_END) && (*n = ftell(f)) >= 0 && (b = malloc(*n + 1))) {
        rewind(f);
        *n = (long)fread(b, 1, *n, f);
        b[*n] = 0;
    }
    fclose(f);
    return b;
}

static const char *trim(const char *s, const char **e)
{
    while (s < *e && isspace((unsigned char)*s))
        s++;
    while (*e > s && isspace((unsigned char)(*e)[-1]))
        (*e)--;
    return s;
}

static int same(const char *s, const char *e, const char *name)
{
    size_t n = strlen(name);
    return (size_t)(e - s) == n && !strncasecmp(s, name, n);
}

static int find(const char *b, long n, const char *sec, const char *key, struct hit *h)
{
    const char *p = b, *end = b + n;
    int in = 0;
    while (p < end) {
        const char *nl = memchr(p, '\n', end - p), *e = nl ? nl : end, *next = nl ? nl + 1 : end;
        const char *s = trim(p, &e);
        if (s < e && *s == '[') {
            const char *c = memchr(s, ']', e - s), *ne = c ? c : e, *ns = trim(s + 1, &ne);
            if ((in = same(ns, ne, sec)))
                h->send = next - b;
        } else if (in) {
            const char *eq = memchr(s, '=', e - s), *ke = eq ? eq : e, *ks = trim(s, &ke);
            if (s < e)
                h->send = next - b;
            if (same(ks, ke, key)) {
                h->line = p - b;
                h->next = next - b;
                h->ve = e;
                h->v = trim(eq ? eq + 1 : e, &h->ve);
                return 1;
            }
        }
        p = next;
    }
    return 0;
}

int GetPrivateProfileString(const char *sec, const char *key, const char *def, char *ret, int size, const char *path)
{
    char pb[PATH_MAX];
    const char *v = def ? def : "", *ve = v + strlen(v);
    struct hit h = { -1, -1, -1, NULL, NULL };
    long n, len = 0;
    char *b = sec && key && path ? slurp(winpath(path, pb), &n) : NULL;
    if (b && find(b, n, sec, key, &h)) {
        v = h.v;
        ve = h.ve;
        if (ve - v >= 2 && (*v == '"' || *v == '\'') && ve[-1] == *v) {
            v++;
            ve--;
        }
    } else {
        while (ve > v && ve[-1] == ' ')
            ve--;
    }
    if (size > 0) {
        len = ve - v < size ? ve - v : size - 1;
        memcpy(ret, v, len);
        ret[len] = 0;
    }
    free(b);
    return (int)len;
}

long WritePrivateProfileString(const char *sec, const char *key, const char *val, const char *path)
{
    char pb[PATH_MAX];
    struct hit h = { -1, -1, -1, NULL, NULL };
    long n = 0, at, from;
    char *b;
    FILE *f;
    int found, ok;
    if (!sec || !key || !path)
        return 0;
    path = winpath(path, pb);
    b = slurp(path, &n);
    found = b && find(b, n, sec, key, &h);
    if (!found && !val) {
        free(b);
        return 1;
    }
    at = found ? h.line : h.send >= 0 ? h.send : n;
    from = found ? h.next : at;
    if (!(f = fopen(path, "wb"))) {
        free(b);
        return 0;
    }
    fwrite(b, 1, at, f);
    if (at > 0 && b[at - 1] != '\n')
        fputs("\r\n", f);
    if (h.send < 0)
        fprintf(f, "[%s]\r\n", sec);
    if (val)
        fprintf(f, "%s=%s\r\n", key, val);
    fwrite(b + from, 1, n - from, f);
    ok = !ferror(f);
    ok = !fclose(f) && ok;
    free(b);
    return ok;
}
