/* Stand-in for the modem lines of a real serial port. Preloaded (LD_PRELOAD) into the
 * program, it answers the modem-line ioctls that a pseudo-terminal refuses with ENOTTY
 * (TIOCMGET, TIOCMSET, TIOCMBIS, TIOCMBIC) with success, and no lines set for TIOCMGET,
 * so that Mono's SerialPort.Open accepts a socat link as a serial port. Every other call
 * goes to the real ioctl unchanged. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    void *arg;
    int result;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    result = real_ioctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET && arg)
            *(int *)arg = 0;
        return 0;
    }
    return result;
}
