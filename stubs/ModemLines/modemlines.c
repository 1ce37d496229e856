/*
 * Stand-in for a serial line's modem lines, loaded with LD_PRELOAD into the service that opens a pty.
 * A pty has no modem lines, so it refuses the TIOCMGET, TIOCMSET, TIOCMBIS and TIOCMBIC requests
 * with which Mono's SerialPort.Open sets RTS and DTR. When the real ioctl refuses one of those four
 * with ENOTTY, it is answered here from one remembered set of lines; every other call is the real one.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

static int lines;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real)(int, unsigned long, void *);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);

    if (!real)
        real = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");

    int result = real(fd, request, arg);
    if (result != -1 || errno != ENOTTY)
        return result;

    switch (request) {
    case TIOCMGET: *(int *)arg = lines; return 0;
    case TIOCMSET: lines = *(int *)arg; return 0;
    case TIOCMBIS: lines |= *(int *)arg; return 0;
    case TIOCMBIC: lines &= ~*(int *)arg; return 0;
    }
    return result;
}
