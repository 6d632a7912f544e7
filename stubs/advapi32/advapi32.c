/*
 * Stand-in for the Windows registry functions of Advapi32.dll (RegOpenKeyEx, RegQueryValueEx,
 * RegQueryInfoKey, RegEnumKeyEx, RegCloseKey), for running seltevo's ToolsRegistry on Linux.
 *
 * The registry lives in the folder that the environment variable REGISTRY_ROOT names: one
 * directory per hive (HKEY_LOCAL_MACHINE, ...), a directory per key and a file per value. A value
 * file holds the value's type as 4 bytes, little-endian, followed by its raw data exactly as
 * RegQueryValueEx hands it back (strings in UTF-16LE with their NULs). Names are matched without
 * regard to case, as Windows does. There is one view: the KEY_WOW64_* flags are ignored.
 */
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>

#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_OUTOFMEMORY 14
#define ERROR_MORE_DATA 234
#define ERROR_NO_MORE_ITEMS 259

typedef uintptr_t HKEY;

/* An open key is a heap block holding the key's directory path. */
typedef struct
{
    char path[1];
} OpenKey;

static const char *hive_names[] = {
    "HKEY_CLASSES_ROOT", "HKEY_CURRENT_USER", "HKEY_LOCAL_MACHINE", "HKEY_USERS",
    "HKEY_PERFORMANCE_DATA", "HKEY_CURRENT_CONFIG", "HKEY_DYN_DATA"
};

static int is_predefined(HKEY key)
{
    return key >= 0x80000000u && key <= 0x80000006u;
}

/* Writes the UTF-8 form of a NUL-terminated UTF-16 string; the caller frees it. */
static char *utf16_to_utf8(const uint16_t *text)
{
    size_t length = 0;
    while (text != NULL && text[length] != 0)
        length++;
    char *out = malloc(length * 3 + 1);
    char *p = out;
    if (out == NULL)
        return NULL;
    for (size_t i = 0; i < length; i++)
    {
        uint32_t c = text[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < length && text[i + 1] >= 0xDC00 && text[i + 1] < 0xE000)
        {
            c = 0x10000 + ((c - 0xD800) << 10) + (text[++i] - 0xDC00);
        }
        if (c < 0x80)
            *p++ = (char)c;
        else if (c < 0x800)
        {
            *p++ = (char)(0xC0 | (c >> 6));
            *p++ = (char)(0x80 | (c & 0x3F));
        }
        else if (c < 0x10000)
        {
            *p++ = (char)(0xE0 | (c >> 12));
            *p++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *p++ = (char)(0x80 | (c & 0x3F));
        }
        else
        {
            *p++ = (char)(0xF0 | (c >> 18));
            *p++ = (char)(0x80 | ((c >> 12) & 0x3F));
            *p++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *p++ = (char)(0x80 | (c & 0x3F));
        }
    }
    *p = 0;
    return out;
}

/* Decodes the next character of a UTF-8 string and moves past it. */
static uint32_t next_utf8(const unsigned char **text)
{
    const unsigned char *s = *text;
    uint32_t c = *s++;
    int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
    if (more)
        c &= 0x3F >> more;
    while (more-- > 0 && (*s & 0xC0) == 0x80)
        c = (c << 6) | (*s++ & 0x3F);
    *text = s;
    return c;
}

/* Writes a UTF-8 name as UTF-16 (when out is given) and returns its length in UTF-16 units. */
static int utf8_to_utf16(const char *name, uint16_t *out)
{
    const unsigned char *s = (const unsigned char *)name;
    int units = 0;
    while (*s)
    {
        uint32_t c = next_utf8(&s);
        if (c >= 0x10000)
        {
            if (out)
            {
                out[units] = (uint16_t)(0xD800 + ((c - 0x10000) >> 10));
                out[units + 1] = (uint16_t)(0xDC00 + ((c - 0x10000) & 0x3FF));
            }
            units += 2;
        }
        else
        {
            if (out)
                out[units] = (uint16_t)c;
            units++;
        }
    }
    if (out)
        out[units] = 0;
    return units;
}

static const char *key_path(HKEY key, char *hive_path, size_t size)
{
    if (is_predefined(key))
    {
        const char *root = getenv("REGISTRY_ROOT");
        snprintf(hive_path, size, "%s/%s", root ? root : ".", hive_names[key - 0x80000000u]);
        return hive_path;
    }
    return key ? ((OpenKey *)key)->path : NULL;
}

/*
 * Appends one path component to path, taking the entry of that name in any case when no exact
 * match exists. Returns 0 when nothing of that name is there.
 */
static int append_component(char *path, const char *name, size_t length)
{
    size_t end = strlen(path);
    path[end] = '/';
    memcpy(path + end + 1, name, length);
    path[end + 1 + length] = 0;
    struct stat st;
    if (stat(path, &st) == 0)
        return 1;
    path[end] = 0;
    DIR *dir = opendir(path);
    path[end] = '/';
    if (dir == NULL)
        return 0;
    struct dirent *entry;
    int found = 0;
    while (!found && (entry = readdir(dir)) != NULL)
    {
        if (strlen(entry->d_name) == length && strncasecmp(entry->d_name, name, length) == 0)
        {
            memcpy(path + end + 1, entry->d_name, length);
            found = 1;
        }
    }
    closedir(dir);
    return found;
}

/* Resolves a backslash-separated subkey path under base; the caller frees the result. */
static char *resolve(const char *base, const char *sub_path)
{
    char *path = malloc(strlen(base) + strlen(sub_path) + 2);
    if (path == NULL)
        return NULL;
    strcpy(path, base);
    const char *part = sub_path;
    while (*part)
    {
        const char *end = strchr(part, '\\');
        size_t length = end ? (size_t)(end - part) : strlen(part);
        if (length > 0 && !append_component(path, part, length))
        {
            free(path);
            return NULL;
        }
        part += length + (end ? 1 : 0);
    }
    return path;
}

static int is_directory(const char *path)
{
    struct stat st;
    return stat(path, &st) == 0 && S_ISDIR(st.st_mode);
}

int RegOpenKeyEx(HKEY key, const uint16_t *sub_key, int options, int sam_desired, HKEY *result)
{
    (void)options;
    (void)sam_desired;
    char hive_path[4096];
    const char *base = key_path(key, hive_path, sizeof hive_path);
    if (base == NULL)
        return ERROR_INVALID_HANDLE;
    char *sub = utf16_to_utf8(sub_key);
    if (sub == NULL)
        return ERROR_OUTOFMEMORY;
    char *path = resolve(base, sub);
    free(sub);
    /* A predefined hive opens whether or not its folder is there yet. */
    if (path == NULL || (!is_directory(path) && !(is_predefined(key) && strcmp(path, base) == 0)))
    {
        free(path);
        return ERROR_FILE_NOT_FOUND;
    }
    OpenKey *open_key = malloc(sizeof(OpenKey) + strlen(path));
    if (open_key == NULL)
    {
        free(path);
        return ERROR_OUTOFMEMORY;
    }
    strcpy(open_key->path, path);
    free(path);
    *result = (HKEY)open_key;
    return ERROR_SUCCESS;
}

int RegQueryValueEx(HKEY key, const uint16_t *value_name, uint32_t *reserved, uint32_t *type,
                    unsigned char *data, uint32_t *data_size)
{
    (void)reserved;
    char hive_path[4096];
    const char *base = key_path(key, hive_path, sizeof hive_path);
    if (base == NULL)
        return ERROR_INVALID_HANDLE;
    char *name = utf16_to_utf8(value_name);
    if (name == NULL)
        return ERROR_OUTOFMEMORY;
    char *path = strchr(name, '\\') ? NULL : resolve(base, name);
    free(name);
    FILE *file = path && !is_directory(path) ? fopen(path, "rb") : NULL;
    free(path);
    if (file == NULL)
        return ERROR_FILE_NOT_FOUND;
    unsigned char header[4] = { 0 };
    size_t got = fread(header, 1, 4, file);
    fseek(file, 0, SEEK_END);
    long length = ftell(file) - 4;
    if (got != 4 || length < 0)
    {
        fclose(file);
        return ERROR_FILE_NOT_FOUND;
    }
    if (type)
        *type = header[0] | header[1] << 8 | header[2] << 16 | (uint32_t)header[3] << 24;
    int result = ERROR_SUCCESS;
    if (data != NULL && data_size != NULL)
    {
        if ((uint32_t)length > *data_size)
            result = ERROR_MORE_DATA;
        else
        {
            fseek(file, 4, SEEK_SET);
            if (fread(data, 1, (size_t)length, file) != (size_t)length)
                result = ERROR_FILE_NOT_FOUND;
        }
    }
    if (data_size)
        *data_size = (uint32_t)length;
    fclose(file);
    return result;
}

/* Collects the subkey names of a key, sorted; the caller frees them with free_names. */
static int list_subkeys(HKEY key, char ***subkeys, int *count)
{
    char hive_path[4096];
    const char *path = key_path(key, hive_path, sizeof hive_path);
    char **names = NULL;
    *subkeys = NULL;
    *count = 0;
    if (path == NULL)
        return ERROR_INVALID_HANDLE;
    DIR *dir = opendir(path);
    if (dir == NULL)
        return ERROR_SUCCESS;
    struct dirent *entry;
    while ((entry = readdir(dir)) != NULL)
    {
        if (strcmp(entry->d_name, ".") == 0 || strcmp(entry->d_name, "..") == 0)
            continue;
        char *full = malloc(strlen(path) + strlen(entry->d_name) + 2);
        sprintf(full, "%s/%s", path, entry->d_name);
        int directory = is_directory(full);
        free(full);
        if (!directory)
            continue;
        names = realloc(names, sizeof(char *) * (*count + 1));
        names[(*count)++] = strdup(entry->d_name);
    }
    closedir(dir);
    for (int i = 1; i < *count; i++)
    {
        for (int j = i; j > 0 && strcasecmp(names[j - 1], names[j]) > 0; j--)
        {
            char *swap = names[j];
            names[j] = names[j - 1];
            names[j - 1] = swap;
        }
    }
    *subkeys = names;
    return ERROR_SUCCESS;
}

static void free_names(char **names, int count)
{
    for (int i = 0; i < count; i++)
        free(names[i]);
    free(names);
}

int RegQueryInfoKey(HKEY key, uint16_t *class_name, uint32_t *class_length, uint32_t *reserved,
                    uint32_t *sub_keys, uint32_t *max_sub_key_length, uint32_t *max_class_length,
                    uint32_t *values, uint32_t *max_value_name_length, uint32_t *max_value_length,
                    uint32_t *security_descriptor, void *last_write_time)
{
    (void)reserved;
    (void)values;
    (void)max_value_name_length;
    (void)max_value_length;
    (void)security_descriptor;
    (void)last_write_time;
    int count;
    char **names;
    int result = list_subkeys(key, &names, &count);
    if (result != ERROR_SUCCESS)
        return result;
    uint32_t longest = 0;
    for (int i = 0; i < count; i++)
    {
        uint32_t length = (uint32_t)utf8_to_utf16(names[i], NULL);
        if (length > longest)
            longest = length;
    }
    free_names(names, count);
    if (class_name && class_length && *class_length > 0)
        class_name[0] = 0;
    if (class_length)
        *class_length = 0;
    if (max_class_length)
        *max_class_length = 0;
    if (sub_keys)
        *sub_keys = (uint32_t)count;
    if (max_sub_key_length)
        *max_sub_key_length = longest;
    return ERROR_SUCCESS;
}

int RegEnumKeyEx(HKEY key, int index, uint16_t *name, uint32_t *name_length, uint32_t *reserved,
                 uint16_t *class_name, uint32_t *class_length, void *last_write_time)
{
    (void)reserved;
    (void)class_name;
    (void)class_length;
    (void)last_write_time;
    int count;
    char **names;
    int result = list_subkeys(key, &names, &count);
    if (result != ERROR_SUCCESS)
        return result;
    result = ERROR_NO_MORE_ITEMS;
    if (index >= 0 && index < count)
    {
        uint32_t length = (uint32_t)utf8_to_utf16(names[index], NULL);
        if (length + 1 > *name_length)
            result = ERROR_MORE_DATA;
        else
        {
            utf8_to_utf16(names[index], name);
            *name_length = length;
            result = ERROR_SUCCESS;
        }
    }
    free_names(names, count);
    return result;
}

int RegCloseKey(HKEY key)
{
    if (is_predefined(key))
        return ERROR_SUCCESS;
    if (key == 0)
        return ERROR_INVALID_HANDLE;
    free((OpenKey *)key);
    return ERROR_SUCCESS;
}
