/*
 * Stand-in for the packaging library hpbsicfg (a Windows installer builder): PackageResources
 * writes the file `setup` as a self-extracting shell archive of the folder `path`, a shell header
 * that unpacks into the extract path (or the folder given as its first argument), followed by a
 * tar.gz of the folder made with tar. Returns 0 on success.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <uchar.h>

/* The header has this many lines; the archive starts on the next one. */
#define HEADER_LINES 6

/* Writes s into dst as one single-quoted shell word. */
static void quote(char *dst, size_t size, const char *s)
{
    size_t n = 0;
    dst[n++] = '\'';
    for (; *s && n + 6 < size; s++) {
        if (*s == '\'') {
            memcpy(dst + n, "'\\''", 4);
            n += 4;
        } else {
            dst[n++] = *s;
        }
    }
    dst[n++] = '\'';
    dst[n] = '\0';
}

int PackageResourcesA(const char *moduleName, const char *path, const char *extractPath,
                      const char *printer, const char *port, const char *setup, const char *setupGUIDKey)
{
    FILE *out, *tar;
    char quoted[4096], buffer[8192];
    size_t n;
    int status;

    if (path == NULL || setup == NULL)
        return 1;
    out = fopen(setup, "wb");
    if (out == NULL)
        return 1;
    quote(quoted, sizeof quoted, extractPath ? extractPath : ".");
    fprintf(out, "#!/bin/sh\n# Self-extracting package %s\ndest=${1:-%s}\nmkdir -p \"$dest\" || exit 1\n"
                 "tail -n +%d \"$0\" | tar -xzf - -C \"$dest\"\nexit $?\n",
            setupGUIDKey ? setupGUIDKey : "", quoted, HEADER_LINES + 1);
    fflush(out);

    quote(quoted, sizeof quoted, path);
    snprintf(buffer, sizeof buffer, "tar -czf - -C %s .", quoted);
    tar = popen(buffer, "r");
    if (tar == NULL) {
        fclose(out);
        return 1;
    }
    while ((n = fread(buffer, 1, sizeof buffer, tar)) > 0)
        fwrite(buffer, 1, n, out);
    status = pclose(tar);
    if (fclose(out) != 0 || status != 0)
        return 1;
    chmod(setup, 0755);
    return 0;
}

/* UTF-16 to UTF-8; the result is freed by the caller. */
static char *utf8(const char16_t *s)
{
    size_t len = 0, n = 0;
    char *out;
    if (s == NULL)
        return NULL;
    while (s[len])
        len++;
    out = malloc(len * 3 + 1);
    for (size_t i = 0; i < len; i++) {
        unsigned long c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < len && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000) {
            c = 0x10000 + ((c - 0xD800) << 10) + (s[i + 1] - 0xDC00);
            i++;
        }
        if (c < 0x80) {
            out[n++] = (char)c;
        } else if (c < 0x800) {
            out[n++] = (char)(0xC0 | (c >> 6));
            out[n++] = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            out[n++] = (char)(0xE0 | (c >> 12));
            out[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[n++] = (char)(0x80 | (c & 0x3F));
        } else {
            out[n++] = (char)(0xF0 | (c >> 18));
            out[n++] = (char)(0x80 | ((c >> 12) & 0x3F));
            out[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[n++] = (char)(0x80 | (c & 0x3F));
        }
    }
    out[n] = '\0';
    return out;
}

int PackageResourcesW(const char16_t *moduleName, const char16_t *path, const char16_t *extractPath,
                      const char16_t *printer, const char16_t *port, const char16_t *setup, const char16_t *setupGUIDKey)
{
    char *a[7];
    const char16_t *w[7] = { moduleName, path, extractPath, printer, port, setup, setupGUIDKey };
    int i, result;
    for (i = 0; i < 7; i++)
        a[i] = utf8(w[i]);
    result = PackageResourcesA(a[0], a[1], a[2], a[3], a[4], a[5], a[6]);
    for (i = 0; i < 7; i++)
        free(a[i]);
    return result;
}
