/*
 * Stand-in for kbchook.dll, the keyboard hook DLL that ships beside SKLibrary and is not among
 * these files. It reports the keys that the stand-in input system (user32.c) takes to the advised
 * window, as the hook reports keys, and answers the hook's state queries.
 */
#include <stdlib.h>
#include <string.h>
#include "stub.h"

#define WM_KEYDOWN     0x0100
#define WM_KEYUP       0x0101
#define WM_SYSKEYDOWN  0x0104
#define WM_SYSKEYUP    0x0105

/* Registered message IDs, in the range that RegisterWindowMessage answers. */
#define KEY_EVENT_MESSAGE        0xC101
#define LANGUAGE_CHANGE_MESSAGE  0xC102
#define ALTGR_MESSAGE            0xC103
#define SCAN_MESSAGE             0xC104

static void *advisedWindow;
static int isFunctionKeyPressed;

int AdviseHook(void *windowHandle, int onlyKeyboard)
{
    advisedWindow = windowHandle;
    return 1;
}

int UnadviseHook(void)
{
    advisedWindow = NULL;
    return 1;
}

int KeyEventMessageID(void) { return KEY_EVENT_MESSAGE; }
int LanguageChangeMessageID(void) { return LANGUAGE_CHANGE_MESSAGE; }
int AltGrMessageID(void) { return ALTGR_MESSAGE; }
/* Nothing sets the hook's scan mode, so no scan message is posted. */
int ScanMessageID(void) { return SCAN_MESSAGE; }

int KbcGetKeyboardState(unsigned char *keyState)
{
    memcpy(keyState, stub_key_state, 256);
    return 1;
}

short KbcGetKeyState(unsigned char virtualKey)
{
    unsigned char state = stub_key_state[virtualKey];
    return (short) (((state & 0x80) ? 0x8000 : 0) | (state & 0x01));
}

int KbcIsAltGrPressed(void)
{
    return stub_layout == LAYOUT_INTERNATIONAL && (stub_key_state[VK_RMENU] & 0x80) != 0;
}

int KbcIsFunctionKeyPressed(void) { return isFunctionKeyPressed; }
void KbcSetFunctionKeyPressed(int isPressed) { isFunctionKeyPressed = isPressed; }

/* High contrast is on while WIN32_STUB_HIGHCONTRAST names a scheme. */
int KbcGetHighContrastInfo(uint16_t *schemeName, int bufferSize)
{
    const char *scheme = getenv("WIN32_STUB_HIGHCONTRAST");
    int i = 0;

    if (scheme == NULL || *scheme == '\0')
        scheme = "";
    for (; scheme[i] != '\0' && i < bufferSize - 1; i++)
        schemeName[i] = (unsigned char) scheme[i];
    if (bufferSize > 0)
        schemeName[i] = 0;
    return *scheme != '\0';
}

void hook_report_key(int isDown, unsigned virtualKey, unsigned scanCode, int isExtended)
{
    int isAlt = (stub_key_state[VK_MENU] & 0x80) || virtualKey == VK_MENU
        || virtualKey == 0xA4 || virtualKey == VK_RMENU;
    int isSystem = isAlt && !(stub_key_state[VK_CONTROL] & 0x80);
    intptr_t message = isDown ? (isSystem ? WM_SYSKEYDOWN : WM_KEYDOWN) : (isSystem ? WM_SYSKEYUP : WM_KEYUP);
    intptr_t lParam = (intptr_t) (virtualKey | ((scanCode | (isExtended ? 0x80 : 0)) << 16));

    if (advisedWindow == NULL)
        return;
    stub_post_message(advisedWindow, KEY_EVENT_MESSAGE, message, lParam);
    if (isDown && virtualKey == VK_RMENU && stub_layout == LAYOUT_INTERNATIONAL)
        stub_post_message(advisedWindow, ALTGR_MESSAGE, 0, 0);
}

void hook_report_language(uint32_t layout)
{
    if (advisedWindow != NULL)
        stub_post_message(advisedWindow, LANGUAGE_CHANGE_MESSAGE, 0, (intptr_t) layout);
}
