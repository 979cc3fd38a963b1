/* Stand-in for the Windows library Netapi32.dll (built as libNetapi32.so, which Mono loads for
 * it): NetGetJoinInformation and NetApiBufferFree. This machine is in no Windows domain, so it
 * reports the workgroup "WORKGROUP". Strings are UTF-16, as the Unicode imports pass them. */
#include <stdlib.h>
#include "utf16.h"

enum { NetSetupUnknownStatus, NetSetupUnjoined, NetSetupWorkgroupName, NetSetupDomainName };

int NetGetJoinInformation(const uint16_t *server, uint16_t **name, int *status)
{
    (void)server;
    *name = calloc(16, sizeof(uint16_t));
    if (*name == NULL)
        return 8; /* ERROR_NOT_ENOUGH_MEMORY */
    append_utf16(*name, 16, 0, "WORKGROUP");
    *status = NetSetupWorkgroupName;
    return 0;
}

int NetApiBufferFree(void *buffer)
{
    free(buffer);
    return 0;
}
