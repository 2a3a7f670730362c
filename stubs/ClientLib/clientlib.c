/*
 * Stand-in for the monitoring server's client library MS_ServerClientLib.dll (fenlevel_* exports),
 * which DraviLor's InteractionDraviLor loads; not the real library. fenlevel_Open connects to the
 * host and port it is given, the client port of the server stand-in (stubs/DevicePort), and
 * fenlevel_ReadEvent returns the events received there, one line of event XML each.
 * Each client handle keeps its own users, groups, objects, devices and user links in memory:
 * create requests store the record from the request XML and answer its 4-byte id, get requests
 * answer in the XML lists that ClientSeqModel and DraviLor/Models parse, delete requests remove
 * (a group takes its objects with it). A created object or group is reported to the callback.
 * Texts are windows-1251.
 *
 * Linux:   gcc -shared -fPIC -o MS_ServerClientLib.dll clientlib.c -lpthread
 * Windows: cl /LD clientlib.c /Fe:MS_ServerClientLib.dll
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#ifdef _WIN32
#include <winsock2.h>
#include <ws2tcpip.h>
#include <windows.h>
#pragma comment(lib, "ws2_32.lib")
#define EXPORT __declspec(dllexport)
#define CALL __stdcall
static CRITICAL_SECTION g_lock;
#define LOCK() EnterCriticalSection(&g_lock)
#define UNLOCK() LeaveCriticalSection(&g_lock)
typedef SOCKET sock_t;
#define NO_SOCKET INVALID_SOCKET
#define close_socket closesocket
#define set_nonblocking(s) do { u_long on = 1; ioctlsocket(s, FIONBIO, &on); } while (0)
#else
#include <pthread.h>
#include <fcntl.h>
#include <netdb.h>
#include <sys/socket.h>
#include <unistd.h>
#define EXPORT __attribute__((visibility("default")))
#define CALL
static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;
#define LOCK() pthread_mutex_lock(&g_lock)
#define UNLOCK() pthread_mutex_unlock(&g_lock)
typedef int sock_t;
#define NO_SOCKET (-1)
#define close_socket close
#define set_nonblocking(s) fcntl(s, F_SETFL, fcntl(s, F_GETFL) | O_NONBLOCK)
#endif

/* ClientLibResult */
enum { RESULT_OK = 0, RESULT_ERROR = 1, RESULT_INVALID_HANDLE = 2, RESULT_QUEUE_EMPTY = 3 };

/* FenlevelOperation */
enum {
    OP_SET_TYP_CLIENT = 1, OP_GET_ID_OBJECTS = 2, OP_GET_OBJECT = 3, OP_GET_DEVICE_BY_NUMBER = 6,
    OP_GET_ID_GROUPS = 14, OP_GET_GROUP = 15, OP_GET_GROUP_BY_NUMBER = 16, OP_GET_USERS = 21,
    OP_GET_USER_LINKS = 22, OP_CREATE_OBJECT = 100, OP_CREATE_DEVICE = 101, OP_CREATE_GROUP = 105,
    OP_CREATE_USER = 106, OP_CHANGE_USER = 206, OP_SET_USER_LINKS = 207, OP_DELETE_DEVICE = 301,
    OP_DELETE_GROUP = 305, OP_DELETE_USER = 306, OP_ATTACH_DEVICE = 400
};

/* EClientLibEvent */
enum { EVENT_CREATE_OBJECT = 1, EVENT_CREATE_OBJECT_GROUP = 5, EVENT_REMOVE_OBJECT_GROUP = 6 };

enum { KIND_USER, KIND_GROUP, KIND_OBJECT, KIND_DEVICE, KIND_COUNT };
static const char *g_tags[KIND_COUNT] = { "user", "objectgroup", "object", "device" };

#define MAX_CLIENTS 64

typedef int (CALL *callback_t)(void *param, int code, const void *in, int inSize, void *out, int outSize, void *returned);

typedef struct record {
    uint32_t id;
    char *xml;                  /* элемент записи: <object>...</object> */
    struct record *next;
} record_t;

typedef struct client {
    int used;
    int open;
    void *param;
    uint32_t next_id;
    record_t *records[KIND_COUNT];
    uint32_t *links;            /* пары: id пользователя, id объекта */
    int link_count;
    sock_t sock;                /* соединение с сервером */
    char in[8192];              /* принятые строки событий */
    int in_len;
    char error[256];
} client_t;

static client_t g_clients[MAX_CLIENTS];
static callback_t g_callback;

/* Текст ошибки: исходник в UTF-8, библиотека отдает windows-1251 (кириллица А-я, Ё, ё). */
static void set_error(client_t *client, const char *utf8)
{
    char *out = client->error;
    const unsigned char *p = (const unsigned char *)utf8;
    while (*p && out < client->error + sizeof(client->error) - 1) {
        if ((p[0] == 0xD0 || p[0] == 0xD1) && p[1]) {
            int code = ((p[0] & 0x1F) << 6) | (p[1] & 0x3F);
            *out++ = (char)(code == 0x401 ? 0xA8 : code == 0x451 ? 0xB8 : code - 0x410 + 0xC0);
            p += 2;
        } else {
            *out++ = (char)*p++;
        }
    }
    *out = 0;
}

static uint32_t get_u32(const unsigned char *p)
{
    return (uint32_t)p[0] | ((uint32_t)p[1] << 8) | ((uint32_t)p[2] << 16) | ((uint32_t)p[3] << 24);
}

static char *copy_text(const char *begin, size_t len)
{
    char *text = malloc(len + 1);
    memcpy(text, begin, len);
    text[len] = 0;
    return text;
}

/* Значение <var name="name">...</var>; NULL - нет такого поля. */
static char *get_var(const char *xml, const char *name)
{
    char key[64];
    snprintf(key, sizeof(key), "<var name=\"%s\">", name);
    const char *begin = strstr(xml, key);
    if (!begin) return NULL;
    begin += strlen(key);
    const char *end = strstr(begin, "</var>");
    return end ? copy_text(begin, (size_t)(end - begin)) : NULL;
}

static long get_var_long(const char *xml, const char *name)
{
    char *value = get_var(xml, name);
    long result = value ? strtol(value, NULL, 10) : 0;
    free(value);
    return result;
}

/* Новый текст записи с замененным значением поля (поле должно быть в записи). */
static char *set_var(const char *xml, const char *name, long value)
{
    char key[64];
    snprintf(key, sizeof(key), "<var name=\"%s\">", name);
    const char *begin = strstr(xml, key);
    if (!begin) return copy_text(xml, strlen(xml));
    begin += strlen(key);
    const char *end = strstr(begin, "</var>");
    char number[32];
    snprintf(number, sizeof(number), "%ld", value);
    char *result = malloc(strlen(xml) + strlen(number) + 1);
    sprintf(result, "%.*s%s%s", (int)(begin - xml), xml, number, end);
    return result;
}

/* Элемент записи вида kind из XML запроса; NULL - нет. */
static char *extract_record(const char *xml, int kind)
{
    char open[32], close[32];
    snprintf(open, sizeof(open), "<%s>", g_tags[kind]);
    snprintf(close, sizeof(close), "</%s>", g_tags[kind]);
    const char *begin = strstr(xml, open);
    const char *end = begin ? strstr(begin, close) : NULL;
    return end ? copy_text(begin, (size_t)(end - begin) + strlen(close)) : NULL;
}

static record_t *find_by_id(client_t *client, int kind, uint32_t id)
{
    for (record_t *r = client->records[kind]; r; r = r->next)
        if (r->id == id) return r;
    return NULL;
}

static record_t *find_by_var(client_t *client, int kind, const char *name, long value)
{
    for (record_t *r = client->records[kind]; r; r = r->next)
        if (get_var_long(r->xml, name) == value) return r;
    return NULL;
}

static int remove_record(client_t *client, int kind, uint32_t id)
{
    for (record_t **link = &client->records[kind]; *link; link = &(*link)->next) {
        if ((*link)->id == id) {
            record_t *r = *link;
            *link = r->next;
            free(r->xml);
            free(r);
            return 1;
        }
    }
    return 0;
}

/* Убрать объекты пользователя */
static void remove_links(client_t *client, uint32_t user)
{
    int kept = 0;
    for (int i = 0; i < client->link_count; i++)
        if (client->links[2 * i] != user) {
            client->links[2 * kept] = client->links[2 * i];
            client->links[2 * kept + 1] = client->links[2 * i + 1];
            kept++;
        }
    client->link_count = kept;
}

/* Ответ: текст или двоичные данные, и событие для обработчика (выполняется вне блокировки). */
typedef struct answer {
    unsigned char *data;
    size_t size;
    int notify_code;
    char *notify_xml;
} answer_t;

static void answer_text(answer_t *answer, const char *list, client_t *client, int kind, const record_t *only)
{
    size_t size = 128;
    for (record_t *r = client->records[kind]; r; r = r->next) size += strlen(r->xml);
    char *text = malloc(size);
    sprintf(text, "<?xml version=\"1.0\" encoding=\"windows-1251\" ?><%s>", list);
    for (record_t *r = client->records[kind]; r; r = r->next)
        if (!only || r == only) strcat(text, r->xml);
    sprintf(text + strlen(text), "</%s>", list);
    answer->data = (unsigned char *)text;
    answer->size = strlen(text) + 1;
}

static void answer_ids(answer_t *answer, client_t *client, int kind)
{
    size_t count = 0;
    for (record_t *r = client->records[kind]; r; r = r->next) count++;
    answer->data = malloc(count * 4 + 1);
    answer->size = 0;
    for (record_t *r = client->records[kind]; r; r = r->next) {
        memcpy(answer->data + answer->size, &r->id, 4);
        answer->size += 4;
    }
}

static void notify(answer_t *answer, int code, const char *list, const char *xml)
{
    answer->notify_code = code;
    answer->notify_xml = malloc(strlen(xml) + 2 * strlen(list) + 8);
    sprintf(answer->notify_xml, "<%s>%s</%s>", list, xml, list);
}

static int create_record(client_t *client, int kind, const char *request, answer_t *answer, uint32_t *new_id)
{
    char *xml = extract_record(request, kind);
    if (!xml) {
        set_error(client, "Неверный формат запроса");
        return RESULT_ERROR;
    }
    record_t *r = calloc(1, sizeof(record_t));
    r->id = client->next_id++;
    r->xml = set_var(xml, "ID", (long)r->id);
    free(xml);
    r->next = client->records[kind];
    client->records[kind] = r;

    answer->data = malloc(4);
    memcpy(answer->data, &r->id, 4);
    answer->size = 4;
    *new_id = r->id;
    return RESULT_OK;
}

/* id записи из XML запроса; 0 - нет записи */
static uint32_t request_id(const char *request, int kind)
{
    char *xml = extract_record(request, kind);
    uint32_t id = xml ? (uint32_t)get_var_long(xml, "ID") : 0;
    free(xml);
    return id;
}

static int delete_record(client_t *client, int kind, const char *request, const char *not_found, uint32_t *id)
{
    *id = request_id(request, kind);
    if (!remove_record(client, kind, *id)) {
        set_error(client, not_found);
        return RESULT_ERROR;
    }
    return RESULT_OK;
}

static int io_ctrl(client_t *client, int code, const unsigned char *in, int in_size, answer_t *answer)
{
    /* XML запросов завершается нулем; записи - как пришли, в windows-1251 */
    const char *request = (const char *)in;
    uint32_t arg = (in_size >= 4) ? get_u32(in) : 0;
    uint32_t id = 0;
    record_t *r;
    int result;

    if (code != OP_SET_TYP_CLIENT && !client->open) {
        set_error(client, "Клиент не подключен");
        return RESULT_ERROR;
    }

    switch (code) {
    case OP_SET_TYP_CLIENT:
        return RESULT_OK;

    case OP_GET_USERS:
        if (client->records[KIND_USER]) answer_text(answer, "userlist", client, KIND_USER, NULL);
        return RESULT_OK;

    case OP_CREATE_USER:
        return create_record(client, KIND_USER, request, answer, &id);

    case OP_CHANGE_USER: {
        char *xml = extract_record(request, KIND_USER);
        r = xml ? find_by_id(client, KIND_USER, (uint32_t)get_var_long(xml, "ID")) : NULL;
        if (!r) {
            free(xml);
            set_error(client, "Пользователь не найден");
            return RESULT_ERROR;
        }
        free(r->xml);
        r->xml = xml;
        return RESULT_OK;
    }

    case OP_DELETE_USER:
        result = delete_record(client, KIND_USER, request, "Пользователь не найден", &id);
        if (result == RESULT_OK) remove_links(client, id);
        return result;

    case OP_GET_USER_LINKS:
        answer->data = malloc((size_t)client->link_count * 4 + 1);
        for (int i = 0; i < client->link_count; i++)
            if (client->links[2 * i] == arg) {
                memcpy(answer->data + answer->size, &client->links[2 * i + 1], 4);
                answer->size += 4;
            }
        return RESULT_OK;

    case OP_SET_USER_LINKS: {
        if (!find_by_id(client, KIND_USER, arg)) {
            set_error(client, "Пользователь не найден");
            return RESULT_ERROR;
        }
        remove_links(client, arg);
        int kept = client->link_count;
        int added = (in_size - 4) / 4;
        client->links = realloc(client->links, (size_t)(kept + added) * 8 + 8);
        for (int i = 0; i < added; i++) {
            client->links[2 * (kept + i)] = arg;
            client->links[2 * (kept + i) + 1] = get_u32(in + 4 + 4 * i);
        }
        client->link_count = kept + added;
        return RESULT_OK;
    }

    case OP_GET_ID_GROUPS:
        answer_ids(answer, client, KIND_GROUP);
        return RESULT_OK;

    case OP_GET_GROUP:
    case OP_GET_GROUP_BY_NUMBER:
        r = (code == OP_GET_GROUP) ? find_by_id(client, KIND_GROUP, arg) : find_by_var(client, KIND_GROUP, "Number", (long)arg);
        if (!r) {
            set_error(client, code == OP_GET_GROUP ? "Группа не найдена" : "Группа не найдена по номеру");
            return RESULT_ERROR;
        }
        answer_text(answer, "objectgrouplist", client, KIND_GROUP, r);
        return RESULT_OK;

    case OP_CREATE_GROUP:
        result = create_record(client, KIND_GROUP, request, answer, &id);
        if (result == RESULT_OK) notify(answer, EVENT_CREATE_OBJECT_GROUP, "objectgrouplist", find_by_id(client, KIND_GROUP, id)->xml);
        return result;

    case OP_DELETE_GROUP: {
        id = request_id(request, KIND_GROUP);
        r = find_by_id(client, KIND_GROUP, id);
        if (!r) {
            set_error(client, "Группа не найдена");
            return RESULT_ERROR;
        }
        notify(answer, EVENT_REMOVE_OBJECT_GROUP, "objectgrouplist", r->xml);
        remove_record(client, KIND_GROUP, id);
        while ((r = find_by_var(client, KIND_OBJECT, "Group", (long)id)) != NULL)
            remove_record(client, KIND_OBJECT, r->id);
        return RESULT_OK;
    }

    case OP_GET_ID_OBJECTS:
        answer_ids(answer, client, KIND_OBJECT);
        return RESULT_OK;

    case OP_GET_OBJECT:
        r = find_by_id(client, KIND_OBJECT, arg);
        if (!r) {
            set_error(client, "Объект не найден");
            return RESULT_ERROR;
        }
        answer_text(answer, "objectlist", client, KIND_OBJECT, r);
        return RESULT_OK;

    case OP_CREATE_OBJECT: {
        char *xml = extract_record(request, KIND_OBJECT);
        long group_id = xml ? get_var_long(xml, "Group") : 0;
        free(xml);
        if (!find_by_id(client, KIND_GROUP, (uint32_t)group_id)) {
            set_error(client, "Группа объекта не найдена");
            return RESULT_ERROR;
        }
        result = create_record(client, KIND_OBJECT, request, answer, &id);
        if (result != RESULT_OK) return result;
        r = find_by_id(client, KIND_OBJECT, id);
        notify(answer, EVENT_CREATE_OBJECT, "objectlist", r->xml);
        return RESULT_OK;
    }

    case OP_ATTACH_DEVICE: {
        if (in_size < 12) {
            set_error(client, "Неверный формат запроса");
            return RESULT_ERROR;
        }
        r = find_by_id(client, KIND_OBJECT, arg);
        if (!r || !find_by_id(client, KIND_DEVICE, get_u32(in + 4))) {
            set_error(client, r ? "Устройство не найдено" : "Объект не найден");
            return RESULT_ERROR;
        }
        char *xml = set_var(r->xml, "DeviceID", (long)get_u32(in + 4));
        free(r->xml);
        r->xml = set_var(xml, "Partition", (long)get_u32(in + 8));
        free(xml);
        return RESULT_OK;
    }

    case OP_GET_DEVICE_BY_NUMBER:
        r = find_by_var(client, KIND_DEVICE, "Number", (long)arg);
        if (!r) {
            set_error(client, "Устройство не найдено при запросе по номеру");
            return RESULT_ERROR;
        }
        answer_text(answer, "devicelist", client, KIND_DEVICE, r);
        return RESULT_OK;

    case OP_CREATE_DEVICE:
        return create_record(client, KIND_DEVICE, request, answer, &id);

    case OP_DELETE_DEVICE:
        return delete_record(client, KIND_DEVICE, request, "Устройство не найдено", &id);

    default:
        set_error(client, "Неизвестный код запроса");
        return RESULT_ERROR;
    }
}

/* Соединение с сервером; NO_SOCKET - никто не слушает */
static sock_t connect_to(const char *host, int port)
{
    struct addrinfo hints, *list;
    char service[16];
    sock_t sock = NO_SOCKET;

    memset(&hints, 0, sizeof(hints));
    hints.ai_family = AF_INET;
    hints.ai_socktype = SOCK_STREAM;
    snprintf(service, sizeof(service), "%d", port);
    if (getaddrinfo(host, service, &hints, &list) != 0) return NO_SOCKET;
    for (struct addrinfo *a = list; a && sock == NO_SOCKET; a = a->ai_next) {
        sock = socket(a->ai_family, a->ai_socktype, a->ai_protocol);
        if (sock != NO_SOCKET && connect(sock, a->ai_addr, (int)a->ai_addrlen) != 0) {
            close_socket(sock);
            sock = NO_SOCKET;
        }
    }
    freeaddrinfo(list);
    if (sock != NO_SOCKET) set_nonblocking(sock);
    return sock;
}

static client_t *get_client(int h)
{
    return (h >= 0 && h < MAX_CLIENTS && g_clients[h].used) ? &g_clients[h] : NULL;
}

EXPORT int CALL fenlevel_Initialize(callback_t callback)
{
#ifdef _WIN32
    WSADATA wsa;
    WSAStartup(MAKEWORD(2, 2), &wsa);
    InitializeCriticalSection(&g_lock);
#endif
    g_callback = callback;
    return RESULT_OK;
}

EXPORT int CALL fenlevel_GetInfo(char *buffer, int size)
{
    snprintf(buffer, (size_t)size, "MS_ServerClientLib stand-in (MS Bench stubs/ClientLib)");
    return RESULT_OK;
}

EXPORT int CALL fenlevel_Finalize(void)
{
    return RESULT_OK;
}

EXPORT int CALL fenlevel_Create(void *param, int *h)
{
    LOCK();
    *h = -1;
    for (int i = 0; i < MAX_CLIENTS && *h == -1; i++) {
        if (!g_clients[i].used) {
            memset(&g_clients[i], 0, sizeof(client_t));
            g_clients[i].used = 1;
            g_clients[i].param = param;
            g_clients[i].next_id = 1;
            *h = i;
        }
    }
    UNLOCK();
    return (*h == -1) ? RESULT_ERROR : RESULT_OK;
}

EXPORT int CALL fenlevel_Open(int h, const char *host, int port, const char *login, const char *pass)
{
    sock_t sock = connect_to(host, port);

    LOCK();
    client_t *client = get_client(h);
    int result = !client ? RESULT_INVALID_HANDLE : (sock == NO_SOCKET) ? RESULT_ERROR : RESULT_OK;
    if (result == RESULT_OK) {
        client->sock = sock;
        client->in_len = 0;
        client->open = 1;
    } else {
        if (client) set_error(client, "Нет соединения с сервером");
        if (sock != NO_SOCKET) close_socket(sock);
    }
    UNLOCK();
    return result;
}

EXPORT int CALL fenlevel_Close(int h)
{
    LOCK();
    client_t *client = get_client(h);
    if (client && client->open) {
        close_socket(client->sock);
        client->open = 0;
    }
    UNLOCK();
    return client ? RESULT_OK : RESULT_INVALID_HANDLE;
}

EXPORT int CALL fenlevel_IsConnected(int h)
{
    LOCK();
    client_t *client = get_client(h);
    int result = !client ? RESULT_INVALID_HANDLE : client->open ? RESULT_OK : RESULT_ERROR;
    UNLOCK();
    return result;
}

EXPORT int CALL fenlevel_IOCtrl(int h, int code, const unsigned char *in, int in_size, unsigned char *out, int out_size, uint32_t *returned)
{
    answer_t answer = { NULL, 0, 0, NULL };
    void *param = NULL;

    LOCK();
    client_t *client = get_client(h);
    int result = client ? io_ctrl(client, code, in, in_size, &answer) : RESULT_INVALID_HANDLE;
    if (client) param = client->param;
    UNLOCK();

    /* Ответ больше буфера обрезается до размера буфера */
    *returned = (uint32_t)(answer.size < (size_t)out_size ? answer.size : (size_t)out_size);
    if (result == RESULT_OK && answer.size > 0) memcpy(out, answer.data, *returned);
    free(answer.data);

    if (answer.notify_xml) {
        if (g_callback) g_callback(param, answer.notify_code, answer.notify_xml, (int)strlen(answer.notify_xml) + 1, NULL, 0, NULL);
        free(answer.notify_xml);
    }
    return result;
}

EXPORT int CALL fenlevel_GetLastError(int h, char *buffer, int size)
{
    LOCK();
    client_t *client = get_client(h);
    if (client) snprintf(buffer, (size_t)size, "%s", client->error);
    UNLOCK();
    return client ? RESULT_OK : RESULT_INVALID_HANDLE;
}

/* Одно событие (строка XML) из принятого от сервера, без ожидания */
EXPORT int CALL fenlevel_ReadEvent(int h, char *buffer, int size)
{
    LOCK();
    client_t *client = get_client(h);
    int result = client ? RESULT_QUEUE_EMPTY : RESULT_INVALID_HANDLE;
    if (client && client->open) {
        int count = (int)recv(client->sock, client->in + client->in_len, (int)sizeof(client->in) - client->in_len, 0);
        if (count > 0) client->in_len += count;
        char *end = memchr(client->in, '\n', (size_t)client->in_len);
        if (end) {
            int len = (int)(end - client->in);
            snprintf(buffer, (size_t)size, "%.*s", len, client->in);
            client->in_len -= len + 1;
            memmove(client->in, end + 1, (size_t)client->in_len);
            result = RESULT_OK;
        }
    }
    UNLOCK();
    return result;
}
