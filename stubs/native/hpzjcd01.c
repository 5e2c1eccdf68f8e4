/*
 * Stand-in for the network discovery library hpzjcd01 (SDI, a device service): a MAC address is
 * resolved from a table file named by the environment variable HPZJCD01_TABLE, one device a line:
 * "MAC address [address ...]"; an address holding ':' is IPv6, any other IPv4.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

enum { SDI_SUCCESS = 0, SDI_FALSE = 1, SDI_SYNTAX_ERROR = 2, SDI_GENERAL_ERROR = 3,
       SDI_INVALID_INDEX = 5, SDI_NOT_ENOUGH_CHAR_SPACE = 17, SDI_NO_V6_ADDRESSES = 33 };

static int num_devices = 0;
static char ipv4[64];
static char ipv6[1024];

/* MACs compare without ':' or '-' separators and without case. */
static void plain_mac(const char *in, char *out, size_t size)
{
    size_t n = 0;
    for (; *in && n + 1 < size; in++)
        if (*in != ':' && *in != '-')
            out[n++] = *in;
    out[n] = '\0';
}

int SDI_discoverMAC(const char *addr, const char *modelFilter, void *callback, void *privateData)
{
    const char *table = getenv("HPZJCD01_TABLE");
    char line[1024], wanted[64], mac[64];
    FILE *f;

    num_devices = 0;
    ipv4[0] = ipv6[0] = '\0';
    if (addr == NULL || *addr == '\0')
        return SDI_SYNTAX_ERROR;
    if (table == NULL || (f = fopen(table, "r")) == NULL)
        return SDI_GENERAL_ERROR;
    plain_mac(addr, wanted, sizeof wanted);
    while (num_devices == 0 && fgets(line, sizeof line, f) != NULL) {
        char *token = strtok(line, " \t\r\n");
        if (token == NULL)
            continue;
        plain_mac(token, mac, sizeof mac);
        if (strcasecmp(mac, wanted) != 0)
            continue;
        num_devices = 1;
        while ((token = strtok(NULL, " \t\r\n")) != NULL) {
            if (strchr(token, ':') == NULL) {
                snprintf(ipv4, sizeof ipv4, "%s", token);
            } else if (strlen(ipv6) + strlen(token) + 2 < sizeof ipv6) {
                if (ipv6[0] != '\0')
                    strcat(ipv6, " ");
                strcat(ipv6, token);
            }
        }
    }
    fclose(f);
    return SDI_SUCCESS;
}

int SDI_getNumDiscoveredDevices(int *numDevices)
{
    *numDevices = num_devices;
    return SDI_SUCCESS;
}

/* With no buffer, sizeCopied reports the size needed, terminating zero included. */
static int copy_out(const char *value, char *buffer, unsigned int bufSize, unsigned int *sizeCopied)
{
    unsigned int needed = (unsigned int)strlen(value) + 1;
    *sizeCopied = needed;
    if (buffer == NULL)
        return SDI_SUCCESS;
    if (bufSize < needed)
        return SDI_NOT_ENOUGH_CHAR_SPACE;
    memcpy(buffer, value, needed);
    return SDI_SUCCESS;
}

int SDI_getIPAddress(int index, char *addr, unsigned int bufSize, unsigned int *sizeCopied)
{
    *sizeCopied = 0;
    if (index != 0 || index >= num_devices || ipv4[0] == '\0')
        return SDI_INVALID_INDEX;
    return copy_out(ipv4, addr, bufSize, sizeCopied);
}

int SDI_getIPv6Addresses(int index, char *addrList, unsigned int bufSize, unsigned int *numAddresses, unsigned int *numCopied)
{
    const char *p;
    *numAddresses = 0;
    *numCopied = 0;
    if (index != 0 || index >= num_devices)
        return SDI_INVALID_INDEX;
    if (ipv6[0] == '\0')
        return SDI_NO_V6_ADDRESSES;
    *numAddresses = 1;
    for (p = ipv6; *p; p++)
        if (*p == ' ')
            (*numAddresses)++;
    return copy_out(ipv6, addrList, bufSize, numCopied);
}
