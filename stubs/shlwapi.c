/* Stand-in for the one function PDF Tools takes from shlwapi.dll, a Windows system DLL.
 * Built as libshlwapi.so beside PdfTools.exe on other systems, where Mono finds it for
 * [DllImport("shlwapi.dll")].
 *
 * StrCmpLogicalW: natural order of two UTF-16 strings. Runs of digits compare by their number
 * value (Doc2 before Doc10); other characters compare ignoring case. Returns <0, 0 or >0. */
#include <stdint.h>

static int es_digito(uint16_t c) { return c >= '0' && c <= '9'; }

/* ASCII and Latin-1 capitals (Á, É, Ñ...) to lower case, whatever the process locale. */
static uint16_t minuscula(uint16_t c)
{
    return (c >= 'A' && c <= 'Z') || (c >= 0xC0 && c <= 0xDE && c != 0xD7) ? c + 0x20 : c;
}

int StrCmpLogicalW(const uint16_t *x, const uint16_t *y)
{
    while (*x && *y) {
        if (es_digito(*x) && es_digito(*y)) {
            const uint16_t *fx, *fy;
            while (*x == '0') x++;
            while (*y == '0') y++;
            for (fx = x; es_digito(*fx); fx++) ;
            for (fy = y; es_digito(*fy); fy++) ;
            /* Without leading zeros, the longer run is the larger number. */
            if (fx - x != fy - y)
                return (fx - x) < (fy - y) ? -1 : 1;
            for (; x < fx; x++, y++)
                if (*x != *y)
                    return *x < *y ? -1 : 1;
            y = fy;
        } else {
            uint16_t cx = minuscula(*x), cy = minuscula(*y);
            if (cx != cy)
                return cx < cy ? -1 : 1;
            x++;
            y++;
        }
    }
    return *x ? 1 : (*y ? -1 : 0);
}
