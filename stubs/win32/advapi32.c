/* Stand-in for the Windows library advapi32.dll (built as libadvapi32.so, which Mono loads for
 * it). CredWriteW, CredReadW, CredDeleteW and CredFree keep credentials in a store file of the
 * user, ~/.win32-credentials (one "type target persist user blob" line a credential, each field
 * in hex); LogonUserW checks the password of a local account of this machine against its
 * shadow entry with crypt. Failures set the Windows error code in errno, which Mono reports as
 * the last Win32 error. Strings are UTF-16, as the W entry points take them. */
#define _GNU_SOURCE
#include <crypt.h>
#include <errno.h>
#include <fcntl.h>
#include <shadow.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>
#include <pwd.h>
#include "utf16.h"

#define ERROR_LOGON_FAILURE 1326
#define ERROR_PASSWORD_EXPIRED 1330
#define ERROR_NO_SUCH_LOGON_SESSION 1312
#define ERROR_NOT_FOUND 1168
#define ERROR_PASSWORD_MUST_CHANGE 1907

typedef struct {
    uint32_t Flags, Type;
    uint16_t *TargetName, *Comment;
    uint32_t LastWritten[2];
    uint32_t CredentialBlobSize;
    uint8_t *CredentialBlob;
    uint32_t Persist, AttributeCount;
    void *Attributes;
    uint16_t *TargetAlias, *UserName;
} CREDENTIALW;

static void store_path(char *path, size_t size)
{
    const char *home = getenv("HOME");
    snprintf(path, size, "%s/.win32-credentials", home ? home : getpwuid(getuid())->pw_dir);
}

static size_t length16(const uint16_t *text)
{
    size_t length = 0;
    while (text && text[length])
        length++;
    return length;
}

/* Hex of size bytes, as a new string. */
static char *to_hex(const void *bytes, size_t size)
{
    char *hex = malloc(2 * size + 1);
    for (size_t i = 0; i < size; i++)
        sprintf(hex + 2 * i, "%02x", ((const uint8_t *)bytes)[i]);
    hex[2 * size] = 0;
    return hex;
}

/* Writes the bytes of hex into out; returns their count. */
static size_t from_hex(const char *hex, uint8_t *out)
{
    size_t size = strlen(hex) / 2;
    for (size_t i = 0; i < size; i++)
        sscanf(hex + 2 * i, "%2hhx", &out[i]);
    return size;
}

/* The start of a credential's line: its type and target. */
static char *record_key(uint32_t type, const uint16_t *target)
{
    char *hex = to_hex(target, 2 * length16(target)), *key;
    if (asprintf(&key, "%u %s ", type, hex) < 0)
        key = NULL;
    free(hex);
    return key;
}

/* Copies the store without the line starting with key, adds line if any, and puts the copy in
 * place. Returns whether a line was dropped, -1 when the store cannot be written. */
static int rewrite_store(const char *key, const char *line)
{
    char path[4096], temp[4200], *record = NULL;
    size_t size = 0;
    int dropped = 0;
    store_path(path, sizeof path);
    snprintf(temp, sizeof temp, "%s.%d", path, (int)getpid());
    int fd = open(temp, O_WRONLY | O_CREAT | O_TRUNC, 0600);
    FILE *out = fd < 0 ? NULL : fdopen(fd, "w"), *in = fopen(path, "r");
    if (out == NULL)
        return -1;
    while (in && getline(&record, &size, in) > 0) {
        if (strncmp(record, key, strlen(key)) == 0)
            dropped = 1;
        else
            fputs(record, out);
    }
    if (in)
        fclose(in);
    free(record);
    if (line)
        fputs(line, out);
    if (fclose(out) != 0 || rename(temp, path) != 0)
        return -1;
    return dropped;
}

int CredWriteW(const CREDENTIALW *credential, uint32_t flags)
{
    char *key = record_key(credential->Type, credential->TargetName), *line;
    char *user = to_hex(credential->UserName, 2 * length16(credential->UserName));
    char *blob = to_hex(credential->CredentialBlob, credential->CredentialBlobSize);
    if (asprintf(&line, "%s%u %s %s\n", key, credential->Persist, user, blob) < 0)
        line = NULL;
    int written = line != NULL && rewrite_store(key, line) >= 0;
    (void)flags;
    free(key);
    free(user);
    free(blob);
    free(line);
    errno = written ? 0 : ERROR_NO_SUCH_LOGON_SESSION;
    return written;
}

int CredDeleteW(const uint16_t *target, uint32_t type, uint32_t flags)
{
    char *key = record_key(type, target);
    int dropped = rewrite_store(key, NULL);
    (void)flags;
    free(key);
    errno = dropped > 0 ? 0 : dropped == 0 ? ERROR_NOT_FOUND : ERROR_NO_SUCH_LOGON_SESSION;
    return dropped > 0;
}

int CredReadW(const uint16_t *target, uint32_t type, uint32_t flags, CREDENTIALW **credential)
{
    char path[4096], *key = record_key(type, target), *record = NULL;
    size_t size = 0;
    store_path(path, sizeof path);
    FILE *in = fopen(path, "r");
    (void)flags;
    *credential = NULL;
    while (in && *credential == NULL && getline(&record, &size, in) > 0) {
        if (strncmp(record, key, strlen(key)) != 0)
            continue;
        char *fields = record + strlen(key);
        char *persist = strsep(&fields, " "), *user = strsep(&fields, " "), *blob = strsep(&fields, " \n");
        size_t targetLength = 2 * length16(target) + 2, userLength = strlen(user) / 2 + 2;
        CREDENTIALW *found = calloc(1, sizeof(CREDENTIALW) + targetLength + userLength + strlen(blob) / 2);
        found->Type = type;
        found->Persist = (uint32_t)strtoul(persist, NULL, 10);
        found->TargetName = (uint16_t *)(found + 1);
        memcpy(found->TargetName, target, targetLength);
        found->UserName = (uint16_t *)((char *)found->TargetName + targetLength);
        from_hex(user, (uint8_t *)found->UserName);
        found->CredentialBlob = (uint8_t *)found->UserName + userLength;
        found->CredentialBlobSize = (uint32_t)from_hex(blob, found->CredentialBlob);
        *credential = found;
    }
    if (in)
        fclose(in);
    free(record);
    free(key);
    errno = *credential ? 0 : ERROR_NOT_FOUND;
    return *credential != NULL;
}

void CredFree(void *buffer)
{
    free(buffer);
}

/* The token is a descriptor standing for the logon; CloseHandle (libkernel32.so) closes it. */
int LogonUserW(const uint16_t *user, const uint16_t *domain, const uint16_t *password, uint32_t logonType, uint32_t logonProvider, intptr_t *token)
{
    char name[256], domainName[256], machine[256], secret[1024];
    (void)logonType;
    (void)logonProvider;
    *token = 0;
    to_utf8(user, name, sizeof name);
    to_utf8(domain, domainName, sizeof domainName);
    to_utf8(password, secret, sizeof secret);
    gethostname(machine, sizeof machine);
    /* Only accounts of this machine are known: no domain, "." or the machine's name. */
    struct spwd *entry = domain == NULL || strcmp(domainName, ".") == 0 || strcasecmp(domainName, machine) == 0 ? getspnam(name) : NULL;
    const char *hash = entry ? crypt(secret, entry->sp_pwdp) : NULL;
    memset(secret, 0, sizeof secret);
    if (hash == NULL || strcmp(hash, entry->sp_pwdp) != 0) {
        errno = ERROR_LOGON_FAILURE;
        return 0;
    }
    if (entry->sp_lstchg == 0) {
        errno = ERROR_PASSWORD_MUST_CHANGE;
        return 0;
    }
    if (entry->sp_max >= 0 && entry->sp_lstchg > 0 && time(NULL) / 86400 > entry->sp_lstchg + entry->sp_max) {
        errno = ERROR_PASSWORD_EXPIRED;
        return 0;
    }
    *token = open("/dev/null", O_RDONLY);
    errno = 0;
    return 1;
}
