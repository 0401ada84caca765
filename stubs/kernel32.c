/* Stand-in for kernel32.dll's WaitForSingleObject, for machines with no Windows: it waits on a handle
   of the rapi.dll stand-in (stubs/rapi.c), the read end of a pipe, signalled once it can be read. */
#include <poll.h>
#include <stdint.h>

int WaitForSingleObject(void *hHandle, uint32_t dwMilliseconds)
{
    struct pollfd fd = { (int)(intptr_t)hHandle, POLLIN, 0 };
    return poll(&fd, 1, dwMilliseconds == UINT32_MAX ? -1 : (int)dwMilliseconds) > 0 ? 0 : 0x102;
}
