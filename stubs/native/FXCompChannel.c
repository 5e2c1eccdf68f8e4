/*
 * Stand-in for the composite USB channel library FXCompChannel (a USB printer driver): the bulk
 * channel is relayed to the device stand-in over TCP on 127.0.0.1, to the port given by the
 * trailing digits of the device path (the model definition writes it there).
 */
#include <ctype.h>
#include <stdlib.h>
#include <string.h>
#include "relay.h"

int OpenBulk(const char *path)
{
    const char *digits;
    if (path == NULL)
        return 0;
    digits = path + strlen(path);
    while (digits > path && isdigit((unsigned char)digits[-1]))
        digits--;
    return relay_open(atoi(digits));
}

int CloseBulk(void) { return relay_close(); }

int ReadBulk(unsigned char *bytes, uint64_t *size) { return relay_read(bytes, size); }

int WriteBulk(const unsigned char *bytes, uint64_t *size) { return relay_write(bytes, size); }

uint64_t BytesAvailable(void) { return relay_available(); }

uint64_t GetLastStatus(void) { return (uint64_t)relay_status; }

uint64_t GetTimeout(void) { return relay_timeout_ms; }

void SetTimeout(uint64_t timeout)
{
    relay_timeout_ms = timeout;
    relay_apply_timeout();
}
