/* UTF-16 <-> UTF-8 for the Windows-host stand-ins of this folder: the Unicode (W) entry points
 * take UTF-16 strings, this machine's account databases and files hold UTF-8. */
#include <stddef.h>
#include <stdint.h>

/* Writes text (NULL reads as empty) as UTF-8 into out, at most size bytes with the terminator. */
static inline void to_utf8(const uint16_t *text, char *out, size_t size)
{
    size_t at = 0;
    for (; text && *text; text++) {
        uint32_t c = *text;
        if (c >= 0xD800 && c < 0xDC00 && text[1] >= 0xDC00 && text[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++text - 0xDC00);
        int extra = c < 0x80 ? 0 : c < 0x800 ? 1 : c < 0x10000 ? 2 : 3;
        if (at + extra + 2 > size)
            break;
        out[at++] = extra ? (char)((0xF00 >> (extra + 1)) | (c >> (6 * extra))) : (char)c;
        for (int shift = 6 * (extra - 1); shift >= 0; shift -= 6)
            out[at++] = (char)(0x80 | ((c >> shift) & 0x3F));
    }
    out[at] = 0;
}

/* Appends UTF-8 text to the UTF-16 buffer out of size units at position at; returns the new
 * position, which leaves room for a terminator. */
static inline size_t append_utf16(uint16_t *out, size_t size, size_t at, const char *text)
{
    const unsigned char *p = (const unsigned char *)text;
    while (*p) {
        uint32_t c = *p++;
        int extra = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (extra)
            c &= 0x3F >> extra;
        for (; extra && (*p & 0xC0) == 0x80; extra--)
            c = (c << 6) | (*p++ & 0x3F);
        if (at + (c >= 0x10000) + 2 > size)
            break;
        if (c >= 0x10000) {
            out[at++] = (uint16_t)(0xD800 + ((c - 0x10000) >> 10));
            c = 0xDC00 + ((c - 0x10000) & 0x3FF);
        }
        out[at++] = (uint16_t)c;
    }
    return at;
}
