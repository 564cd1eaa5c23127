/* Stands in for the Win32 window-station and thread calls of user32.dll and kernel32.dll that
 * Garvovex.System (015) makes: Linux has one console session, reported as window station "WinSta0"
 * with desktop "Default". Built into libuser32.so and libkernel32.so, which Mono finds for
 * "user32.dll" and "kernel32.dll" beside the program.
 * It also keeps a plain table of windows, made by CreateWindowExW, for the window calls of the
 * IxroRa navigator: parents and children, z-order, class names, extended styles and the owning
 * process; no window is drawn and no message is delivered. CreateFileW opens a file for its
 * identity only (GetFileInformationByHandle: device and inode), as Garvovex.System compares paths.
 * QueryFullProcessImageNameW answers the program path (/proc/<pid>/exe) of a process handle that
 * SetProcessHandleId has named (Mono's config maps kernel32.dll into the program itself, where the
 * exports of the loaded libuser32.so are found: both calls share its table). */
#define _GNU_SOURCE
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <unistd.h>
#include <sys/syscall.h>
#include <stdlib.h>
#include <sys/stat.h>
#include <errno.h>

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

/* The window table. Handles are 0x10000 + index; a window's z is raised when it comes to the top. */
#define MAX_WINDOWS 1024
#define GWL_STYLE (-16)
#define GWL_EXSTYLE (-20)
#define GW_HWNDNEXT 2
#define GW_OWNER 4

typedef struct { int alive; intptr_t parent; uint32_t thread, process, style, exstyle; long z; char cls[64]; } window_t;
typedef int (*enum_proc)(intptr_t hwnd, intptr_t lparam);

static window_t windows[MAX_WINDOWS];
static int window_count;
static long z_counter;

static window_t *find(intptr_t hwnd)
{
    intptr_t i = hwnd - 0x10000;
    return i >= 0 && i < window_count && windows[i].alive ? &windows[i] : 0;
}

static void narrow(const uint16_t *wide, char *out, size_t size)
{
    size_t i = 0;
    for (; wide && wide[i] && i + 1 < size; i++)
        out[i] = (char)wide[i];
    out[i] = 0;
}

intptr_t CreateWindowExW(uint32_t exstyle, const uint16_t *cls, const uint16_t *name, uint32_t style, int x, int y,
                         int width, int height, intptr_t parent, void *menu, void *instance, void *param)
{
    (void)name; (void)x; (void)y; (void)width; (void)height; (void)menu; (void)instance; (void)param;
    if (window_count == MAX_WINDOWS || (parent && !find(parent)))
        return 0;
    window_t *w = &windows[window_count];
    memset(w, 0, sizeof *w);
    w->alive = 1;
    w->parent = parent;
    w->thread = GetCurrentThreadId();
    w->process = (uint32_t)getpid();
    w->style = style;
    w->exstyle = exstyle;
    w->z = ++z_counter;
    narrow(cls, w->cls, sizeof w->cls);
    return 0x10000 + window_count++;
}

int DestroyWindow(intptr_t hwnd)
{
    window_t *w = find(hwnd);
    if (!w)
        return 0;
    w->alive = 0;
    for (int i = 0; i < window_count; i++)
        if (windows[i].alive && windows[i].parent == hwnd)
            DestroyWindow(0x10000 + i);
    return 1;
}

/* Not a Win32 call: the stand-in IxroRa host runs inside the program that drives it, and names here
 * the process its windows belong to (the host's own). */
int SetWindowProcessId(intptr_t hwnd, uint32_t process)
{
    window_t *w = find(hwnd);
    if (!w)
        return 0;
    w->process = process;
    return 1;
}

uint32_t GetWindowThreadProcessId(intptr_t hwnd, uint32_t *process)
{
    window_t *w = find(hwnd);
    if (process)
        *process = w ? w->process : 0;
    return w ? w->thread : 0;
}

int IsWindow(intptr_t hwnd) { return find(hwnd) != 0; }

int IsWindowVisible(intptr_t hwnd) { return find(hwnd) != 0; }

int GetWindowLongW(intptr_t hwnd, int index)
{
    window_t *w = find(hwnd);
    return !w ? 0 : index == GWL_EXSTYLE ? (int)w->exstyle : index == GWL_STYLE ? (int)w->style : 0;
}

/* The living children of parent (0: the top-level windows), topmost first. */
static int children(intptr_t parent, intptr_t *out)
{
    int n = 0;
    for (int i = 0; i < window_count; i++)
        if (windows[i].alive && windows[i].parent == parent)
            out[n++] = 0x10000 + i;
    for (int i = 1; i < n; i++)
        for (int j = i; j > 0 && find(out[j])->z > find(out[j - 1])->z; j--)
        {
            intptr_t t = out[j]; out[j] = out[j - 1]; out[j - 1] = t;
        }
    return n;
}

static int enumerate(intptr_t parent, uint32_t thread, enum_proc callback, intptr_t lparam, int descend)
{
    intptr_t list[MAX_WINDOWS];
    int n = children(parent, list);
    for (int i = 0; i < n; i++)
    {
        window_t *w = find(list[i]);
        if (!w || (thread && w->thread != thread))
            continue;
        if (!callback(list[i], lparam))
            return 0;
        if (descend && !enumerate(list[i], 0, callback, lparam, 1))
            return 0;
    }
    return 1;
}

int EnumWindows(enum_proc callback, intptr_t lparam) { enumerate(0, 0, callback, lparam, 0); return 1; }

int EnumThreadWindows(uint32_t thread, enum_proc callback, intptr_t lparam) { enumerate(0, thread, callback, lparam, 0); return 1; }

int EnumChildWindows(intptr_t parent, enum_proc callback, intptr_t lparam) { enumerate(parent, 0, callback, lparam, 1); return 1; }

intptr_t FindWindowExW(intptr_t parent, intptr_t after, const uint16_t *cls, const uint16_t *title)
{
    (void)title;
    char name[64];
    narrow(cls, name, sizeof name);
    intptr_t list[MAX_WINDOWS];
    int n = children(parent, list), passed = after == 0;
    for (int i = 0; i < n; i++)
    {
        if (passed && (!cls || strcmp(find(list[i])->cls, name) == 0))
            return list[i];
        passed |= list[i] == after;
    }
    return 0;
}

intptr_t GetTopWindow(intptr_t hwnd)
{
    intptr_t list[MAX_WINDOWS];
    return children(hwnd, list) ? list[0] : 0;
}

intptr_t GetWindow(intptr_t hwnd, uint32_t command)
{
    window_t *w = find(hwnd);
    if (!w || command != GW_HWNDNEXT)
        return 0;
    intptr_t list[MAX_WINDOWS];
    int n = children(w->parent, list);
    for (int i = 0; i + 1 < n; i++)
        if (list[i] == hwnd)
            return list[i + 1];
    return 0;
}

int BringWindowToTop(intptr_t hwnd)
{
    window_t *w = find(hwnd);
    if (w)
        w->z = ++z_counter;
    return w != 0;
}

/* Messages go nowhere: no window of the table has a window procedure. */
intptr_t SendMessageW(intptr_t hwnd, uint32_t message, intptr_t wparam, intptr_t lparam)
{
    (void)hwnd; (void)message; (void)wparam; (void)lparam;
    return 0;
}

int RedrawWindow(intptr_t hwnd, void *update, void *region, uint32_t flags) { (void)update; (void)region; (void)flags; return find(hwnd) != 0; }

int ShowWindow(intptr_t hwnd, int command) { (void)command; return find(hwnd) != 0; }

int SetWindowPos(intptr_t hwnd, intptr_t after, int x, int y, int cx, int cy, uint32_t flags)
{
    (void)after; (void)x; (void)y; (void)cx; (void)cy; (void)flags;
    return find(hwnd) != 0;
}

/* Files opened for their identity: a handle is 0x20000 + slot of a ring of the last stats. */
#define MAX_FILES 64
static struct stat files[MAX_FILES];
static unsigned file_count;

intptr_t CreateFileW(const uint16_t *name, uint32_t access, uint32_t share, void *security, uint32_t disposition,
                     uint32_t flags, intptr_t template_file)
{
    (void)access; (void)share; (void)security; (void)disposition; (void)flags; (void)template_file;
    char path[4096];
    narrow(name, path, sizeof path);
    unsigned slot = file_count++ % MAX_FILES;
    return stat(path, &files[slot]) == 0 ? 0x20000 + (intptr_t)slot : -1;
}

typedef struct { uint32_t attributes; uint32_t times[6]; uint32_t volume, size_high, size_low, links, index_high, index_low; } file_information_t;

int GetFileInformationByHandle(intptr_t handle, file_information_t *info)
{
    intptr_t slot = handle - 0x20000;
    if (slot < 0 || slot >= MAX_FILES || !info)
        return 0;
    struct stat *st = &files[slot];
    memset(info, 0, sizeof *info);
    info->attributes = S_ISDIR(st->st_mode) ? 0x10 : 0x80;
    info->volume = (uint32_t)st->st_dev;
    info->size_high = (uint32_t)((uint64_t)st->st_size >> 32);
    info->size_low = (uint32_t)st->st_size;
    info->links = (uint32_t)st->st_nlink;
    info->index_high = (uint32_t)((uint64_t)st->st_ino >> 32);
    info->index_low = (uint32_t)st->st_ino;
    return 1;
}

/* Process handles are the runtime's own (Mono's), which name no pid here: a table of the handles
 * whose process is known. Mono hands out one handle per process, so the handle that
 * Process.GetProcessById gives for the host's pid is the one its stand-in named. */
#define MAX_PROCESSES 64
static struct { intptr_t handle; uint32_t pid; } processes[MAX_PROCESSES];
static unsigned process_count;

/* Not a Win32 call: the stand-in IxroRa host names the process (its own) that a handle of the
 * runtime stands for; a handle named again takes the new process. */
int SetProcessHandleId(intptr_t handle, uint32_t pid)
{
    unsigned n = process_count < MAX_PROCESSES ? process_count : MAX_PROCESSES, i = 0;
    while (i < n && processes[i].handle != handle)
        i++;
    if (i == n)
        i = process_count++ % MAX_PROCESSES;
    processes[i].handle = handle;
    processes[i].pid = pid;
    return 1;
}

/* Writes the program path of the process as UTF-16 with its terminator and its length (without
 * it) in *size; fails with ERROR_INSUFFICIENT_BUFFER when *size characters can't hold it. */
int QueryFullProcessImageNameW(intptr_t process, uint32_t flags, uint16_t *name, uint32_t *size)
{
    (void)flags;
    char link[64], path[4096];
    ssize_t length = -1;
    for (unsigned i = 0; i < process_count && i < MAX_PROCESSES; i++)
        if (processes[i].handle == process)
        {
            snprintf(link, sizeof link, "/proc/%u/exe", processes[i].pid);
            length = readlink(link, path, sizeof path);
            break;
        }
    if (length < 0)
    {
        errno = EINVAL;
        return 0;
    }
    if (!size || (uint32_t)length + 1 > *size)
    {
        errno = ERROR_INSUFFICIENT_BUFFER;
        return 0;
    }
    for (ssize_t i = 0; i < length; i++)
        name[i] = (uint8_t)path[i];
    name[length] = 0;
    *size = (uint32_t)length;
    return 1;
}
