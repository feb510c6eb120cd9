/* Stand-in for Windows' kernel32.dll CreateEvent, for Mono off Windows (mapped by App.config's dllmap).
 * A named event is a lock file, flock'ed for as long as the process that first named it lives:
 * that process gets last error 0, any other that names it meanwhile gets ERROR_ALREADY_EXISTS. */
#include <errno.h>
#include <fcntl.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <sys/file.h>
#include <unistd.h>

#define ERROR_ALREADY_EXISTS 183

void *CreateEvent(void *attributes, int manualReset, int initialState, const char *name)
{
	char path[4096];
	const char *dir = getenv("TMPDIR");
	int length = snprintf(path, sizeof path, "%s/", dir && *dir ? dir : "/tmp");
	for (; *name && length < (int)sizeof path - 6; name++)
		path[length++] = (*name == '\\' || *name == '/') ? '_' : *name;
	snprintf(path + length, sizeof path - length, ".lock");

	int fd = open(path, O_RDWR | O_CREAT | O_CLOEXEC, 0666);
	if (fd < 0)
		return NULL;
	errno = flock(fd, LOCK_EX | LOCK_NB) == 0 ? 0 : ERROR_ALREADY_EXISTS;
	return (void *)(intptr_t)(fd + 1);
}
