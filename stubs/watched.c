/*
 * Stand-in for the product's watched programs (WebApi.exe, Proxy.exe, mysqld.exe,
 * ROMPrintService.exe), which cannot be had here. rms-install.sh copies this one native
 * program to each configured path, so that mono reports it under that name and path.
 * It does no work: it runs until it is stopped.
 */
#include <unistd.h>

int main(void)
{
    for (;;)
    {
        pause();
    }
    return 0;
}
