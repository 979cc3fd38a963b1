/* Stand-in for the Windows library kernel32.dll (built as libkernel32.so, which Mono loads for
 * it): CloseHandle, for the logon tokens of libadvapi32.so, which are file descriptors. Fails
 * with ERROR_INVALID_HANDLE in errno, which Mono reports as the last Win32 error. */
#include <errno.h>
#include <stdint.h>
#include <unistd.h>

#define ERROR_INVALID_HANDLE 6

int CloseHandle(intptr_t handle)
{
    if (handle <= 0 || close((int)handle) != 0) {
        errno = ERROR_INVALID_HANDLE;
        return 0;
    }
    return 1;
}
