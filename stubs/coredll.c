/* Stand-in for the PDA's coredll.dll (Windows CE), built as libcoredll.so for Mono.
   Only SHCreateShortcut, the one call the program makes. */
#include <stdio.h>
#include <string.h>

/* Writes the shortcut in Windows CE's form "<length of target>#<target>";
   backslashes in its path are read as slashes. Nonzero when written. */
int SHCreateShortcut(const char *shortcut, const char *target)
{
    char path[4096];
    size_t i;
    FILE *f;
    for (i = 0; shortcut[i] && i < sizeof path - 1; i++)
        path[i] = shortcut[i] == '\\' ? '/' : shortcut[i];
    path[i] = '\0';
    f = fopen(path, "w");
    if (!f)
        return 0;
    fprintf(f, "%zu#%s", strlen(target), target);
    return fclose(f) == 0;
}
