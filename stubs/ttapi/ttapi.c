/* Stand-in for the native tracking client library that src/Impl/Native.cs imports as "ttapi.dll":
   it sends each track event as one text line over TCP to the transport address. */
#define _POSIX_C_SOURCE 200809L
#include <errno.h>
#include <fcntl.h>
#include <netdb.h>
#include <poll.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/time.h>
#include <time.h>
#include <unistd.h>

typedef struct { unsigned int sec, usec; } cyta_time_t;
typedef struct cyta_values_list_t
{
    struct cyta_values_list_t *next;
    unsigned char *name, *value;
    unsigned short size, flags;
} cyta_values_list_t;
typedef struct
{
    unsigned char *transaction_id;
    unsigned short size, flags;
    cyta_values_list_t *transaction_data;
} cyta_instance_id_t;
typedef struct
{
    unsigned int caller_type;
    unsigned char *link_id;
    unsigned char link_id_size;
    unsigned short flags;
    cyta_values_list_t *stitch_ids;
} cyta_association_id_t;
typedef struct
{
    unsigned int type;
    cyta_time_t timestamp;
    cyta_instance_id_t instance_id;
    cyta_association_id_t horizontal_id, vertical_id;
    cyta_values_list_t *horizontal_context, *vertical_context;
    int blocked;
    void *reserved1;
} cyta_event_t;
typedef struct
{
    char *server;
    unsigned int connect_timeout, connect_retries, connect_retry_interval;
    void *handle;
    char *token_filename;
    unsigned short queue_size;
} cyta_config_t;

typedef struct { int fd; int token; } session_t;

enum { E_VERSION = 1, E_MODULE, E_ADDRESS, E_CONNECT, E_CONFIG, E_NOT_CONNECTED, E_SEND, E_MEMORY };

static const char *const messages[] = {
    "success", "client library version mismatch", "unknown transport module",
    "malformed transport address (host:port)", "cannot connect to the transport address",
    "no configuration given", "not connected", "cannot send the event", "out of memory"
};

const char *CYTA_strerror(int code)
{
    return code >= 0 && code <= E_MEMORY ? messages[code] : "unknown error";
}

int CYTA_check_version_(unsigned int version)
{
    return version == 0 ? 0 : E_VERSION;
}

/* Splits "host:port" at its last ':' into host (at most size bytes) and a port from 1 to 65535. */
static int split_address(const char *address, char *host, size_t size, const char **port)
{
    const char *colon = address ? strrchr(address, ':') : NULL;
    char *end;
    long number;

    if (colon == NULL || colon == address || (size_t)(colon - address) >= size)
        return E_ADDRESS;
    errno = 0;
    number = strtol(colon + 1, &end, 10);
    if (colon[1] < '0' || colon[1] > '9' || *end != '\0' || errno || number < 1 || number > 65535)
        return E_ADDRESS;
    memcpy(host, address, colon - address);
    host[colon - address] = '\0';
    *port = colon + 1;
    return 0;
}

int CYTA_check_address(const char *module, const char *address)
{
    char host[256];
    const char *port;

    if (module == NULL || module[0] != '\0')
        return E_MODULE;
    return split_address(address, host, sizeof host, &port);
}

static int connect_once(const struct addrinfo *ai, unsigned int timeout)
{
    int fd = socket(ai->ai_family, ai->ai_socktype, ai->ai_protocol), flags, error = 0;
    socklen_t length = sizeof error;
    struct pollfd pfd;

    if (fd < 0)
        return -1;
    /* With a timeout the connect runs without blocking and poll waits for it. */
    flags = fcntl(fd, F_GETFL);
    if (timeout > 0)
        fcntl(fd, F_SETFL, flags | O_NONBLOCK);
    pfd.fd = fd;
    pfd.events = POLLOUT;
    if (connect(fd, ai->ai_addr, ai->ai_addrlen) != 0 && (timeout == 0 || errno != EINPROGRESS
        || poll(&pfd, 1, (int)(timeout > 2000000 ? 2000000000 : timeout * 1000)) != 1
        || getsockopt(fd, SOL_SOCKET, SO_ERROR, &error, &length) != 0 || error != 0))
    {
        close(fd);
        return -1;
    }
    fcntl(fd, F_SETFL, flags);
    return fd;
}

/* The token kept in the token file, or a new positive one, written to that file when one is set. */
static int session_token(const char *filename)
{
    FILE *file = filename ? fopen(filename, "r") : NULL;
    int token = 0;

    if (file != NULL)
    {
        if (fscanf(file, "%d", &token) != 1)
            token = 0;
        fclose(file);
    }
    if (token > 0)
        return token;
    token = (int)(((unsigned int)time(NULL) * 2654435761u ^ (unsigned int)getpid()) & 0x7fffffff);
    if (token == 0)
        token = 1;
    if (filename != NULL && (file = fopen(filename, "w")) != NULL)
    {
        fprintf(file, "%d\n", token);
        fclose(file);
    }
    return token;
}

int CYTA_init(cyta_config_t *config)
{
    const char *address = "127.0.0.1:5455", *port;
    char host[256];
    struct addrinfo hints, *list, *ai;
    session_t *session;
    unsigned int attempt;
    int code, fd = -1;

    if (config == NULL)
        return E_CONFIG;
    if (config->server != NULL)
    {
        if (config->server[0] != ':')
            return E_MODULE;
        address = config->server + 1;
    }
    if ((code = split_address(address, host, sizeof host, &port)) != 0)
        return code;
    memset(&hints, 0, sizeof hints);
    hints.ai_family = AF_UNSPEC;
    hints.ai_socktype = SOCK_STREAM;
    for (attempt = 0; fd < 0 && attempt <= config->connect_retries; attempt++)
    {
        if (attempt > 0)
            sleep(config->connect_retry_interval);
        if (getaddrinfo(host, port, &hints, &list) != 0)
            continue;
        for (ai = list; fd < 0 && ai != NULL; ai = ai->ai_next)
            fd = connect_once(ai, config->connect_timeout);
        freeaddrinfo(list);
    }
    if (fd < 0)
        return E_CONNECT;
    if ((session = malloc(sizeof *session)) == NULL)
    {
        close(fd);
        return E_MEMORY;
    }
    session->fd = fd;
    session->token = session_token(config->token_filename);
    config->handle = session;
    return 0;
}

/* Writes size bytes, or up to the NUL when size is -1; unsafe bytes become %XX. */
static void put_bytes(FILE *out, const unsigned char *bytes, long size)
{
    long i;

    for (i = 0; bytes != NULL && (size < 0 ? bytes[i] != '\0' : i < size); i++)
    {
        if (bytes[i] > ' ' && bytes[i] < 0x7f && strchr("%=,{}", bytes[i]) == NULL)
            fputc(bytes[i], out);
        else
            fprintf(out, "%%%02X", bytes[i]);
    }
}

static void put_list(FILE *out, const char *label, const cyta_values_list_t *list)
{
    fprintf(out, " %s={", label);
    for (; list != NULL; list = list->next)
    {
        put_bytes(out, list->name, -1);
        fputc('=', out);
        put_bytes(out, list->value, list->size);
        if (list->next != NULL)
            fputc(',', out);
    }
    fputc('}', out);
}

static void put_association(FILE *out, char side, const cyta_association_id_t *id)
{
    char label[] = "?.stitches";

    fprintf(out, " %c.caller=%u %c.link=", side, id->caller_type, side);
    put_bytes(out, id->link_id, id->link_id_size);
    label[0] = side;
    put_list(out, label, id->stitch_ids);
}

int CYTA_track(cyta_config_t *config, cyta_event_t *event)
{
    session_t *session;
    cyta_time_t stamp;
    struct timeval now;
    char *line = NULL;
    size_t length = 0, sent = 0;
    ssize_t count = 0;
    FILE *out;

    if (config == NULL)
        return E_CONFIG;
    if ((session = config->handle) == NULL)
        return E_NOT_CONNECTED;
    stamp = event->timestamp;
    if (stamp.sec == 0 && stamp.usec == 0)
    {
        gettimeofday(&now, NULL);
        stamp.sec = (unsigned int)now.tv_sec;
        stamp.usec = (unsigned int)now.tv_usec;
    }
    if ((out = open_memstream(&line, &length)) == NULL)
        return E_MEMORY;
    fprintf(out, "token=%d type=%u time=%u.%06u blocked=%d txid=", session->token, event->type,
        stamp.sec, stamp.usec, event->blocked ? 1 : 0);
    put_bytes(out, event->instance_id.transaction_id, event->instance_id.size);
    put_list(out, "txdata", event->instance_id.transaction_data);
    put_association(out, 'h', &event->horizontal_id);
    put_association(out, 'v', &event->vertical_id);
    put_list(out, "hctx", event->horizontal_context);
    put_list(out, "vctx", event->vertical_context);
    fputc('\n', out);
    fclose(out);
    while (sent < length && (count = send(session->fd, line + sent, length - sent, MSG_NOSIGNAL)) > 0)
        sent += (size_t)count;
    free(line);
    return sent == length ? 0 : E_SEND;
}

int CYTA_token(cyta_config_t *config, int *token)
{
    if (config == NULL)
        return E_CONFIG;
    if (config->handle == NULL)
        return E_NOT_CONNECTED;
    *token = ((session_t *)config->handle)->token;
    return 0;
}

int CYTA_shutdown(cyta_config_t *config)
{
    if (config == NULL)
        return E_CONFIG;
    if (config->handle != NULL)
    {
        close(((session_t *)config->handle)->fd);
        free(config->handle);
        config->handle = NULL;
    }
    return 0;
}
