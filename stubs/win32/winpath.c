/* Stand-in for Windows path handling: an LD_PRELOAD library that maps "file:" and backslash paths (see winpath.h) for the libc calls Mono makes on files: open, stat, lstat, access, opendir, unlink, rename, mkdir, rmdir. */
#define _GNU_SOURCE
#include <dirent.h>
#include <dlfcn.h>
#include <fcntl.h>
#include <stdarg.h>
#include <sys/stat.h>
#include <unistd.h>
#include "winpath.h"

#define NEXT(f) static __typeof__(f) *next; if (!next) next = (__typeof__(f) *)dlsym(RTLD_NEXT, #f)
#define MAP(p) char b_##p[PATH_MAX]; p = winpath(p, b_##p)
#define WRAP0(R, f) R f(const char *p) { NEXT(f); MAP(p); return next(p); }
#define WRAP1(R, f, T) R f(const char *p, T a) { NEXT(f); MAP(p); return next(p, a); }

WRAP0(DIR *, opendir)
WRAP0(int, unlink)
WRAP0(int, rmdir)
WRAP1(int, stat, struct stat *)
WRAP1(int, lstat, struct stat *)
WRAP1(int, access, int)
WRAP1(int, mkdir, mode_t)

int rename(const char *p, const char *q)
{
    NEXT(rename);
    MAP(p);
    MAP(q);
    return next(p, q);
}

int open(const char *p, int flags, ...)
{
    mode_t mode = 0;
    NEXT(open);
    MAP(p);
    if (flags & (O_CREAT | O_TMPFILE)) {
        va_list ap;
        va_start(ap, flags);
        mode = va_arg(ap, mode_t);
        va_end(ap);
    }
    return next(p, flags, mode);
}
