/* Stand-in for the product's native groups helper, groups.dll / groups_x64.dll (built as
 * libgroups.so and libgroups_x64.so, which Mono loads for them). GetGroupsOf(buffer,
 * "DOMAIN\user") writes the groups of that user on this machine, one "MACHINE\group" a line,
 * from the local user and group database; false for an unknown user. This machine is in no
 * domain, so a name of any domain but this machine's (any case) or "." is an unknown user.
 * Strings are UTF-16, as the imports' CharSet.Unicode passes them; the caller's buffer holds
 * 1048576 characters. */
#include <grp.h>
#include <pwd.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>
#include "utf16.h"

#define BUFFER_CHARS 1048576

int GetGroupsOf(uint16_t *groups, const uint16_t *fullyQualifiedName)
{
    char name[512], machine[256];
    size_t at = 0;
    to_utf8(fullyQualifiedName, name, sizeof name);
    char *user = strrchr(name, '\\');
    if (gethostname(machine, sizeof machine) != 0)
        return 0;
    if (user == NULL) {
        user = name;
    } else {
        *user++ = 0;
        if (strcmp(name, ".") != 0 && strcasecmp(name, machine) != 0)
            return 0;
    }

    struct passwd *account = getpwnam(user);
    if (account == NULL)
        return 0;
    int count = 64;
    gid_t *ids = malloc(count * sizeof(gid_t));
    if (getgrouplist(user, account->pw_gid, ids, &count) < 0) {
        ids = realloc(ids, count * sizeof(gid_t));
        getgrouplist(user, account->pw_gid, ids, &count);
    }
    for (int i = 0; i < count; i++) {
        struct group *group = getgrgid(ids[i]);
        if (group == NULL)
            continue;
        at = append_utf16(groups, BUFFER_CHARS, at, machine);
        at = append_utf16(groups, BUFFER_CHARS, at, "\\");
        at = append_utf16(groups, BUFFER_CHARS, at, group->gr_name);
        at = append_utf16(groups, BUFFER_CHARS, at, "\n");
    }
    groups[at] = 0;
    free(ids);
    return 1;
}
