/*
 * Stand-in for the Windows library kernel32 as 004 calls it through DllImport ("kernel32" and "kernel32.dll"),
 * built here as libKernel32.so and mapped for Mono by EVVETIA.Tools.dll.config. Only the functions 004 calls,
 * as 004 declares them (Ansi strings, int handles, Win32 BOOL as int). FileWrite's CreateFile, WriteFile,
 * GetFileSize and CloseHandle and FileDelete's DeleteFile do the file work with POSIX calls (a handle is the file
 * descriptor; errno is the last error Mono keeps). Beep (SymelorSound, mySpeaker) stands in for the speaker: it
 * writes the tone to standard error and waits for its duration.
 */
#define _POSIX_C_SOURCE 200809L
#include <stdio.h>
#include <stdint.h>
#include <errno.h>
#include <fcntl.h>
#include <time.h>
#include <unistd.h>
#include <sys/stat.h>

#define GENERIC_READ 0x80000000u
#define GENERIC_WRITE 0x40000000u
#define CREATE_NEW 1
#define CREATE_ALWAYS 2
#define OPEN_EXISTING 3
#define INVALID_HANDLE_VALUE (-1)
#define INVALID_FILE_SIZE 0xFFFFFFFFu

int CreateFile(const char *filename, uint32_t desiredAccess, uint32_t shareMode, uint32_t attributes,
               uint32_t creationDisposition, uint32_t flagsAndAttributes, uint32_t templateFile)
{
    int flags;
    if ((desiredAccess & GENERIC_READ) && (desiredAccess & GENERIC_WRITE))
        flags = O_RDWR;
    else if (desiredAccess & GENERIC_WRITE)
        flags = O_WRONLY;
    else
        flags = O_RDONLY;
    switch (creationDisposition) {
    case CREATE_NEW: flags |= O_CREAT | O_EXCL; break;
    case CREATE_ALWAYS: flags |= O_CREAT | O_TRUNC; break;
    case OPEN_EXISTING: break;
    default: errno = EINVAL; return INVALID_HANDLE_VALUE;
    }
    return open(filename, flags, 0666);
}

int CloseHandle(int hFile)
{
    return close(hFile) == 0;
}

int WriteFile(int hFile, const void *lpBuffer, int nBytesToWrite, int *nBytesWritten, int overlapped)
{
    ssize_t n = write(hFile, lpBuffer, (size_t)nBytesToWrite);
    if (nBytesWritten)
        *nBytesWritten = n < 0 ? 0 : (int)n;
    return n >= 0;
}

uint32_t GetFileSize(int hFile, uint32_t *lpFileSizeHigh)
{
    struct stat st;
    if (fstat(hFile, &st) != 0)
        return INVALID_FILE_SIZE;
    if (lpFileSizeHigh)
        *lpFileSizeHigh = (uint32_t)((uint64_t)st.st_size >> 32);
    return (uint32_t)st.st_size;
}

int DeleteFile(const char *filename)
{
    return unlink(filename) == 0;
}

int Beep(int freq, int dur)
{
    struct timespec ts = { dur / 1000, (long)(dur % 1000) * 1000000L };
    fprintf(stderr, "Beep: %d Hz, %d ms\n", freq, dur);
    while (nanosleep(&ts, &ts) != 0 && errno == EINTR)
        ;
    return 1;
}
