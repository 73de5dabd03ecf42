/*
 * Stand-in for Windows' user32, kernel32, uxtheme, winmm and wtsapi32, so that SKLibrary runs
 * under Mono on Linux. It keeps one input system: the keyboard state and the current keyboard
 * layout (US or US-International). The application in front is stood in by the output: each
 * character that a key down produces is written to standard output, or to the file that
 * WIN32_STUB_OUTPUT names. Only the functions that SKLibrary calls are here.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>
#include "stub.h"

unsigned char stub_key_state[256];
uint32_t stub_layout = LAYOUT_US;

#define KEYEVENTF_EXTENDEDKEY  0x0001
#define KEYEVENTF_KEYUP        0x0002
#define KEYEVENTF_UNICODE      0x0004
#define KEYEVENTF_SCANCODE     0x0008
#define MOUSEEVENTF_MOVE       0x0001
#define MOUSEEVENTF_LEFTDOWN   0x0002
#define MOUSEEVENTF_ABSOLUTE   0x8000

typedef struct { int32_t dx, dy; uint32_t mouseData, flags, time; uintptr_t extraInfo; } MOUSEINPUT;
typedef struct { uint16_t virtualKey, scanCode; uint32_t flags, time; uintptr_t extraInfo; } KBDINPUT;
typedef struct { uint32_t type; union { MOUSEINPUT mi; KBDINPUT ki; } data; } INPUT;
typedef struct { int32_t x, y; } POINT;

/* ---------------------------------------------------------------- layouts */

/* US scan codes (set 1) to left/right virtual keys; the number pad's navigation keys. */
static const unsigned char scanToVirtualKey[0x59] = {
    0, 0x1B, '1', '2', '3', '4', '5', '6', '7', '8', '9', '0', 0xBD, 0xBB, 0x08, 0x09,
    'Q', 'W', 'E', 'R', 'T', 'Y', 'U', 'I', 'O', 'P', 0xDB, 0xDD, 0x0D, 0xA2, 'A', 'S',
    'D', 'F', 'G', 'H', 'J', 'K', 'L', 0xBA, 0xDE, 0xC0, 0xA0, 0xDC, 'Z', 'X', 'C', 'V',
    'B', 'N', 'M', 0xBC, 0xBE, 0xBF, 0xA1, 0x6A, 0xA4, 0x20, 0x14, 0x70, 0x71, 0x72, 0x73, 0x74,
    0x75, 0x76, 0x77, 0x78, 0x79, 0x90, 0x91, 0x24, 0x26, 0x21, 0x6D, 0x25, 0x0C, 0x27, 0x6B, 0x23,
    0x28, 0x22, 0x2D, 0x2E, 0, 0, 0xE2, 0x7A, 0x7B
};

/* Extended (E0) scan codes and their virtual keys. */
static const struct { unsigned char scanCode, virtualKey; } extendedKeys[] = {
    { 0x1C, 0x0D }, { 0x1D, 0xA3 }, { 0x35, 0x6F }, { 0x37, 0x2C }, { 0x38, 0xA5 }, { 0x47, 0x24 },
    { 0x48, 0x26 }, { 0x49, 0x21 }, { 0x4B, 0x25 }, { 0x4D, 0x27 }, { 0x4F, 0x23 }, { 0x50, 0x28 },
    { 0x51, 0x22 }, { 0x52, 0x2D }, { 0x53, 0x2E }, { 0x5B, 0x5B }, { 0x5C, 0x5C }, { 0x5D, 0x5D }
};

/* The number pad with Num Lock on: scan codes 0x47 to 0x53 to VK_NUMPAD0-9 and VK_DECIMAL. */
static const unsigned char numberPad[13] = {
    0x67, 0x68, 0x69, 0, 0x64, 0x65, 0x66, 0, 0x61, 0x62, 0x63, 0x60, 0x6E
};

/* Characters of the other keys: virtual key, unshifted, shifted. */
static const unsigned char keyCharacters[][3] = {
    { 0xBA, ';', ':' }, { 0xBB, '=', '+' }, { 0xBC, ',', '<' }, { 0xBD, '-', '_' }, { 0xBE, '.', '>' },
    { 0xBF, '/', '?' }, { 0xC0, '`', '~' }, { 0xDB, '[', '{' }, { 0xDC, '\\', '|' }, { 0xDD, ']', '}' },
    { 0xDE, '\'', '"' }, { 0xE2, '\\', '|' }, { 0x20, ' ', ' ' }, { 0x0D, '\r', '\r' }, { 0x08, '\b', '\b' },
    { 0x09, '\t', '\t' }, { 0x1B, 0x1B, 0x1B }, { 0x6A, '*', '*' }, { 0x6B, '+', '+' }, { 0x6D, '-', '-' },
    { 0x6E, '.', '.' }, { 0x6F, '/', '/' }
};

/* US-International: the dead keys, and the letters that each composes with. */
static const char deadKeys[] = "'\"`~^";
static const char *deadBases[] = { "aeiouyc", "aeiouy", "aeiou", "aon", "aeiou" };
static const unsigned char deadResults[][7] = {
    { 0xE1, 0xE9, 0xED, 0xF3, 0xFA, 0xFD, 0xE7 }, { 0xE4, 0xEB, 0xEF, 0xF6, 0xFC, 0xFF },
    { 0xE0, 0xE8, 0xEC, 0xF2, 0xF9 }, { 0xE3, 0xF5, 0xF1 }, { 0xE2, 0xEA, 0xEE, 0xF4, 0xFB }
};

/* The virtual key of a scan code; extended keys as 0xE0xx. With numberPad, pad keys follow Num Lock. */
static unsigned scan_to_virtual_key(unsigned scanCode, int numberPadState)
{
    unsigned i;

    if ((scanCode & 0xFF00) == 0xE000) {
        for (i = 0; i < sizeof extendedKeys / sizeof extendedKeys[0]; i++)
            if (extendedKeys[i].scanCode == (scanCode & 0xFF))
                return extendedKeys[i].virtualKey;
        return 0;
    }
    if (scanCode >= sizeof scanToVirtualKey)
        return 0;
    if (numberPadState && scanCode >= 0x47 && numberPad[scanCode - 0x47] != 0 && (stub_key_state[VK_NUMLOCK] & 1))
        return numberPad[scanCode - 0x47];
    return scanToVirtualKey[scanCode];
}

static unsigned virtual_key_to_scan(unsigned virtualKey)
{
    unsigned scanCode;

    if (virtualKey == 0)
        return 0;
    switch (virtualKey) {
    case VK_SHIFT: virtualKey = 0xA0; break;
    case VK_CONTROL: virtualKey = 0xA2; break;
    case VK_MENU: virtualKey = 0xA4; break;
    }
    for (scanCode = 1; scanCode < sizeof scanToVirtualKey; scanCode++)
        if (scanToVirtualKey[scanCode] == virtualKey
            || (scanCode >= 0x47 && scanCode <= 0x53 && numberPad[scanCode - 0x47] == virtualKey))
            return scanCode;
    for (scanCode = 0; scanCode < sizeof extendedKeys / sizeof extendedKeys[0]; scanCode++)
        if (extendedKeys[scanCode].virtualKey == virtualKey)
            return extendedKeys[scanCode].scanCode;
    return 0;
}

static uint16_t compose(uint16_t deadKey, uint16_t character)
{
    const char *dead = strchr(deadKeys, deadKey);
    const char *base;
    int isUpper = character >= 'A' && character <= 'Z';

    if (character == ' ')
        return deadKey;
    base = (dead != NULL && character < 0x80) ? strchr(deadBases[dead - deadKeys], isUpper ? character + 32 : character) : NULL;
    if (base == NULL || *base == '\0')
        return 0;
    character = deadResults[dead - deadKeys][base - deadBases[dead - deadKeys]];
    if (!isUpper)
        return character;
    return character == 0xFF ? 0 : character - 32;
}

/* The characters that a virtual key gives under the layout and key state: their count, or -1 for
   a dead key, which is kept in *deadKey until the next key composes with it. */
static int to_characters(uint32_t layout, unsigned virtualKey, const unsigned char *keyState, uint16_t *text, uint16_t *deadKey)
{
    int isShift = (keyState[VK_SHIFT] & 0x80) != 0;
    uint16_t character = 0;
    unsigned i;

    if (virtualKey >= 'A' && virtualKey <= 'Z')
        character = (isShift ^ (keyState[VK_CAPITAL] & 1)) ? virtualKey : virtualKey + 32;
    else if (virtualKey >= '0' && virtualKey <= '9')
        character = isShift ? ")!@#$%^&*("[virtualKey - '0'] : virtualKey;
    else if (virtualKey >= 0x60 && virtualKey <= 0x69)
        character = '0' + virtualKey - 0x60;
    for (i = 0; character == 0 && i < sizeof keyCharacters / sizeof keyCharacters[0]; i++)
        if (keyCharacters[i][0] == virtualKey)
            character = keyCharacters[i][isShift ? 2 : 1];
    if (character == 0)
        return 0;

    if (*deadKey != 0) {
        uint16_t composed = compose(*deadKey, character);
        text[0] = composed != 0 ? composed : *deadKey;
        text[1] = character;
        *deadKey = 0;
        return composed != 0 ? 1 : 2;
    }
    if (layout == LAYOUT_INTERNATIONAL && character < 0x80 && strchr(deadKeys, character) != NULL) {
        *deadKey = character;
        text[0] = character;
        return -1;
    }
    text[0] = character;
    return 1;
}

static uint16_t typedDeadKey;

/* The application in front: writes what it receives, as UTF-8. */
static void write_output(const char *format, ...)
{
    const char *fileName = getenv("WIN32_STUB_OUTPUT");
    FILE *output = (fileName != NULL && *fileName != '\0') ? fopen(fileName, "a") : stdout;
    va_list arguments;

    if (output == NULL)
        return;
    va_start(arguments, format);
    vfprintf(output, format, arguments);
    va_end(arguments);
    if (output == stdout)
        fflush(output);
    else
        fclose(output);
}

static void write_characters(const uint16_t *text, int count)
{
    int i;

    for (i = 0; i < count; i++) {
        uint16_t c = text[i] == '\r' ? '\n' : text[i];
        if (c < 0x80)
            write_output("%c", c);
        else if (c < 0x800)
            write_output("%c%c", 0xC0 | (c >> 6), 0x80 | (c & 0x3F));
        else
            write_output("%c%c%c", 0xE0 | (c >> 12), 0x80 | ((c >> 6) & 0x3F), 0x80 | (c & 0x3F));
    }
}

/* Keeps the key state for a key event: held keys, the plain Shift/Ctrl/Alt, the toggle keys. */
static void update_key_state(unsigned virtualKey, int isDown)
{
    static const unsigned char sides[3][3] = { { VK_SHIFT, 0xA0, 0xA1 }, { VK_CONTROL, 0xA2, 0xA3 }, { VK_MENU, 0xA4, 0xA5 } };
    int i;

    if (isDown && (virtualKey == VK_CAPITAL || virtualKey == VK_NUMLOCK || virtualKey == 0x91))
        stub_key_state[virtualKey] ^= 0x01;
    for (i = 0; i < 3; i++)
        if (virtualKey == sides[i][0])
            virtualKey = sides[i][1];
    stub_key_state[virtualKey] = (stub_key_state[virtualKey] & 0x01) | (isDown ? 0x80 : 0);
    for (i = 0; i < 3; i++)
        stub_key_state[sides[i][0]] = ((stub_key_state[sides[i][1]] | stub_key_state[sides[i][2]]) & 0x80)
            | (stub_key_state[sides[i][0]] & 0x01);
}

static void take_keyboard_input(const KBDINPUT *input)
{
    int isDown = !(input->flags & KEYEVENTF_KEYUP);
    int isExtended = (input->flags & KEYEVENTF_EXTENDEDKEY) != 0;
    unsigned virtualKey = input->virtualKey;
    unsigned scanCode = input->scanCode;
    uint16_t text[2];
    int count;

    if (input->flags & KEYEVENTF_UNICODE) {
        if (isDown)
            write_characters(&input->scanCode, 1);
        hook_report_key(isDown, 0xE7 /* VK_PACKET */, 0, 0);
        return;
    }
    if (input->flags & KEYEVENTF_SCANCODE)
        virtualKey = scan_to_virtual_key(isExtended ? 0xE000 | scanCode : scanCode, 1);
    else if (scanCode == 0)
        scanCode = virtual_key_to_scan(virtualKey);

    update_key_state(virtualKey, isDown);
    if (isDown && !(stub_key_state[VK_CONTROL] & 0x80) && !(stub_key_state[VK_MENU] & 0x80)) {
        count = to_characters(stub_layout, virtualKey, stub_key_state, text, &typedDeadKey);
        write_characters(text, count);
    }
    hook_report_key(isDown, virtualKey, scanCode, isExtended);
}

static void take_mouse_input(const MOUSEINPUT *input);

/* ---------------------------------------------------------------- user32 */

uint32_t SendInput(uint32_t inputCount, const unsigned char *inputs, int size)
{
    uint32_t i;

    for (i = 0; i < inputCount; i++) {
        const INPUT *input = (const INPUT *) (inputs + i * size);
        if (input->type == 1)
            take_keyboard_input(&input->data.ki);
        else if (input->type == 0)
            take_mouse_input(&input->data.mi);
    }
    return inputCount;
}

uint32_t MapVirtualKeyEx(uint32_t code, uint32_t mapType, void *keyboardLayout)
{
    unsigned virtualKey;

    switch (mapType) {
    case 0: /* MAPVK_VK_TO_VSC */
        return virtual_key_to_scan(code);
    case 1: /* MAPVK_VSC_TO_VK */
    case 3: /* MAPVK_VSC_TO_VK_EX */
        virtualKey = scan_to_virtual_key(code, 0);
        if (mapType == 1 && virtualKey >= 0xA0 && virtualKey <= 0xA5)
            virtualKey = VK_SHIFT + (virtualKey - 0xA0) / 2;
        return virtualKey;
    }
    return 0;
}

uint32_t MapVirtualKey(uint32_t code, uint32_t mapType)
{
    return MapVirtualKeyEx(code, mapType, (void *) (uintptr_t) stub_layout);
}

static uint16_t labelDeadKey;

int ToUnicodeEx(uint32_t virtualKey, uint32_t scanCode, const unsigned char *keyState, uint16_t *text,
    int textLength, uint32_t flags, uint32_t keyboardLayout)
{
    uint16_t characters[2];
    int count = to_characters(keyboardLayout, virtualKey, keyState, characters, &labelDeadKey);
    int i;

    for (i = 0; i < (count < 0 ? 1 : count) && i < textLength; i++)
        text[i] = characters[i];
    if (i < textLength)
        text[i] = 0;
    return count;
}

void *GetKeyboardLayout(uint32_t threadId)
{
    return (void *) (uintptr_t) stub_layout;
}

/* HKL_NEXT (1) and HKL_PREV (0) switch between the two layouts; returns the previous layout. */
uint32_t ActivateKeyboardLayout(uint32_t layout, uint32_t flags)
{
    uint32_t previous = stub_layout;

    if (layout == 0 || layout == 1)
        stub_layout = previous == LAYOUT_US ? LAYOUT_INTERNATIONAL : LAYOUT_US;
    else if (layout == LAYOUT_US || layout == LAYOUT_INTERNATIONAL)
        stub_layout = layout;
    else
        return 0;
    if (stub_layout != previous)
        hook_report_language(stub_layout);
    return previous;
}

/* The application in front stands for a window of its own. */
void *GetForegroundWindow(void) { return (void *) 1; }

uint32_t GetWindowThreadProcessId(void *window, uint32_t *processId)
{
    if (window == NULL)
        return 0;
    if (processId != NULL)
        *processId = (uint32_t) getpid();
    return 1;
}

/* Windows' default colours (COLORREF, 0x00BBGGRR). */
uint32_t GetSysColor(int colorIndex)
{
    switch (colorIndex) {
    case 8: return 0x000000;   /* COLOR_WINDOWTEXT */
    case 10: return 0xB4B4B4;  /* COLOR_ACTIVEBORDER */
    case 14: return 0xFFFFFF;  /* COLOR_HIGHLIGHTTEXT */
    case 20: return 0xFFFFFF;  /* COLOR_BTNHIGHLIGHT */
    case 27: return 0xEAD1B9;  /* COLOR_GRADIENTACTIVECAPTION */
    }
    return 0;
}

static void *cursor;
static int cursorCount;

void *SetCursor(void *newCursor)
{
    void *previous = cursor;
    cursor = newCursor;
    return previous;
}

int ShowCursor(int show)
{
    return show ? ++cursorCount : --cursorCount;
}

typedef void *(*RuntimeInvoke)(void *, void *, void **, void **);
static RuntimeInvoke runtimeInvoke;

/* Native code reaches Mono's Windows Forms through the embedding API: a static method of XplatUI. */
static void *xplatui_method(const char *name, int parameterCount)
{
    typedef void *(*ImageLoaded)(const char *);
    typedef void *(*ClassFromName)(void *, const char *, const char *);
    typedef void *(*MethodFromName)(void *, const char *, int);
    ImageLoaded imageLoaded = (ImageLoaded) dlsym(RTLD_DEFAULT, "mono_image_loaded");
    ClassFromName classFromName = (ClassFromName) dlsym(RTLD_DEFAULT, "mono_class_from_name");
    MethodFromName methodFromName = (MethodFromName) dlsym(RTLD_DEFAULT, "mono_class_get_method_from_name");
    void *image = imageLoaded != NULL ? imageLoaded("System.Windows.Forms") : NULL;
    void *xplatUI = image != NULL ? classFromName(image, "System.Windows.Forms", "XplatUI") : NULL;

    runtimeInvoke = (RuntimeInvoke) dlsym(RTLD_DEFAULT, "mono_runtime_invoke");
    return xplatUI != NULL && runtimeInvoke != NULL ? methodFromName(xplatUI, name, parameterCount) : NULL;
}

static int xplatui_invoke(void *method, void **arguments)
{
    void *exception = NULL;

    if (method == NULL)
        return 0;
    runtimeInvoke(method, NULL, arguments, &exception);
    return exception == NULL;
}

/* Converts between a window's client area and the screen, as Mono's Windows Forms places the window. */
static int xplatui_convert(void **method, const char *name, void *window, POINT *point)
{
    void *arguments[3] = { &window, &point->x, &point->y };

    if (*method == NULL)
        *method = xplatui_method(name, 3);
    return xplatui_invoke(*method, arguments);
}

int ClientToScreen(void *window, POINT *point)
{
    static void *clientToScreen;
    return xplatui_convert(&clientToScreen, "ClientToScreen", window, point);
}

int ScreenToClient(void *window, POINT *point)
{
    static void *screenToClient;
    return xplatui_convert(&screenToClient, "ScreenToClient", window, point);
}

/* A mouse input moves the real pointer (absolute only: 0 to 65536 spans the screen); a left
   button down is a click where the pointer is. */
static void take_mouse_input(const MOUSEINPUT *input)
{
    typedef int32_t *(*Unbox)(void *);
    static void *virtualScreen, *setCursorPos, *getCursorPos;
    Unbox unbox = (Unbox) dlsym(RTLD_DEFAULT, "mono_object_unbox");
    void *window = NULL, *exception = NULL, *screen;
    int32_t x, y;
    void *arguments[3] = { &window, &x, &y };

    if (virtualScreen == NULL) {
        virtualScreen = xplatui_method("get_VirtualScreen", 0);
        setCursorPos = xplatui_method("SetCursorPos", 3);
        getCursorPos = xplatui_method("GetCursorPos", 3);
    }
    if ((input->flags & MOUSEEVENTF_MOVE) && (input->flags & MOUSEEVENTF_ABSOLUTE) && virtualScreen != NULL) {
        screen = runtimeInvoke(virtualScreen, NULL, NULL, &exception);
        if (exception == NULL) {
            /* System.Drawing.Rectangle: x, y, width, height */
            x = (int32_t) ((int64_t) input->dx * unbox(screen)[2] / 65536);
            y = (int32_t) ((int64_t) input->dy * unbox(screen)[3] / 65536);
            xplatui_invoke(setCursorPos, arguments);
        }
    }
    if ((input->flags & MOUSEEVENTF_LEFTDOWN) && xplatui_invoke(getCursorPos, arguments))
        write_output("[click %d,%d]", x, y);
}

int PostMessage(void *window, uint32_t message, intptr_t wParam, intptr_t lParam)
{
    return stub_post_message(window, message, wParam, lParam);
}

int stub_post_message(void *hwnd, uint32_t message, intptr_t wParam, intptr_t lParam)
{
    static void *postMessage;
    int32_t msg = (int32_t) message;
    void *arguments[4] = { &hwnd, &msg, &wParam, &lParam };

    if (postMessage == NULL)
        postMessage = xplatui_method("PostMessage", 4);
    return xplatui_invoke(postMessage, arguments);
}

/* ---------------------------------------------------------------- kernel32 */

static struct timespec startTime;

__attribute__((constructor)) static void stub_start(void)
{
    clock_gettime(CLOCK_MONOTONIC, &startTime);
}

uint32_t GetTickCount(void)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    return (uint32_t) ((now.tv_sec - startTime.tv_sec) * 1000 + (now.tv_nsec - startTime.tv_nsec) / 1000000);
}

/* en-US: the needed length (with the terminating null) when the buffer size is 0, as Windows does. */
int GetLocaleInfo(uint32_t localeId, uint32_t localeType, uint16_t *buffer, int bufferLength)
{
    const char *value;
    int length, i;

    if (localeId != 0x0409 && localeId != 0x0400 && localeId != 0x0800)
        return 0;
    switch (localeType & 0xFFFF) {
    case 0x0E: value = "."; break;   /* LOCALE_SDECIMAL */
    case 0x0F: value = ","; break;   /* LOCALE_STHOUSAND */
    case 0x14: value = "$"; break;   /* LOCALE_SCURRENCY */
    default: return 0;
    }
    length = (int) strlen(value) + 1;
    if (bufferLength == 0)
        return length;
    if (bufferLength < length)
        return 0;
    for (i = 0; i < length; i++)
        buffer[i] = (unsigned char) value[i];
    return length;
}

/* ---------------------------------------------------------------- uxtheme, winmm, wtsapi32 */

int IsThemeActive(void)
{
    return getenv("WIN32_STUB_CLASSIC") == NULL;
}

int PlaySound(const char *soundName, void *module, int flags)
{
    fprintf(stderr, "PlaySound: %s\n", soundName != NULL ? soundName : "");
    return 1;
}

int WTSRegisterSessionNotification(void *window, uint32_t flags)
{
    return 1;
}

int WTSUnRegisterSessionNotification(void *window)
{
    return 1;
}
