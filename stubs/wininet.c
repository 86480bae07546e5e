/*
 * Stand-in for wininet.dll, the Windows CE internet library, built into libwininet.so beside
 * BelviMex.exe. InternetGetConnectedState reports a LAN connection while any interface other
 * than loopback is up.
 */
#include <ifaddrs.h>
#include <net/if.h>
#include <stddef.h>

#define INTERNET_CONNECTION_LAN 0x2

int InternetGetConnectedState(int *state, int reserved)
{
    struct ifaddrs *list, *ifa;
    int connected = 0;

    *state = 0;
    if (getifaddrs(&list) != 0)
    {
        return 0;
    }
    for (ifa = list; ifa != NULL; ifa = ifa->ifa_next)
    {
        if ((ifa->ifa_flags & IFF_UP) && !(ifa->ifa_flags & IFF_LOOPBACK))
        {
            connected = 1;
        }
    }
    freeifaddrs(list);
    if (connected)
    {
        *state = INTERNET_CONNECTION_LAN;
    }
    return connected;
}
