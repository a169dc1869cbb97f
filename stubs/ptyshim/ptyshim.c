/*
 * Stand-in for the modem lines of a real serial port. Pseudo-terminals have no modem lines, and
 * Mono's SerialPort reads and sets them when it opens a port, which fails on a pty. Preloaded into
 * mono (LD_PRELOAD=libptyshim.so), this lets those ioctl calls succeed on a pty, so the program's
 * real SerialPort code runs against the stand-in devices (pty pairs made with socat).
 *   gcc -shared -fPIC -o libptyshim.so ptyshim.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...) = 0;
    va_list ap;
    void *arg;
    int result;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    result = real_ioctl(fd, request, arg);
    if (result < 0 && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
    {
        /* A pty has no lines: report DSR, CTS and CD up, and take every change. */
        if (request == TIOCMGET && arg)
            *(int *)arg = TIOCM_DSR | TIOCM_CTS | TIOCM_CAR;
        errno = 0;
        return 0;
    }
    return result;
}
