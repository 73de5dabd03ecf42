/*
 * Stand-in for Windows' user32, kernel32, uxtheme, winmm, wtsapi32 and for kbchook.dll,
 * so that SKLibrary runs under Mono on Linux: the state that the two files share.
 * Not Windows and not the real keyboard hook; stubs/SKLibrary.dll.config maps the DLL names here.
 */
#ifndef SKLIBRARY_STUB_H
#define SKLIBRARY_STUB_H

#include <stdint.h>

#define VK_SHIFT    0x10
#define VK_CONTROL  0x11
#define VK_MENU     0x12
#define VK_CAPITAL  0x14
#define VK_NUMLOCK  0x90
#define VK_RMENU    0xA5

#define LAYOUT_US             0x04090409u
#define LAYOUT_INTERNATIONAL  0xF0010409u

/* The input system: the keyboard state as GetKeyboardState gives it, and the current layout. */
extern unsigned char stub_key_state[256];
extern uint32_t stub_layout;

/* Posts a message to a Mono Windows Forms window, through System.Windows.Forms.XplatUI.PostMessage. */
int stub_post_message(void *hwnd, uint32_t message, intptr_t wParam, intptr_t lParam);

/* kbchook: reports a key event and a layout change to the advised window. */
void hook_report_key(int isDown, unsigned virtualKey, unsigned scanCode, int isExtended);
void hook_report_language(uint32_t layout);

#endif
