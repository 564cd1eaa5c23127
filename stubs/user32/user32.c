/* Stands in for the Win32 window-station and thread calls of user32.dll and kernel32.dll that
 * Garvovex.System (015) makes: Linux has one console session, reported as window station "WinSta0"
 * with desktop "Default". Built into libuser32.so and libkernel32.so, which Mono finds for
 * "user32.dll" and "kernel32.dll" beside the program. */
#define _GNU_SOURCE
#include <stdint.h>
#include <string.h>
#include <unistd.h>
#include <sys/syscall.h>

#define UOI_NAME 2
#define ERROR_INSUFFICIENT_BUFFER 122

static void *const window_station = (void *)0x5747;
static void *const desktop = (void *)0x4445;

void *GetProcessWindowStation(void) { return window_station; }

void *GetThreadDesktop(uint32_t thread_id) { (void)thread_id; return desktop; }

int CloseWindowStation(void *handle) { return handle == window_station; }

int CloseDesktop(void *handle) { return handle == desktop; }

/* Writes the object's name as UTF-16 with its terminator; reports the size needed when the buffer
 * is too small. */
int GetUserObjectInformationW(void *handle, int index, void *info, uint32_t length, uint32_t *needed)
{
    const char *name = handle == window_station ? "WinSta0" : handle == desktop ? "Default" : 0;
    if (name == 0 || index != UOI_NAME)
        return 0;
    uint32_t size = (uint32_t)(strlen(name) + 1) * 2;
    if (needed)
        *needed = size;
    if (info == 0 || length < size)
        return 0;
    uint16_t *out = info;
    for (size_t i = 0; i <= strlen(name); i++)
        out[i] = (uint16_t)name[i];
    return 1;
}

uint32_t GetCurrentThreadId(void) { return (uint32_t)syscall(SYS_gettid); }
