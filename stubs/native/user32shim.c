/*
 * Stand-in for the user32.dll and imm32.dll calls of the project under Mono on Linux.
 * The system caret is kept as state (created/shown, position, size, blink time) so that
 * GetCaretPos returns what SetCaretPos stored; the text area paints it through WinForms.
 * Window messages, window lookups and key states have no X11 counterpart here: SendMessage
 * and PostMessage deliver nothing (callers that need the effect go through WinForms), the
 * window functions find no window, GetKeyState reports keys as up, and there is no IME window.
 */
#include <stdint.h>

typedef struct { int32_t x, y; } POINT;

static void *caret_hwnd;
static int caret_created, caret_shown, caret_w, caret_h;
static POINT caret_pos;
static unsigned int caret_blink = 530;

int CreateCaret(void *hwnd, int bitmap, int w, int h)
{
	caret_hwnd = hwnd; caret_w = w; caret_h = h;
	caret_created = 1; caret_shown = 0;
	return 1;
}

int DestroyCaret(void)
{
	int was = caret_created;
	caret_created = 0; caret_shown = 0; caret_hwnd = 0;
	return was;
}

int SetCaretPos(int x, int y)
{
	if (!caret_created) return 0;
	caret_pos.x = x; caret_pos.y = y;
	return 1;
}

int GetCaretPos(POINT *p)
{
	if (!caret_created || !p) return 0;
	*p = caret_pos;
	return 1;
}

int ShowCaret(void *hwnd)
{
	if (!caret_created || (hwnd && hwnd != caret_hwnd)) return 0;
	caret_shown = 1;
	return 1;
}

int HideCaret(void *hwnd)
{
	if (!caret_created || (hwnd && hwnd != caret_hwnd)) return 0;
	caret_shown = 0;
	return 1;
}

int SetCaretBlinkTime(unsigned int ms) { caret_blink = ms; return 1; }
unsigned int GetCaretBlinkTime(void) { return caret_blink; }

intptr_t SendMessage(void *hwnd, int msg, intptr_t wparam, intptr_t lparam) { return 0; }
intptr_t SendMessageW(void *hwnd, int msg, intptr_t wparam, intptr_t lparam) { return 0; }
int PostMessage(void *hwnd, int msg, intptr_t wparam, intptr_t lparam) { return 0; }
int PostMessageW(void *hwnd, int msg, intptr_t wparam, intptr_t lparam) { return 0; }
short GetKeyState(int key) { return 0; }
void *FindWindowEx(void *parent, void *after, const void *cls, const void *name) { return 0; }
void *FindWindowExW(void *parent, void *after, const void *cls, const void *name) { return 0; }
void *GetWindow(void *hwnd, unsigned int cmd) { return 0; }
void *GetNextWindow(void *hwnd, unsigned int cmd) { return 0; }
int SetForegroundWindow(void *hwnd) { return 0; }
int SetWindowPos(intptr_t hwnd, intptr_t after, int x, int y, int cx, int cy, int flags) { return 0; }

/* imm32 */
void *ImmGetDefaultIMEWnd(void *hwnd) { return 0; }
