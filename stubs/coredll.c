/*
 * Stand-in for coredll.dll, the Windows CE system library, built into libcoredll.so beside
 * BelviMex.exe. Only the functions BelviMex calls. KernelIoControl answers
 * IOCTL_HAL_GET_DEVICEID from this machine's id and GetSystemTime gives the current UTC time;
 * the window and power calls have no handheld to act on and do nothing.
 */
#include <errno.h>
#include <stdio.h>
#include <string.h>
#include <time.h>
#include <sys/time.h>

#define IOCTL_HAL_GET_DEVICEID 0x01010054
#define ERROR_NOT_SUPPORTED 50
#define ERROR_INSUFFICIENT_BUFFER 122
#define ID_PART 8
#define HEADER 20

typedef struct
{
    unsigned short wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds;
} SYSTEMTIME;

static void put32(unsigned char *buf, int offset, int value)
{
    memcpy(buf + offset, &value, 4);
}

/* Fills a DEVICE_ID: its size at 0, then offset and count of each part at 4/8 and 12/16. */
int KernelIoControl(int code, void *in, int inSize, unsigned char *out, int outSize, int *returned)
{
    unsigned char id[2 * ID_PART] = { 0 };
    unsigned int byte;
    int needed = HEADER + 2 * ID_PART;
    int i;
    FILE *f;

    if (code != IOCTL_HAL_GET_DEVICEID)
    {
        errno = ERROR_NOT_SUPPORTED;
        return 0;
    }
    if (outSize < needed)
    {
        put32(out, 0, needed);
        errno = ERROR_INSUFFICIENT_BUFFER;
        return 0;
    }
    f = fopen("/etc/machine-id", "r");
    for (i = 0; f != NULL && i < 2 * ID_PART && fscanf(f, "%2x", &byte) == 1; i++)
    {
        id[i] = (unsigned char)byte;
    }
    if (f != NULL)
    {
        fclose(f);
    }
    put32(out, 0, needed);
    put32(out, 4, HEADER);
    put32(out, 8, ID_PART);
    put32(out, 12, HEADER + ID_PART);
    put32(out, 16, ID_PART);
    memcpy(out + HEADER, id, sizeof(id));
    *returned = needed;
    return 1;
}

void GetSystemTime(SYSTEMTIME *st)
{
    struct timeval tv;
    struct tm utc;

    gettimeofday(&tv, NULL);
    gmtime_r(&tv.tv_sec, &utc);
    st->wYear = utc.tm_year + 1900;
    st->wMonth = utc.tm_mon + 1;
    st->wDayOfWeek = utc.tm_wday;
    st->wDay = utc.tm_mday;
    st->wHour = utc.tm_hour;
    st->wMinute = utc.tm_min;
    st->wSecond = utc.tm_sec;
    st->wMilliseconds = tv.tv_usec / 1000;
}

int GetWindowLong(void *hWnd, int index)
{
    return 0;
}

void SetWindowLong(void *hWnd, int index, int value)
{
}

int SetWindowPos(void *hWnd, void *after, int x, int y, int cx, int cy, int flags)
{
    return 1;
}

void *GetForegroundWindow(void)
{
    return NULL;
}

void SystemIdleTimerReset(void)
{
}

int PowerPolicyNotify(int message, int option)
{
    return 0;
}
