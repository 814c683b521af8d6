/* Stand-in for the calls of Windows' kernel32 that this project uses: the settings-file
   (GetPrivateProfile*) calls, with Windows' behaviour; console control handlers; VirtualAlloc and
   VirtualFree; and event objects for the driver stand-in, made and set by callbacks that the
   startup hook of stubs/ hands in. .NET finds it as libkernel32.so, libKernel32.so and
   kernel32.dll.so. */
#include <ctype.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/mman.h>
#include <unistd.h>

static char *trim(char *s)
{
    char *end;
    while (isspace((unsigned char)*s))
        s++;
    end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1]))
        *--end = '\0';
    return s;
}

/* A backslash in a Windows path is a folder separator. */
static FILE *open_settings(const char *file)
{
    char path[4096];
    size_t i;
    if (file == NULL || strlen(file) >= sizeof path)
        return NULL;
    for (i = 0; file[i]; i++)
        path[i] = file[i] == '\\' ? '/' : file[i];
    path[i] = '\0';
    return fopen(path, "r");
}

/* Calls visit with each key and value of the section (names compare without case) until it
   returns non-zero; returns that, or 0. */
static int each_entry(const char *file, const char *section, int (*visit)(const char *key, const char *value, void *context), void *context)
{
    char line[4096];
    int inside = 0, stop = 0;
    FILE *f = open_settings(file);
    if (f == NULL || section == NULL) {
        if (f)
            fclose(f);
        return 0;
    }
    while (!stop && fgets(line, sizeof line, f)) {
        char *text = trim(line), *equals;
        if (*text == ';' || *text == '\0')
            continue;
        if (*text == '[') {
            char *close = strchr(text, ']');
            if (close)
                *close = '\0';
            inside = strcasecmp(trim(text + 1), section) == 0;
            continue;
        }
        if (!inside || (equals = strchr(text, '=')) == NULL)
            continue;
        *equals = '\0';
        stop = visit(trim(text), trim(equals + 1), context);
    }
    fclose(f);
    return stop;
}

struct lookup { const char *key; char *value; int size; int length; };

static int copy_value(const char *key, const char *value, void *context)
{
    struct lookup *l = context;
    if (strcasecmp(key, l->key) != 0)
        return 0;
    l->length = (int)strlen(value);
    if (l->length > l->size - 1)
        l->length = l->size - 1;
    memcpy(l->value, value, l->length);
    l->value[l->length] = '\0';
    return 1;
}

int GetPrivateProfileString(const char *section, const char *key, const char *defaultValue, char *value, int size, const char *file)
{
    struct lookup l = { key, value, size, 0 };
    if (value == NULL || size <= 0)
        return 0;
    if (key != NULL && each_entry(file, section, copy_value, &l))
        return l.length;
    l.key = "";
    copy_value("", defaultValue ? defaultValue : "", &l);
    return l.length;
}

int GetPrivateProfileInt(const char *section, const char *key, int defaultValue, const char *file)
{
    char value[64];
    struct lookup l = { key, value, sizeof value, 0 };
    if (key == NULL || !each_entry(file, section, copy_value, &l))
        return defaultValue;
    return (int)strtol(value, NULL, 10);
}

struct listing { char *buffer; int size; int length; int truncated; };

static int append_entry(const char *key, const char *value, void *context)
{
    struct listing *s = context;
    int needed = (int)(strlen(key) + 1 + strlen(value) + 1);
    if (s->length + needed + 1 > s->size) {
        s->truncated = 1;
        return 1;
    }
    s->length += sprintf(s->buffer + s->length, "%s=%s", key, value) + 1;
    return 0;
}

/* The section's entries as key=value strings, each ended by a NUL, then one more NUL. */
int GetPrivateProfileSection(const char *section, char *buffer, int size, const char *file)
{
    struct listing s = { buffer, size, 0, 0 };
    if (buffer == NULL || size < 2) {
        if (buffer && size > 0)
            buffer[0] = '\0';
        return 0;
    }
    each_entry(file, section, append_entry, &s);
    buffer[s.length] = '\0';
    if (s.length == 0)
        buffer[1] = '\0';
    return s.truncated ? size - 2 : s.length;
}

static void *(*make_event)(void);
static int (*set_event)(void *event);

void StandInSetEventCallbacks(void *(*make)(void), int (*set)(void *event))
{
    make_event = make;
    set_event = set;
}

/* Every event is manual-reset and made unset, the only kind the driver stand-in asks for;
   without the hook's callbacks there is none. */
void *CreateEventA(void *attributes, int manualReset, int initialState, const char *name)
{
    (void)attributes; (void)manualReset; (void)initialState; (void)name;
    return make_event ? make_event() : NULL;
}

int SetEvent(void *event)
{
    return set_event && event ? set_event(event) : 0;
}

#define MAX_HANDLERS 16
static int (*handlers[MAX_HANDLERS])(uint32_t type);
static int handlerCount;
static pthread_mutex_t handlerLock = PTHREAD_MUTEX_INITIALIZER;

int SetConsoleCtrlHandler(int (*handler)(uint32_t type), int add)
{
    int i, done = 0;
    if (handler == NULL)
        return 0;
    pthread_mutex_lock(&handlerLock);
    if (add && handlerCount < MAX_HANDLERS) {
        handlers[handlerCount++] = handler;
        done = 1;
    }
    for (i = handlerCount - 1; !add && i >= 0 && !done; i--)
        if (handlers[i] == handler) {
            memmove(&handlers[i], &handlers[i + 1], (handlerCount - i - 1) * sizeof handlers[0]);
            handlerCount--;
            done = 1;
        }
    pthread_mutex_unlock(&handlerLock);
    return done;
}

/* The hook's Ctrl-C: the handlers run from the last added to the first until one returns TRUE;
   returns whether one did, that is whether the process goes on. */
int StandInConsoleCtrl(uint32_t type)
{
    int (*copy[MAX_HANDLERS])(uint32_t);
    int i, count;
    pthread_mutex_lock(&handlerLock);
    count = handlerCount;
    memcpy(copy, handlers, sizeof copy);
    pthread_mutex_unlock(&handlerLock);
    for (i = count - 1; i >= 0; i--)
        if (copy[i](type))
            return 1;
    return 0;
}

#define MEM_COMMIT 0x1000
#define MEM_RELEASE 0x8000
#define PAGE_READWRITE 0x04

/* Committed read-write memory; a page in front keeps the size for VirtualFree. */
void *VirtualAlloc(void *address, uint32_t size, uint32_t type, uint32_t protect)
{
    size_t page = (size_t)sysconf(_SC_PAGESIZE), total = page + size;
    char *block;
    if (address != NULL || size == 0 || !(type & MEM_COMMIT) || protect != PAGE_READWRITE)
        return NULL;
    block = mmap(NULL, total, PROT_READ | PROT_WRITE, MAP_PRIVATE | MAP_ANONYMOUS, -1, 0);
    if (block == MAP_FAILED)
        return NULL;
    *(size_t *)block = total;
    return block + page;
}

int VirtualFree(void *address, uint32_t size, uint32_t type)
{
    char *block = (char *)address - sysconf(_SC_PAGESIZE);
    if (address == NULL || size != 0 || type != MEM_RELEASE)
        return 0;
    return munmap(block, *(size_t *)block) == 0;
}
