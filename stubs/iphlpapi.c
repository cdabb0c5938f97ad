/* Stand-in for the PDA's iphlpapi.dll (Windows CE), built as libiphlpapi.so for Mono.
   Only GetAdaptersInfo, filled with this machine's MAC address as the program reads it. */
#include <dirent.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define ADAPTER_INFO_SIZE 640      /* the PDA's 32-bit IP_ADAPTER_INFO */
#define ADDRESS_LENGTH_OFFSET 400
#define ADDRESS_OFFSET 404
#define ERROR_BUFFER_OVERFLOW 111
#define ERROR_NO_DATA 232

/* The address of the first network interface other than lo, from /sys/class/net. */
static int first_mac(unsigned char mac[6])
{
    struct dirent **names;
    int n = scandir("/sys/class/net", &names, NULL, alphasort), found = 0, i;
    for (i = 0; i < n; i++) {
        char path[512];
        FILE *f;
        if (!found && names[i]->d_name[0] != '.' && strcmp(names[i]->d_name, "lo") != 0) {
            snprintf(path, sizeof path, "/sys/class/net/%s/address", names[i]->d_name);
            if ((f = fopen(path, "r")) != NULL) {
                found = fscanf(f, "%hhx:%hhx:%hhx:%hhx:%hhx:%hhx",
                               &mac[0], &mac[1], &mac[2], &mac[3], &mac[4], &mac[5]) == 6;
                fclose(f);
            }
        }
        free(names[i]);
    }
    if (n >= 0)
        free(names);
    return found;
}

int GetAdaptersInfo(unsigned char *info, unsigned int *size)
{
    unsigned char mac[6];
    unsigned int length = 6;
    if (info == NULL || *size < ADAPTER_INFO_SIZE) {
        *size = ADAPTER_INFO_SIZE;
        return ERROR_BUFFER_OVERFLOW;
    }
    if (!first_mac(mac))
        return ERROR_NO_DATA;
    memset(info, 0, ADAPTER_INFO_SIZE);
    memcpy(info + ADDRESS_LENGTH_OFFSET, &length, 4);
    memcpy(info + ADDRESS_OFFSET, mac, 6);
    return 0;
}
