/*
 * Stand-in for the Windows desktop, user32.dll, over libX11; built as libuser32.so.
 * Monitors are the X screens of the display (handle = screen number + 1, device name
 * \\.\DISPLAYn); windows are the top-level X windows with their WM_NAME, visible when mapped.
 * It delivers no window messages: SendMessage returns 0. The calls share one X connection and
 * take turns on it, so they may be called from any thread; with no display there are no
 * monitors and no windows.
 */
#include <X11/Xatom.h>
#include <X11/Xlib.h>
#include <X11/Xutil.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef struct { int32_t Left, Top, Right, Bottom; } MM_RECT;
typedef struct {
    int32_t cbSize;
    MM_RECT rcMonitor, rcWork;
    uint32_t dwFlags;
    char szDevice[32];
} MONITORINFOEXA;
typedef int (*MonitorEnumProc)(void *hMonitor, void *hdc, MM_RECT *rect, void *data);
typedef int (*EnumWindowsProc)(void *hWnd, void *lParam);

#define SWP_NOSIZE 0x1
#define SWP_NOMOVE 0x2
#define SWP_NOZORDER 0x4
#define SWP_SHOWWINDOW 0x40
#define SWP_HIDEWINDOW 0x80
#define HWND_TOP 0
#define HWND_BOTTOM 1
#define HWND_TOPMOST (-1)
#define SW_HIDE 0
#define SW_MINIMIZE 6

static volatile int x_error;
static pthread_mutex_t x_lock = PTHREAD_MUTEX_INITIALIZER;
static Display *display;

static int on_error(Display *d, XErrorEvent *e)
{
    (void)d; (void)e;
    x_error = 1;
    return 0;
}

/* An X error (a window that is gone) fails the call instead of ending the process. The calls
   take turns: the error handler is process-wide. The connection is opened once and kept, since
   the X server refuses other programs' connections while many are opened and closed. */
static Display *begin(XErrorHandler *old)
{
    pthread_mutex_lock(&x_lock);
    *old = XSetErrorHandler(on_error);
    x_error = 0;
    /* A server that has not yet accepted the last connections refuses new ones for a moment. */
    for (int tries = 0; !display && getenv("DISPLAY") && tries < 100; tries++) {
        display = XOpenDisplay(NULL);
        if (!display) usleep(2000);
    }
    if (!display) {
        XSetErrorHandler(*old);
        pthread_mutex_unlock(&x_lock);
    }
    return display;
}

static int end(Display *d, XErrorHandler old)
{
    XSync(d, False);
    int ok = !x_error;
    /* A handler that the program set meanwhile, such as the window toolkit's, stays. */
    XErrorHandler meanwhile = XSetErrorHandler(old);
    if (meanwhile != on_error) XSetErrorHandler(meanwhile);
    pthread_mutex_unlock(&x_lock);
    return ok;
}

int EnumDisplayMonitors(void *hdc, void *clip, MonitorEnumProc proc, void *data)
{
    (void)hdc; (void)clip;
    XErrorHandler old;
    Display *d = begin(&old);
    if (!d) return 1;
    int count = ScreenCount(d);
    MM_RECT *rects = calloc(count, sizeof *rects);
    for (int i = 0; i < count; i++) {
        rects[i].Right = DisplayWidth(d, i);
        rects[i].Bottom = DisplayHeight(d, i);
    }
    end(d, old);
    for (int i = 0; i < count; i++)
        if (!proc((void *)(intptr_t)(i + 1), NULL, &rects[i], data)) break;
    free(rects);
    return 1;
}

int GetMonitorInfoA(void *hMonitor, MONITORINFOEXA *info)
{
    int screen = (int)(intptr_t)hMonitor - 1;
    XErrorHandler old;
    Display *d = begin(&old);
    if (!d) return 0;
    int found = screen >= 0 && screen < ScreenCount(d);
    if (found) {
        MM_RECT r = { 0, 0, DisplayWidth(d, screen), DisplayHeight(d, screen) };
        info->rcMonitor = r;
        info->rcWork = r;
        info->dwFlags = screen == DefaultScreen(d) ? 1 : 0;
        snprintf(info->szDevice, sizeof info->szDevice, "\\\\.\\DISPLAY%d", screen + 1);
    }
    end(d, old);
    return found;
}

int EnumWindows(EnumWindowsProc proc, void *lParam)
{
    XErrorHandler old;
    Display *d = begin(&old);
    if (!d) return 1;
    Window *all = NULL;
    unsigned int total = 0;
    for (int i = 0; i < ScreenCount(d); i++) {
        Window root, parent, *children = NULL;
        unsigned int n = 0;
        if (XQueryTree(d, RootWindow(d, i), &root, &parent, &children, &n) && n) {
            all = realloc(all, (total + n) * sizeof *all);
            memcpy(all + total, children, n * sizeof *all);
            total += n;
        }
        if (children) XFree(children);
    }
    end(d, old);
    for (unsigned int i = 0; i < total; i++)
        if (!proc((void *)(uintptr_t)all[i], lParam)) break;
    free(all);
    return 1;
}

/* The window's WM_NAME, NUL-terminated by Xlib; free it with XFree. */
static char *window_name(Display *d, Window w)
{
    Atom type;
    int format;
    unsigned long n, after;
    unsigned char *data = NULL;
    if (XGetWindowProperty(d, w, XA_WM_NAME, 0, 1024, False, AnyPropertyType, &type, &format, &n, &after, &data) != Success)
        return NULL;
    if (data && format != 8) {
        XFree(data);
        data = NULL;
    }
    return (char *)data;
}

int GetWindowTextLengthA(void *hWnd)
{
    XErrorHandler old;
    Display *d = begin(&old);
    if (!d) return 0;
    char *name = window_name(d, (Window)(uintptr_t)hWnd);
    int length = name ? (int)strlen(name) : 0;
    if (name) XFree(name);
    end(d, old);
    return length;
}

int GetWindowTextA(void *hWnd, char *text, int max)
{
    if (max <= 0) return 0;
    XErrorHandler old;
    Display *d = begin(&old);
    text[0] = 0;
    if (!d) return 0;
    char *name = window_name(d, (Window)(uintptr_t)hWnd);
    if (name) {
        snprintf(text, max, "%s", name);
        XFree(name);
    }
    end(d, old);
    return (int)strlen(text);
}

int IsWindowVisible(void *hWnd)
{
    XErrorHandler old;
    Display *d = begin(&old);
    if (!d) return 0;
    XWindowAttributes a;
    int visible = XGetWindowAttributes(d, (Window)(uintptr_t)hWnd, &a) && a.map_state != IsUnmapped;
    return end(d, old) && visible;
}

static int window_rect(void *hWnd, MM_RECT *rect, int client)
{
    XErrorHandler old;
    Display *d = begin(&old);
    if (!d) return 0;
    Window w = (Window)(uintptr_t)hWnd, child;
    XWindowAttributes a;
    int x = 0, y = 0, found = XGetWindowAttributes(d, w, &a);
    if (found && !client) {
        XTranslateCoordinates(d, w, a.root, 0, 0, &x, &y, &child);
        x -= a.border_width;
        y -= a.border_width;
    }
    if (found) {
        int border = client ? 0 : 2 * a.border_width;
        rect->Left = x;
        rect->Top = y;
        rect->Right = x + a.width + border;
        rect->Bottom = y + a.height + border;
    }
    return end(d, old) && found;
}

int GetWindowRect(void *hWnd, MM_RECT *rect)
{
    return window_rect(hWnd, rect, 0);
}

int GetClientRect(void *hWnd, MM_RECT *rect)
{
    return window_rect(hWnd, rect, 1);
}

int SetWindowPos(void *hWnd, int insertAfter, int x, int y, int cx, int cy, unsigned int flags)
{
    XErrorHandler old;
    Display *d = begin(&old);
    if (!d) return 0;
    Window w = (Window)(uintptr_t)hWnd;
    if (!(flags & SWP_NOMOVE)) XMoveWindow(d, w, x, y);
    if (!(flags & SWP_NOSIZE)) XResizeWindow(d, w, cx > 0 ? cx : 1, cy > 0 ? cy : 1);
    if (!(flags & SWP_NOZORDER)) {
        if (insertAfter == HWND_TOPMOST || insertAfter == HWND_TOP) XRaiseWindow(d, w);
        else if (insertAfter == HWND_BOTTOM) XLowerWindow(d, w);
    }
    if (flags & SWP_SHOWWINDOW) XMapWindow(d, w);
    if (flags & SWP_HIDEWINDOW) XUnmapWindow(d, w);
    return end(d, old);
}

/* Returns whether the window was visible before. */
int ShowWindow(void *hWnd, int cmd)
{
    int was = IsWindowVisible(hWnd);
    XErrorHandler old;
    Display *d = begin(&old);
    if (!d) return 0;
    Window w = (Window)(uintptr_t)hWnd;
    if (cmd == SW_HIDE) XUnmapWindow(d, w);
    else if (cmd == SW_MINIMIZE) XIconifyWindow(d, w, DefaultScreen(d));
    else XMapWindow(d, w);
    end(d, old);
    return was;
}

int SetForegroundWindow(void *hWnd)
{
    XErrorHandler old;
    Display *d = begin(&old);
    if (!d) return 0;
    XRaiseWindow(d, (Window)(uintptr_t)hWnd);
    return end(d, old);
}

intptr_t SendMessageW(void *hWnd, unsigned int msg, intptr_t wParam, intptr_t lParam)
{
    (void)hWnd; (void)msg; (void)wParam; (void)lParam;
    return 0;
}
