/* Stand-in for the Windows library Netapi32.dll (built as libNetapi32.so, which Mono loads for
 * it): NetGetJoinInformation and NetApiBufferFree. This machine is in no Windows domain, so it
 * reports the workgroup "WORKGROUP". Strings are UTF-16, as the Unicode imports pass them. */
#include <stdint.h>
#include <stdlib.h>

enum { NetSetupUnknownStatus, NetSetupUnjoined, NetSetupWorkgroupName, NetSetupDomainName };

int NetGetJoinInformation(const uint16_t *server, uint16_t **name, int *status)
{
    static const char workgroup[] = "WORKGROUP";
    (void)server;
    *name = calloc(sizeof workgroup, sizeof(uint16_t));
    if (*name == NULL)
        return 8; /* ERROR_NOT_ENOUGH_MEMORY */
    for (size_t i = 0; workgroup[i]; i++)
        (*name)[i] = (uint16_t)workgroup[i];
    *status = NetSetupWorkgroupName;
    return 0;
}

int NetApiBufferFree(void *buffer)
{
    free(buffer);
    return 0;
}
