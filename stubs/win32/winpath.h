/* Maps the Windows path forms the project builds ("file:" left by CodeBase, backslash separators) onto this file system; shared by winpath.c and kernel32.c. */
#include <limits.h>
#include <string.h>

/* Returns p unchanged, or its mapped form written into buf (PATH_MAX bytes). A "file:" at the
   start, or after a '/' (Mono puts the working directory in front of it), drops all before it. */
static const char *winpath(const char *p, char *buf)
{
    const char *f = p ? strstr(p, "file:") : NULL;
    size_t i;
    if (f && f != p && f[-1] != '/')
        f = NULL;
    if (!p || (!f && !strchr(p, '\\')))
        return p;
    if (f)
        p = f + 5;
    for (i = 0; p[i] && i < PATH_MAX - 1; i++)
        buf[i] = p[i] == '\\' ? '/' : p[i];
    buf[i] = 0;
    return buf;
}
