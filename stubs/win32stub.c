/*
 * Stand-in for Windows: the Win32 functions that MinervaEntities and MinervaProductPatcher import
 * (kernel32, shfolder, advapi32, wtsapi32), doing their work on this machine. Mono binds the
 * DllImports to this library through the dllmap entries in each assembly's .config file.
 *
 * Settings (environment):
 *   MONO_REGISTRY_PATH          Mono's registry folder, as Mono itself reads it; default /etc/mono/registry
 *   WIN32_STUB_PENDING_RENAMES  file that keeps the moves and deletes left for the next boot;
 *                               default /tmp/win32stub-pending-renames
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <errno.h>
#include <pwd.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_MORE_DATA 234
#define E_FAIL ((int)0x80004005)

/* ---- kernel32: performance counter, counting from boot as on Windows ---- */

int QueryPerformanceFrequency(int64_t *frequency)
{
    *frequency = 1000000000LL;
    return 1;
}

int QueryPerformanceCounter(int64_t *count)
{
    struct timespec ts;
    if (clock_gettime(CLOCK_BOOTTIME, &ts) != 0)
        return 0;
    *count = (int64_t)ts.tv_sec * 1000000000LL + ts.tv_nsec;
    return 1;
}

/* ---- kernel32 and wtsapi32: the interactive session's user is the user running the process;
 * Mono's WindowsIdentity takes a uid as its token ---- */

uint32_t WTSGetActiveConsoleSessionId(void)
{
    return 1;
}

int WTSQueryUserToken(uint32_t sessionId, intptr_t *token)
{
    (void)sessionId;
    *token = (intptr_t)getuid();
    return 1;
}

int CloseHandle(intptr_t handle)
{
    (void)handle;
    return 1;
}

/* ---- kernel32: MoveFileExW; strings come as UTF-16 ---- */

#define MOVEFILE_DELAY_UNTIL_REBOOT 4

static char *utf16_to_utf8(const uint16_t *s)
{
    size_t n = 0, o = 0;
    char *out;
    if (s == NULL)
        return NULL;
    while (s[n])
        n++;
    out = malloc(n * 3 + 1);
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) {
            out[o++] = (char)c;
        } else if (c < 0x800) {
            out[o++] = (char)(0xC0 | (c >> 6));
            out[o++] = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            out[o++] = (char)(0xE0 | (c >> 12));
            out[o++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[o++] = (char)(0x80 | (c & 0x3F));
        } else {
            out[o++] = (char)(0xF0 | (c >> 18));
            out[o++] = (char)(0x80 | ((c >> 12) & 0x3F));
            out[o++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[o++] = (char)(0x80 | (c & 0x3F));
        }
    }
    out[o] = 0;
    return out;
}

/* With MOVEFILE_DELAY_UNTIL_REBOOT the move (or, with no new name, the delete) is recorded, one
 * "existing<TAB>new" line each, as Windows keeps PendingFileRenameOperations until the next boot. */
int MoveFileExW(const uint16_t *existingName, const uint16_t *newName, uint32_t flags)
{
    char *existing = utf16_to_utf8(existingName);
    char *target = utf16_to_utf8(newName);
    int ok;

    if (flags & MOVEFILE_DELAY_UNTIL_REBOOT) {
        const char *list = getenv("WIN32_STUB_PENDING_RENAMES");
        FILE *f = fopen(list ? list : "/tmp/win32stub-pending-renames", "a");
        ok = f != NULL && fprintf(f, "%s\t%s\n", existing, target ? target : "") > 0;
        if (f != NULL && fclose(f) != 0)
            ok = 0;
    } else if (target == NULL) {
        ok = unlink(existing) == 0;
    } else {
        ok = rename(existing, target) == 0;
    }
    free(existing);
    free(target);
    return ok;
}

/* ---- shfolder: SHGetFolderPath; CharSet.Auto gives UTF-8 here ---- */

static const char *home(void)
{
    const char *h = getenv("HOME");
    struct passwd *pw;
    if (h != NULL && *h)
        return h;
    pw = getpwuid(getuid());
    return pw ? pw->pw_dir : "/";
}

/* The XDG folder named by variable, else the home folder's sub folder. */
static void user_folder(char *path, const char *variable, const char *sub)
{
    const char *x = variable ? getenv(variable) : NULL;
    if (x != NULL && *x)
        snprintf(path, 260, "%s", x);
    else
        snprintf(path, 260, "%s%s", home(), sub);
}

int SHGetFolderPath(void *hwndOwner, int folder, intptr_t token, uint32_t flags, char *path)
{
    (void)hwndOwner; (void)token; (void)flags;
    switch (folder) {
    case 0x05:                                                                    /* MYDOCUMENTS */
    case 0x28: user_folder(path, NULL, ""); break;                                /* PROFILE */
    case 0x0D: user_folder(path, NULL, "/Music"); break;                          /* MYMUSIC */
    case 0x0E: user_folder(path, NULL, "/Videos"); break;                         /* MYVIDEO */
    case 0x27: user_folder(path, NULL, "/Pictures"); break;                       /* MYPICTURES */
    case 0x10: user_folder(path, NULL, "/Desktop"); break;                        /* DESKTOPDIRECTORY */
    case 0x14: user_folder(path, NULL, "/.fonts"); break;                         /* FONTS */
    case 0x1A: user_folder(path, "XDG_CONFIG_HOME", "/.config"); break;           /* APPDATA */
    case 0x1C: user_folder(path, "XDG_DATA_HOME", "/.local/share"); break;        /* LOCAL_APPDATA */
    case 0x20: user_folder(path, "XDG_CACHE_HOME", "/.cache"); break;             /* INTERNET_CACHE */
    case 0x23: strcpy(path, "/usr/share"); break;                                 /* COMMON_APPDATA */
    default:
        path[0] = 0;
        return E_FAIL;                                                            /* no counterpart here */
    }
    return 0;
}

/* ---- advapi32: the registry calls, over Mono's own registry store. A key is a folder (names in
 * lower case) under LocalMachine, or for HKEY_CURRENT_USER under ~/.mono/registry/CurrentUser as
 * Mono keeps it; its values are in values.xml, as Mono writes them. ---- */

typedef struct { char dir[4096]; } regkey;

#define KEY_WOW64_32KEY 0x200
#define HKEY_CURRENT_USER 0x80000001u

int RegOpenKeyEx(uintptr_t hKey, const char *subKey, uint32_t options, int samDesired, uintptr_t *result)
{
    const char *root = getenv("MONO_REGISTRY_PATH");
    regkey *key = calloc(1, sizeof(regkey));
    size_t n;
    struct stat st;
    (void)options;

    if (hKey == HKEY_CURRENT_USER)
        n = (size_t)snprintf(key->dir, sizeof key->dir, "%s/.mono/registry/CurrentUser/", home());
    else
        n = (size_t)snprintf(key->dir, sizeof key->dir, "%s/LocalMachine/", root && *root ? root : "/etc/mono/registry");
    /* On 64-bit Windows the 32-bit view of SOFTWARE\X is SOFTWARE\Wow6432Node\X. */
    if ((samDesired & KEY_WOW64_32KEY) && strncasecmp(subKey, "software\\", 9) == 0) {
        n += (size_t)snprintf(key->dir + n, sizeof key->dir - n, "software/wow6432node/");
        subKey += 9;
    }
    for (; *subKey && n + 1 < sizeof key->dir; subKey++)
        key->dir[n++] = *subKey == '\\' ? '/' : (char)tolower((unsigned char)*subKey);
    key->dir[n] = 0;

    if (stat(key->dir, &st) != 0 || !S_ISDIR(st.st_mode)) {
        free(key);
        *result = 0;
        return ERROR_FILE_NOT_FOUND;
    }
    *result = (uintptr_t)key;
    return ERROR_SUCCESS;
}

uint32_t RegCloseKey(uintptr_t hKey)
{
    free((regkey *)hKey);
    return ERROR_SUCCESS;
}

static char *read_file(const char *path)
{
    FILE *f = fopen(path, "rb");
    char *text;
    long size;
    if (f == NULL)
        return NULL;
    fseek(f, 0, SEEK_END);
    size = ftell(f);
    fseek(f, 0, SEEK_SET);
    text = malloc((size_t)size + 1);
    text[fread(text, 1, (size_t)size, f)] = 0;
    fclose(f);
    return text;
}

/* The XML escapes that Mono's values.xml uses. */
static const char *escape_names[] = { "&lt;", "&gt;", "&amp;", "&quot;", "&apos;" };
static const char escape_chars[] = "<>&\"'";

static void put_escaped(FILE *f, const char *text)
{
    for (; *text; text++) {
        const char *c = strchr(escape_chars, *text);
        if (c != NULL)
            fputs(escape_names[c - escape_chars], f);
        else
            fputc(*text, f);
    }
}

/* Undoes those escapes in place over [start, end), returning the new length. */
static size_t unescape(char *start, const char *end)
{
    char *o = start;
    for (const char *p = start; p < end; ) {
        int done = 0;
        for (int i = 0; i < 5 && !done; i++) {
            size_t l = strlen(escape_names[i]);
            if ((size_t)(end - p) >= l && strncmp(p, escape_names[i], l) == 0) {
                *o++ = escape_chars[i];
                p += l;
                done = 1;
            }
        }
        if (!done)
            *o++ = *p++;
    }
    return (size_t)(o - start);
}

/* Finds <value name="NAME" ...> in values.xml: returns the element's start, and sets its content
 * (empty for <value .../>) and the element's end. */
static char *find_value(char *xml, const char *name, char **content, char **contentEnd, char **elementEnd)
{
    for (char *p = strstr(xml, "<value name=\""); p; p = strstr(p + 1, "<value name=\"")) {
        char *n = p + 13, *q = strchr(n, '"'), *tagEnd;
        char buffer[1024];
        size_t len;
        if (q == NULL || (tagEnd = strchr(q, '>')) == NULL || (size_t)(q - n) >= sizeof buffer)
            return NULL;
        memcpy(buffer, n, (size_t)(q - n));
        len = unescape(buffer, buffer + (q - n));
        if (len != strlen(name) || strncmp(buffer, name, len) != 0)
            continue;
        *content = tagEnd + 1;
        if (tagEnd[-1] == '/') {
            *contentEnd = *elementEnd = tagEnd + 1;
        } else {
            *contentEnd = strstr(tagEnd, "</value>");
            if (*contentEnd == NULL)
                return NULL;
            *elementEnd = *contentEnd + 8;
        }
        return p;
    }
    return NULL;
}

static int base64_digit(char c)
{
    const char *digits = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
    const char *d = strchr(digits, c);
    return c && d ? (int)(d - digits) : -1;
}

/* The value's type as the Windows enum, from the type attribute between the element's start and
 * its content. */
static int value_kind(const char *element, const char *content)
{
    static const char *types[] = { "\"int\"", "\"qword\"", "\"bytearray\"", "\"string-array\"", "\"expand\"" };
    static const int kinds[] = { 4, 11, 3, 7, 2 };
    for (int i = 0; i < 5; i++) {
        const char *t = strstr(element, types[i]);
        if (t != NULL && t < content)
            return kinds[i];
    }
    return 1;
}

uint32_t RegQueryValueEx(uintptr_t hKey, const char *valueName, int reserved, int *type, unsigned char *data, int *size)
{
    char path[4200], *xml, *element, *content, *contentEnd, *elementEnd;
    unsigned char value[65536];
    int length = 0;
    (void)reserved;

    snprintf(path, sizeof path, "%s/values.xml", ((regkey *)hKey)->dir);
    xml = read_file(path);
    if (xml == NULL || (element = find_value(xml, valueName ? valueName : "", &content, &contentEnd, &elementEnd)) == NULL) {
        free(xml);
        return ERROR_FILE_NOT_FOUND;
    }
    *contentEnd = 0;
    *type = value_kind(element, content);

    if (*type == 4) {
        int32_t v = (int32_t)strtol(content, NULL, 10);
        memcpy(value, &v, length = 4);
    } else if (*type == 11) {
        int64_t v = strtoll(content, NULL, 10);
        memcpy(value, &v, length = 8);
    } else if (*type == 3) {
        int bits = 0, count = 0, d;
        for (char *p = content; *p && length < (int)sizeof value; p++) {
            if ((d = base64_digit(*p)) < 0)
                continue;
            bits = (bits << 6) | d;
            count += 6;
            if (count >= 8) {
                count -= 8;
                value[length++] = (unsigned char)(bits >> count);
            }
        }
    } else if (*type == 7) {
        /* REG_MULTI_SZ: each string ends in a NUL, and one more NUL ends the list. */
        for (char *s = strstr(content, "<string>"); s != NULL; s = strstr(s, "<string>")) {
            char *e = strstr(s, "</string>");
            size_t l;
            if (e == NULL)
                break;
            l = unescape(s + 8, e);
            memcpy(value + length, s + 8, l);
            length += (int)l;
            value[length++] = 0;
            s = e + 9;
        }
        value[length++] = 0;
    } else {
        length = (int)unescape(content, contentEnd);
        memcpy(value, content, (size_t)length);
        value[length++] = 0;
    }
    free(xml);

    if (data != NULL && *size < length) {
        *size = length;
        return ERROR_MORE_DATA;
    }
    if (data != NULL)
        memcpy(data, value, (size_t)length);
    *size = length;
    return ERROR_SUCCESS;
}

/* The callers write REG_SZ only; the value replaces any of the same name in values.xml. */
int RegSetValueEx(uintptr_t hKey, const char *valueName, int reserved, uint32_t type, const char *data, uint32_t size)
{
    char path[4200], *xml, *start, *content, *contentEnd, *end;
    FILE *f;
    (void)reserved; (void)type; (void)size;

    snprintf(path, sizeof path, "%s/values.xml", ((regkey *)hKey)->dir);
    xml = read_file(path);
    if (xml == NULL)
        xml = strdup("<values>\n</values>\n");
    if ((start = find_value(xml, valueName ? valueName : "", &content, &contentEnd, &end)) != NULL) {
        if (*end == '\n')
            end++;
        memmove(start, end, strlen(end) + 1);
    }
    start = strstr(xml, "</values>");
    if (start == NULL || (f = fopen(path, "w")) == NULL) {
        free(xml);
        return 5; /* ERROR_ACCESS_DENIED */
    }
    fwrite(xml, 1, (size_t)(start - xml), f);
    fputs("<value name=\"", f);
    put_escaped(f, valueName ? valueName : "");
    fputs("\"\ntype=\"string\">", f);
    put_escaped(f, data);
    fputs("</value>\n", f);
    fputs(start, f);
    fclose(f);
    free(xml);
    return ERROR_SUCCESS;
}
