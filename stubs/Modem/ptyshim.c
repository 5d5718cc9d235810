/* ptyshim.c: stand-in for a real serial port's modem-control lines (an LD_PRELOAD shim).
 *
 * Mono's SerialPort sets DTR and RTS through ioctl(TIOCMGET/TIOCMSET). A pseudo-terminal has
 * no modem-control lines, so those calls fail with ENOTTY ("Inappropriate ioctl for device")
 * and SerialPort.Open throws. Preloaded into a run that opens a pty (the fake modem's or the
 * console mirror's), this shim makes the modem-control ioctls succeed on a pty and keeps the
 * line state per descriptor, so TIOCMGET reads back what was set. Every other ioctl, and these
 * ones on a real serial port, go to libc untouched.
 *
 * Build: gcc -shared -fPIC -O2 -o ptyshim.so ptyshim.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>

#define MAX_FDS 1024

static int lines[MAX_FDS];

/* Unix98 pty slaves (/dev/pts/N) have majors 136-143. */
static int is_pty(int fd)
{
    struct stat st;
    if (fstat(fd, &st) != 0 || !S_ISCHR(st.st_mode)) return 0;
    return major(st.st_rdev) >= 136 && major(st.st_rdev) <= 143;
}

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...) = 0;
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl) real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");

    int rc = real_ioctl(fd, request, arg);
    if (rc != -1 || errno != ENOTTY || fd < 0 || fd >= MAX_FDS || !arg) return rc;
    if (request != TIOCMGET && request != TIOCMSET && request != TIOCMBIS && request != TIOCMBIC) return rc;
    if (!is_pty(fd)) return rc;

    int *bits = (int *)arg;
    if (request == TIOCMGET) *bits = lines[fd];
    else if (request == TIOCMSET) lines[fd] = *bits;
    else if (request == TIOCMBIS) lines[fd] |= *bits;
    else lines[fd] &= ~*bits;
    errno = 0;
    return 0;
}
