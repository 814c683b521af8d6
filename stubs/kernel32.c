/* Stand-in for the calls of Windows' kernel32 that this project uses: the settings-file
   (GetPrivateProfile*) calls, with Windows' behaviour. .NET finds it as libkernel32.so,
   libKernel32.so and kernel32.dll.so. */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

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
