/*
 * Shared by the stand-ins for the USB channel libraries (d4channel, FXCompChannel): instead of a
 * USB channel to a printer they relay the channel over one TCP connection to the device stand-in
 * on 127.0.0.1 (stubs/device).
 */
#include <arpa/inet.h>
#include <errno.h>
#include <netinet/in.h>
#include <stdint.h>
#include <sys/ioctl.h>
#include <sys/socket.h>
#include <sys/time.h>
#include <unistd.h>

static int relay_socket = -1;
static uint64_t relay_timeout_ms = 0;
static int relay_status = 0;

static void relay_apply_timeout(void)
{
    struct timeval tv;
    tv.tv_sec = relay_timeout_ms / 1000;
    tv.tv_usec = (relay_timeout_ms % 1000) * 1000;
    if (relay_socket >= 0) {
        setsockopt(relay_socket, SOL_SOCKET, SO_RCVTIMEO, &tv, sizeof tv);
        setsockopt(relay_socket, SOL_SOCKET, SO_SNDTIMEO, &tv, sizeof tv);
    }
}

static int relay_open(int port)
{
    struct sockaddr_in addr;
    if (relay_socket >= 0 || port <= 0 || port > 65535) {
        relay_status = EINVAL;
        return 0;
    }
    relay_socket = socket(AF_INET, SOCK_STREAM, 0);
    addr.sin_family = AF_INET;
    addr.sin_port = htons((uint16_t)port);
    addr.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
    if (connect(relay_socket, (struct sockaddr *)&addr, sizeof addr) != 0) {
        relay_status = errno;
        close(relay_socket);
        relay_socket = -1;
        return 0;
    }
    relay_apply_timeout();
    relay_status = 0;
    return 1;
}

static int relay_close(void)
{
    if (relay_socket < 0)
        return 0;
    close(relay_socket);
    relay_socket = -1;
    return 1;
}

/* size goes in as the byte count and comes back as the count transferred; 0 at end of stream. */
static int relay_read(unsigned char *bytes, uint64_t *size)
{
    ssize_t n;
    if (relay_socket < 0)
        return 0;
    n = recv(relay_socket, bytes, (size_t)*size, 0);
    if (n < 0) {
        relay_status = errno;
        *size = 0;
        return 0;
    }
    *size = (uint64_t)n;
    return 1;
}

static int relay_write(const unsigned char *bytes, uint64_t *size)
{
    uint64_t sent = 0;
    while (relay_socket >= 0 && sent < *size) {
        ssize_t n = send(relay_socket, bytes + sent, (size_t)(*size - sent), MSG_NOSIGNAL);
        if (n <= 0) {
            relay_status = errno;
            *size = sent;
            return 0;
        }
        sent += (uint64_t)n;
    }
    *size = sent;
    return relay_socket >= 0;
}

static uint64_t relay_available(void)
{
    int n = 0;
    if (relay_socket < 0 || ioctl(relay_socket, FIONREAD, &n) != 0)
        return 0;
    return (uint64_t)n;
}
