/*
 * serial_lines.c: stand-in for the modem lines of a serial port, so that Mono's SerialPort
 * opens the pseudo-terminal of the TFT board stand-in (tft_board.py).
 * An LD_PRELOAD library: Mono reads and sets the modem lines with TIOCMGET and TIOCMSET, which a
 * pseudo-terminal refuses with ENOTTY. Where the real call fails so, it answers as a serial port
 * whose modem lines are all low; every other call passes through unchanged.
 * Build: gcc -shared -fPIC -o stubs/serial_lines.so stubs/serial_lines.c -ldl
 */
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
    int ret;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    ret = real_ioctl(fd, request, arg);
    if (ret == -1 && errno == ENOTTY) {
        if (request == TIOCMGET) {
            *(int *)arg = 0;
            return 0;
        }
        if (request == TIOCMSET)
            return 0;
    }
    return ret;
}
