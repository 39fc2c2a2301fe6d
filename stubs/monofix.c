/*
 * monofix.c - host shim, not part of the product. Preloaded into mono
 * (LD_PRELOAD) to run and test QrDisplayFree here on Linux:
 *  (a) fopen/fopen64: when an open fails and the path holds '\', retry once
 *      with every '\' turned into '/' (libgdiplus opens image files with fopen,
 *      so Image.FromFile(StartupPath + "\\welcome-bg.jpg") works).
 *  (b) ioctl: when the real call fails for TIOCMBIS/TIOCMBIC/TIOCMSET/TIOCMGET
 *      (modem lines; pseudo-terminals refuse them), answer success, so that
 *      System.IO.Ports.SerialPort.Open works on a socat pty.
 * Build: gcc -shared -fPIC -o monofix.so monofix.c -ldl
 * Use:   LD_PRELOAD=/path/to/monofix.so mono Program.exe
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/ioctl.h>

typedef FILE *(*fopen_fn)(const char *, const char *);
typedef int (*ioctl_fn)(int, unsigned long, ...);

static FILE *open_with_slashes(fopen_fn real, const char *path, const char *mode)
{
    FILE *f = real(path, mode);
    if (f || !path || !strchr(path, '\\'))
        return f;
    char *copy = strdup(path);
    if (!copy)
        return NULL;
    for (char *p = copy; *p; p++)
        if (*p == '\\')
            *p = '/';
    f = real(copy, mode);
    free(copy);
    return f;
}

FILE *fopen(const char *path, const char *mode)
{
    static fopen_fn real;
    if (!real)
        real = (fopen_fn)dlsym(RTLD_NEXT, "fopen");
    return open_with_slashes(real, path, mode);
}

FILE *fopen64(const char *path, const char *mode)
{
    static fopen_fn real;
    if (!real)
        real = (fopen_fn)dlsym(RTLD_NEXT, "fopen64");
    return open_with_slashes(real, path, mode);
}

int ioctl(int fd, unsigned long request, ...)
{
    static ioctl_fn real;
    if (!real)
        real = (ioctl_fn)dlsym(RTLD_NEXT, "ioctl");
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    int r = real(fd, request, arg);
    if (r == -1) {
        switch (request) {
        case TIOCMGET:
            /* a connected line: carrier, DSR and CTS up */
            if (arg)
                *(int *)arg = TIOCM_CAR | TIOCM_DSR | TIOCM_CTS;
            return 0;
        case TIOCMBIS:
        case TIOCMBIC:
        case TIOCMSET:
            return 0;
        }
    }
    return r;
}
