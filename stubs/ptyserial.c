/* LD_PRELOAD shim for running Mono's SerialPort against the device stand-in's pty.
   Mono 6.8 sets DTR/RTS with TIOCMGET then TIOCMSET, which a pty refuses (ENOTTY);
   for a pty slave answer them as a USB CDC port would, pass all else on. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real)(int, unsigned long, ...);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (request == TIOCMGET || request == TIOCMSET) {
        struct stat st;
        if (fstat(fd, &st) == 0 && S_ISCHR(st.st_mode) &&
            major(st.st_rdev) >= 136 && major(st.st_rdev) <= 143) {
            if (request == TIOCMGET && arg)
                *(int *)arg = 0; /* no modem lines set */
            return 0;
        }
    }
    if (!real)
        real = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    return real(fd, request, arg);
}
