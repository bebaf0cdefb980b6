/* Stand-in for the Windows console calls that DebugConsole imports from kernel32.dll and
   user32.dll. There is no console window here: the console's text goes to standard output. */
#include <stdint.h>

static intptr_t console;

int AllocConsole(void)
{
    if (console) return 0;
    console = 1;
    return 1;
}

int FreeConsole(void)
{
    int had = console != 0;
    console = 0;
    return had;
}

intptr_t GetConsoleWindow(void)
{
    return console;
}

intptr_t SetWindowPos(intptr_t hWnd, int hWndInsertAfter, int x, int y, int cx, int cy, int wFlags)
{
    return 1;
}
