/* Stand-in for the modem-control lines (DTR/RTS) of a real COM port driver. A pty from socat
 * refuses TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC, which Mono's SerialPort.Open uses; loaded with
 * LD_PRELOAD, this answers just those requests on a terminal with success. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

static int lines = TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR | TIOCM_CD;

int ioctl(int fd, unsigned long req, ...)
{
    static int (*real)(int, unsigned long, ...);
    va_list ap;
    va_start(ap, req);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real)
        real = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int r = real(fd, req, arg);
    if (r < 0 && errno == ENOTTY && isatty(fd)) {
        switch (req) {
        case TIOCMGET: *(int *)arg = lines; return 0;
        case TIOCMSET: lines = *(int *)arg; return 0;
        case TIOCMBIS: lines |= *(int *)arg; return 0;
        case TIOCMBIC: lines &= ~*(int *)arg; return 0;
        }
        errno = ENOTTY;
    }
    return r;
}
