/*
 * Stand-in for the Dot4 channel library d4channel (a USB printer driver): the channel is relayed
 * to the device stand-in over TCP on 127.0.0.1, to the port the caller gives, or to the print
 * port 9100 for the "PRINT" service opened without a port.
 */
#include <string.h>
#include "relay.h"

int OpenConnection(const char *address, int port, const char *serviceName, int stream)
{
    if (port <= 0 && serviceName != NULL && strcmp(serviceName, "PRINT") == 0)
        port = 9100;
    return relay_open(port);
}

int Close(void) { return relay_close(); }

int Read(unsigned char *bytes, uint64_t *size) { return relay_read(bytes, size); }

int Write(const unsigned char *bytes, uint64_t *size) { return relay_write(bytes, size); }

uint64_t Available(void) { return relay_available(); }

void SetTimeout(uint64_t timeout)
{
    relay_timeout_ms = timeout;
    relay_apply_timeout();
}
