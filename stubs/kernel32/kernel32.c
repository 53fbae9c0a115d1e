/*
 * Stand-in for the Windows backup API of kernel32.dll (CreateFile, BackupRead, BackupWrite,
 * CloseHandle) on Linux, where Mono has no kernel32. TaskBAR.exe.config maps kernel32.dll to this
 * library. The backup stream here is the file's data alone; a failing call leaves errno as the last
 * error, which Mono hands to Marshal.GetLastWin32Error and so to new Win32Exception().
 */
#include <errno.h>
#include <fcntl.h>
#include <stdint.h>
#include <unistd.h>

#define GENERIC_READ 0x80000000u
#define GENERIC_WRITE 0x40000000u
#define CREATE_ALWAYS 2u
#define OPEN_EXISTING 3u

intptr_t CreateFile(const char *path, uint32_t desiredAccess, uint32_t shareMode, void *securityAttributes,
	uint32_t creationDisposition, uint32_t flagsAndAttributes, void *templateHandle)
{
	int flags;

	if (creationDisposition == OPEN_EXISTING && (desiredAccess & GENERIC_READ))
		flags = O_RDONLY;
	else if (creationDisposition == CREATE_ALWAYS && (desiredAccess & GENERIC_WRITE))
		flags = O_WRONLY | O_CREAT | O_TRUNC;
	else {
		errno = EINVAL;
		return -1;
	}
	return open(path, flags, 0666);
}

int CloseHandle(intptr_t handle)
{
	return close((int)handle) == 0;
}

/* Reads the next part of the file into the buffer; 0 bytes read marks its end. The call with abort
 * set ends the context, which holds nothing here. */
int BackupRead(intptr_t handle, unsigned char *buffer, uint32_t bytesToRead, uint32_t *bytesRead,
	int abort, int processSecurity, void **context)
{
	ssize_t n;

	*bytesRead = 0;
	if (abort)
		return 1;
	n = read((int)handle, buffer, bytesToRead);
	if (n < 0)
		return 0;
	*bytesRead = (uint32_t)n;
	return 1;
}

/* Writes the whole buffer to the file. */
int BackupWrite(intptr_t handle, unsigned char *buffer, uint32_t bytesToWrite, uint32_t *bytesWritten,
	int abort, int processSecurity, void **context)
{
	ssize_t n;

	*bytesWritten = 0;
	if (abort)
		return 1;
	while (*bytesWritten < bytesToWrite) {
		n = write((int)handle, buffer + *bytesWritten, bytesToWrite - *bytesWritten);
		if (n < 0)
			return 0;
		*bytesWritten += (uint32_t)n;
	}
	return 1;
}
