/* Stands in for winmm.dll's PlaySound, a Windows library: it writes the sound's name to the
 * console and returns true. Built to libwinmm.so beside PELVOTO.exe, where mono finds it for
 * DllImport("winmm.dll").
 * Build: gcc -shared -fPIC -o libwinmm.so winmm.c */
#include <stdio.h>

int PlaySound(const char *sound, void *module, int flags)
{
	printf("PlaySound: %s\n", sound ? sound : "");
	fflush(stdout);
	return 1;
}
