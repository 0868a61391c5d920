/* Part of the RF4000 tag reader stand-in: loaded into mono with LD_PRELOAD, it lets the
 * modem-control ioctls (TIOCMGET, TIOCMSET, TIOCMBIS, TIOCMBIC) succeed where the real call fails,
 * as it does on the stand-in's pseudo-terminal, so that SerialPort.Open can set DTR and RTS.
 * Build: gcc -shared -fPIC -o libmodemctl.so modemctl.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real_ioctl)(int, unsigned long, void *);
	va_list args;
	void *arg;
	int result;

	va_start(args, request);
	arg = va_arg(args, void *);
	va_end(args);
	if (!real_ioctl)
		real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
	result = real_ioctl(fd, request, arg);
	if (result == -1 && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
		if (request == TIOCMGET)
			*(int *)arg = 0;
		return 0;
	}
	return result;
}
