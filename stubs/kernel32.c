/* Stand-in for kernel32.dll, the Windows console host that Linux lacks: only the three
   calls that Program.cs imports (GetStdHandle, GetConsoleMode, SetConsoleMode).
   fileslisted.csproj builds it into the program's folder as kernel32.dll.so.
   A handle is the file descriptor 0, 1 or 2. As Windows fails them for redirected input,
   the mode calls fail for a handle that is not a terminal; a terminal keeps its mode. */
#include <stdint.h>
#include <unistd.h>

/* Windows-like modes: input (ENABLE_QUICK_EDIT 0x0040 set), output, error. */
static unsigned int modes[3] = { 0x01F7, 0x0003, 0x0003 };

intptr_t GetStdHandle(int nStdHandle)
{
    if (nStdHandle < -12 || nStdHandle > -10)
    {
        return -1; /* INVALID_HANDLE_VALUE */
    }
    return -10 - nStdHandle;
}

static int is_console(intptr_t hConsoleHandle)
{
    return hConsoleHandle >= 0 && hConsoleHandle <= 2 && isatty((int)hConsoleHandle);
}

int GetConsoleMode(intptr_t hConsoleHandle, unsigned int *lpMode)
{
    if (!is_console(hConsoleHandle))
    {
        return 0;
    }
    *lpMode = modes[hConsoleHandle];
    return 1;
}

int SetConsoleMode(intptr_t hConsoleHandle, unsigned int dwMode)
{
    if (!is_console(hConsoleHandle))
    {
        return 0;
    }
    modes[hConsoleHandle] = dwMode;
    return 1;
}
