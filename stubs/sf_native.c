/* Stand-in for the native telemetry library that NativeMethods imports (it cannot be had here).
 * It keeps what it is given in the storage file, a "product=...;version=..." line at each
 * initialisation and a "field=data" line for each logged field, and ForceSendData POSTs that
 * file's contents to the server URL given at initialisation over a plain TCP socket, emptying
 * the file on a 2xx answer. Return codes are those of NativeMethods.ErrorCode. */
#include <netdb.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>

enum { NotInitialized = -1, Success = 0, NullParameter = 2, SendFailed = 4, UnknownType = 7, StorageFileNotConfigured = 11 };
enum { LastFieldName = 11 }; /* PiracyAuthorID */

static FILE *storage;
static char server_url[1024];
static char storage_path[4096];

int InitializePhdl(const char *serverUrl, const char *productName, const char *productVersion, const char *storagePath)
{
    if (!serverUrl || !productName || !productVersion || !storagePath)
        return NullParameter;
    if (storage)
        fclose(storage);
    storage = fopen(storagePath, "a");
    if (!storage)
        return StorageFileNotConfigured;
    snprintf(server_url, sizeof server_url, "%s", serverUrl);
    snprintf(storage_path, sizeof storage_path, "%s", storagePath);
    fprintf(storage, "product=%s;version=%s\n", productName, productVersion);
    return Success;
}

int LogField(int fieldName, const char *data)
{
    if (!storage)
        return NotInitialized;
    if (!data)
        return NullParameter;
    if (fieldName < 0 || fieldName > LastFieldName)
        return UnknownType;
    fprintf(storage, "%d=%s\n", fieldName, data);
    return Success;
}

int ClosePhdl(void)
{
    if (!storage)
        return NotInitialized;
    fclose(storage);
    storage = NULL;
    return Success;
}

/* Connects to host:port of an "http://host[:port][/path]" URL; authority receives "host:port"
 * and path the rest. */
static int connect_to(const char *url, char *authority, size_t authority_size, char *path, size_t path_size)
{
    char host[256], port[16] = "80";
    const char *start = strstr(url, "://");
    start = start ? start + 3 : url;
    size_t host_length = strcspn(start, ":/");
    snprintf(host, sizeof host, "%.*s", (int)host_length, start);
    const char *rest = start + host_length;
    if (*rest == ':') {
        size_t port_length = strcspn(rest + 1, "/");
        snprintf(port, sizeof port, "%.*s", (int)port_length, rest + 1);
        rest += 1 + port_length;
    }
    snprintf(authority, authority_size, "%s:%s", host, port);
    snprintf(path, path_size, "%s", *rest ? rest : "/");

    struct addrinfo hints = {0}, *addresses, *address;
    hints.ai_family = AF_UNSPEC;
    hints.ai_socktype = SOCK_STREAM;
    if (getaddrinfo(host, port, &hints, &addresses) != 0)
        return -1;
    int fd = -1;
    for (address = addresses; address && fd < 0; address = address->ai_next) {
        fd = socket(address->ai_family, address->ai_socktype, address->ai_protocol);
        if (fd >= 0 && connect(fd, address->ai_addr, address->ai_addrlen) != 0) {
            close(fd);
            fd = -1;
        }
    }
    freeaddrinfo(addresses);
    return fd;
}

static int send_all(int fd, const char *data, size_t length)
{
    while (length > 0) {
        ssize_t sent = send(fd, data, length, 0);
        if (sent <= 0)
            return -1;
        data += sent;
        length -= (size_t)sent;
    }
    return 0;
}

int ForceSendData(void)
{
    if (!server_url[0])
        return NotInitialized;
    if (storage)
        fflush(storage);
    FILE *file = fopen(storage_path, "rb");
    if (!file)
        return SendFailed;
    fseek(file, 0, SEEK_END);
    long size = ftell(file);
    rewind(file);
    char *body = malloc(size > 0 ? (size_t)size : 1);
    size_t length = fread(body, 1, (size_t)size, file);
    fclose(file);

    char authority[300], path[2048], header[2560], status[64] = "";
    int fd = connect_to(server_url, authority, sizeof authority, path, sizeof path);
    int result = SendFailed;
    if (fd >= 0) {
        int header_length = snprintf(header, sizeof header,
            "POST %s HTTP/1.0\r\nHost: %s\r\nContent-Type: text/plain\r\nContent-Length: %zu\r\n\r\n", path, authority, length);
        if (send_all(fd, header, (size_t)header_length) == 0 && send_all(fd, body, length) == 0) {
            size_t received = 0;
            ssize_t n;
            while (received < sizeof status - 1 && !strchr(status, '\n')
                   && (n = recv(fd, status + received, sizeof status - 1 - received, 0)) > 0) {
                received += (size_t)n;
                status[received] = '\0';
            }
            const char *code = strchr(status, ' ');
            if (code && code[1] == '2') {
                file = fopen(storage_path, "w");
                if (file)
                    fclose(file);
                result = Success;
            }
        }
        close(fd);
    }
    free(body);
    return result;
}
