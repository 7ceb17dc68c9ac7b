/* Stand-in for Win32 user32 MapVirtualKey/PostMessage, used by Press under Mono; no window receives keys here. */

/* Type 0 (virtual key to scan code) for 'A'-'Z' and '0'-'9'; 0 for anything else, as for an unmapped key. */
unsigned MapVirtualKey(unsigned code, unsigned type)
{
    static const unsigned char az[26] = {
        0x1E, 0x30, 0x2E, 0x20, 0x12, 0x21, 0x22, 0x23, 0x17, 0x24, 0x25, 0x26, 0x32,
        0x31, 0x18, 0x19, 0x10, 0x13, 0x1F, 0x14, 0x16, 0x2F, 0x11, 0x2D, 0x15, 0x2C };
    if (type != 0)
        return 0;
    if (code >= 'A' && code <= 'Z')
        return az[code - 'A'];
    if (code >= '1' && code <= '9')
        return code - '1' + 0x02;
    return code == '0' ? 0x0B : 0;
}

/* Nothing receives posted messages here, so the post always fails (FALSE). */
int PostMessage(void *hwnd, unsigned msg, unsigned wparam, unsigned lparam)
{
    (void)hwnd; (void)msg; (void)wparam; (void)lparam;
    return 0;
}
