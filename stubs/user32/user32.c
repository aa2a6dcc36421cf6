/*
 * Stand-in for user32.dll's GetAsyncKeyState on Linux: answers Quidic's global key and
 * mouse-button queries from the X server on $DISPLAY (XQueryKeymap for keys, XQueryPointer for
 * buttons). Built as libuser32.so; Mono loads it for "user32.dll" from LD_LIBRARY_PATH.
 */
#include <X11/Xlib.h>
#include <X11/keysym.h>

static Display *display;

/* The X keysyms behind a Windows virtual-key code; the generic Shift, Control and Menu codes
 * report either side. */
static int keysyms(int vk, KeySym *sym)
{
	static const struct { int vk; KeySym sym[2]; } table[] = {
		{ 0x08, { XK_BackSpace } }, { 0x09, { XK_Tab } }, { 0x0D, { XK_Return } },
		{ 0x10, { XK_Shift_L, XK_Shift_R } }, { 0x11, { XK_Control_L, XK_Control_R } },
		{ 0x12, { XK_Alt_L, XK_Alt_R } }, { 0x1B, { XK_Escape } }, { 0x20, { XK_space } },
		{ 0x21, { XK_Prior } }, { 0x22, { XK_Next } }, { 0x23, { XK_End } }, { 0x24, { XK_Home } },
		{ 0x25, { XK_Left } }, { 0x26, { XK_Up } }, { 0x27, { XK_Right } }, { 0x28, { XK_Down } },
		{ 0x2D, { XK_Insert } }, { 0x2E, { XK_Delete } }, { 0x5B, { XK_Super_L } }, { 0x5C, { XK_Super_R } },
		{ 0xA0, { XK_Shift_L } }, { 0xA1, { XK_Shift_R } }, { 0xA2, { XK_Control_L } },
		{ 0xA3, { XK_Control_R } }, { 0xA4, { XK_Alt_L } }, { 0xA5, { XK_Alt_R } },
	};
	unsigned i;

	if (vk >= 'A' && vk <= 'Z') {
		sym[0] = XK_a + (vk - 'A');
		return 1;
	}
	if (vk >= '0' && vk <= '9') {
		sym[0] = XK_0 + (vk - '0');
		return 1;
	}
	if (vk >= 0x70 && vk <= 0x7B) { /* F1 to F12 */
		sym[0] = XK_F1 + (vk - 0x70);
		return 1;
	}
	for (i = 0; i < sizeof(table) / sizeof(table[0]); i++) {
		if (table[i].vk == vk) {
			sym[0] = table[i].sym[0];
			sym[1] = table[i].sym[1];
			return sym[1] ? 2 : 1;
		}
	}
	return 0;
}

short GetAsyncKeyState(int vk)
{
	Window root, child;
	int rootX, rootY, winX, winY, i, n;
	unsigned int mask;
	char keys[32];
	KeySym sym[2] = { 0, 0 };

	if (!display && !(display = XOpenDisplay(NULL)))
		return 0;

	/* Left, right and middle buttons are X's buttons 1, 3 and 2. */
	if (vk == 0x01 || vk == 0x02 || vk == 0x04) {
		XQueryPointer(display, DefaultRootWindow(display), &root, &child, &rootX, &rootY, &winX, &winY, &mask);
		if (mask & (vk == 0x01 ? Button1Mask : vk == 0x02 ? Button3Mask : Button2Mask))
			return (short)0x8000;
		return 0;
	}

	n = keysyms(vk, sym);
	XQueryKeymap(display, keys);
	for (i = 0; i < n; i++) {
		KeyCode code = XKeysymToKeycode(display, sym[i]);
		if (code && (keys[code / 8] & (1 << (code % 8))))
			return (short)0x8000;
	}
	return 0;
}
