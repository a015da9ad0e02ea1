/* Stand-in for Windows' dwmapi.dll (the desktop window manager), which does not exist off Windows.
   X11 has no DWM frame bounds, so the one call the program makes always fails, and KyForm keeps
   the window's Bounds. Built into libdwmapi.so beside RdpMerkez.exe by RdpMerkez.csproj. */
int DwmGetWindowAttribute(void *hwnd, int attr, void *rect, int size)
{
    (void)hwnd; (void)attr; (void)rect; (void)size;
    return (int)0x80004005; /* E_FAIL */
}
