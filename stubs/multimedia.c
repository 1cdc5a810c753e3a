/*
 * Stand-in for the native streaming engine multimedia.dll, built as libmultimedia.so.
 * It encodes and serves nothing. A server session reports its RTSP URL and a client count
 * through its status callback; a client session opened on the URL of an open server session
 * reports that session's video parameters and delivers time-stamped samples until closed.
 * Load never reports an activated licence. The structs mirror src/MultiMedia/MMTypes.cs.
 */
#include <arpa/inet.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef void (*MM_STATUS_CBKFN)(void *hSession, uint32_t status, const char *pMessage, void *pUserData);
typedef int32_t (*MM_DATA_CBKFN)(void *hSession, void *pMediaSample, void *pUserData);

typedef struct { int32_t Left, Top, Right, Bottom; } MM_RECT;
typedef struct { uint32_t Major, Minor, Micro; } MM_VERSION;
typedef struct { void *HInterface; MM_VERSION Version; uint32_t OutFlags; } MM_LOAD;
typedef struct { uint32_t Profile, TargetUsage, RateMethod, KeyFrameInterval, TargetKbps; } MM_ENCODE_AVC;
typedef struct { uint32_t QFactor; } MM_ENCODE_JPG;
typedef struct {
    uint32_t Size, CODEC, FrameRate;
    MM_ENCODE_AVC AVCParams;
    MM_ENCODE_JPG JPGParams;
} MM_SERVER_ENCODE;
typedef struct {
    uint32_t RTSPPortNumber, BReuseSource;
    const char *PURL, *PUserName, *PPassword;
} MM_SERVER_RTSP;
typedef struct {
    uint32_t Size;
    MM_STATUS_CBKFN PStatusCBKFN;
    void *PStatusUserData;
    uint32_t OpenFlags;
    void *HWnd;
    MM_RECT Coordinates;
    void *HMonitor;
    MM_SERVER_ENCODE EncodeParams;
    MM_SERVER_RTSP RTSPParams;
} MM_SERVER_OPEN;
typedef struct {
    uint32_t Size, TextColor;
    void *POverlayImage;
    const char *POverlayText;
    void *PTextFont;
    MM_RECT Position;
} MM_SERVER_OVERLAY;
typedef struct {
    MM_STATUS_CBKFN PStatusCBKFN;
    void *PStatusUserData;
    MM_DATA_CBKFN PDataCBKFN;
    void *PDataUserData;
    uint32_t BNetTCP, CacheVideo, BRepeat;
} MM_CLIENT_OPEN;
typedef struct { double TimeStamp; } MM_DATA;

#define MM_SUCCESS 0
#define MM_NOT_FOUND 0x11000007
#define STATUS_SERVER_SESSION_CREATED 0x14000001u
#define STATUS_SERVER_CLIENT_COUNT 0x14000002u
#define STATUS_CLIENT_SESSION_OPENED 0x1400000Au
#define STATUS_CLIENT_VIDEO_PARMS 0x1400000Bu
#define STATUS_CLIENT_NOT_FOUND 0x11000007u
#define CODEC_JPEG 2

typedef struct session {
    struct session *next;
    int server;
    char url[512];
    uint32_t width, height, codec, frameRate;
    char overlay[256];
    uint32_t privacy;
    MM_DATA_CBKFN data;
    void *dataUserData;
    volatile int running;
    pthread_t thread;
} session;

static session *sessions = NULL;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int loaded;

static session *find_server(void *handle)
{
    for (session *s = sessions; s; s = s->next)
        if (s == handle && s->server) return s;
    return NULL;
}

int32_t MMLoad(MM_LOAD *pLoad, const char *path)
{
    (void)path;
    pLoad->HInterface = &loaded;
    pLoad->Version.Major = 1;
    pLoad->Version.Minor = 2;
    pLoad->Version.Micro = 13;
    pLoad->OutFlags = 0;
    return MM_SUCCESS;
}

int32_t MMRelease(void *hInterface)
{
    return hInterface == &loaded ? MM_SUCCESS : MM_NOT_FOUND;
}

/* The stream id is the URL's path; an IPv4 or IPv6 address before its first '/' is its host. */
int32_t MMServerOpen(const MM_SERVER_OPEN *pOpen, void **phSession)
{
    const char *id = pOpen->RTSPParams.PURL ? pOpen->RTSPParams.PURL : "";
    const char *slash = strchr(id, '/');
    char host[64] = "127.0.0.1";
    unsigned char addr[16];
    if (slash && (size_t)(slash - id) < sizeof host) {
        char head[64];
        memcpy(head, id, slash - id);
        head[slash - id] = 0;
        if (inet_pton(AF_INET, head, addr) == 1 || inet_pton(AF_INET6, head, addr) == 1) {
            strcpy(host, head);
            id = slash + 1;
        }
    }

    session *s = calloc(1, sizeof *s);
    s->server = 1;
    snprintf(s->url, sizeof s->url, "rtsp://%s:%u/%s", host, pOpen->RTSPParams.RTSPPortNumber, id);
    s->width = pOpen->Coordinates.Right - pOpen->Coordinates.Left;
    s->height = pOpen->Coordinates.Bottom - pOpen->Coordinates.Top;
    s->codec = pOpen->EncodeParams.CODEC;
    s->frameRate = pOpen->EncodeParams.FrameRate;
    pthread_mutex_lock(&lock);
    s->next = sessions;
    sessions = s;
    pthread_mutex_unlock(&lock);
    *phSession = s;

    if (pOpen->PStatusCBKFN) {
        char message[520];
        snprintf(message, sizeof message, "%s\n", s->url);
        pOpen->PStatusCBKFN(s, STATUS_SERVER_SESSION_CREATED, message, pOpen->PStatusUserData);
        pOpen->PStatusCBKFN(s, STATUS_SERVER_CLIENT_COUNT, "Count: 0", pOpen->PStatusUserData);
    }
    return MM_SUCCESS;
}

static void *deliver(void *arg)
{
    session *s = arg;
    MM_DATA sample = { 0.0 };
    uint32_t rate = s->frameRate ? s->frameRate : 1;
    while (s->running) {
        usleep(1000000 / rate);
        sample.TimeStamp += 1.0 / rate;
        if (s->running) s->data(s, &sample, s->dataUserData);
    }
    return NULL;
}

int32_t MMClientOpen(const MM_CLIENT_OPEN *pOpen, const char *url, const char *user, const char *pass,
                     void *hWnd, void **phSession)
{
    (void)user; (void)pass; (void)hWnd;
    session *server = NULL, *s = NULL;
    pthread_mutex_lock(&lock);
    for (session *it = sessions; it; it = it->next)
        if (it->server && url && strcmp(it->url, url) == 0) server = it;
    if (server) {
        s = calloc(1, sizeof *s);
        *s = *server;
        s->server = 0;
        s->next = sessions;
        sessions = s;
    }
    pthread_mutex_unlock(&lock);

    char message[600];
    if (!s) {
        *phSession = NULL;
        snprintf(message, sizeof message, "Error: no stream at %s", url ? url : "");
        if (pOpen->PStatusCBKFN) pOpen->PStatusCBKFN(NULL, STATUS_CLIENT_NOT_FOUND, message, pOpen->PStatusUserData);
        return MM_NOT_FOUND;
    }
    *phSession = s;
    if (pOpen->PStatusCBKFN) {
        snprintf(message, sizeof message, "Session opened: %s", s->url);
        pOpen->PStatusCBKFN(s, STATUS_CLIENT_SESSION_OPENED, message, pOpen->PStatusUserData);
        snprintf(message, sizeof message, "width=%u height=%u fourcc=%u framerate=%u duration=0", s->width, s->height,
                 s->codec == CODEC_JPEG ? 1734701162u : 828601953u, s->frameRate);
        pOpen->PStatusCBKFN(s, STATUS_CLIENT_VIDEO_PARMS, message, pOpen->PStatusUserData);
    }
    if (pOpen->PDataCBKFN) {
        s->data = pOpen->PDataCBKFN;
        s->dataUserData = pOpen->PDataUserData;
        s->running = 1;
        pthread_create(&s->thread, NULL, deliver, s);
    }
    return MM_SUCCESS;
}

int32_t MMClose(void *hSession)
{
    pthread_mutex_lock(&lock);
    session **link = &sessions;
    while (*link && *link != hSession) link = &(*link)->next;
    session *s = *link;
    if (s) *link = s->next;
    pthread_mutex_unlock(&lock);
    if (!s) return MM_NOT_FOUND;
    if (s->running) {
        s->running = 0;
        /* Closed from its own data callback: the thread ends by itself and keeps its session. */
        if (pthread_equal(s->thread, pthread_self())) return pthread_detach(s->thread), MM_SUCCESS;
        pthread_join(s->thread, NULL);
    }
    free(s);
    return MM_SUCCESS;
}

int32_t MMServerOverlay(void *hSession, const MM_SERVER_OVERLAY *pOverlay)
{
    pthread_mutex_lock(&lock);
    session *s = find_server(hSession);
    if (s) snprintf(s->overlay, sizeof s->overlay, "%s", pOverlay->POverlayText ? pOverlay->POverlayText : "");
    pthread_mutex_unlock(&lock);
    return s ? MM_SUCCESS : MM_NOT_FOUND;
}

int32_t MMServerPrivacy(void *hSession, uint32_t bEnable)
{
    pthread_mutex_lock(&lock);
    session *s = find_server(hSession);
    if (s) s->privacy = bEnable;
    pthread_mutex_unlock(&lock);
    return s ? MM_SUCCESS : MM_NOT_FOUND;
}
