/* Stand-in for the three user32.dll calls that VceMessageBox makes, for Mono on Linux, which has no
 * user32.dll. The build puts it as libuser32.so beside the assemblies, where Mono looks for "user32.dll".
 * There is no system menu to grey out, and no non-client metrics to give: Mono's Font.FromLogFont takes
 * only its own LOGFONT, so VceMessageBox measures its caption with the system caption font instead. */

void *GetSystemMenu(void *hwnd, int revert)
{
    return 0;
}

int EnableMenuItem(void *menu, unsigned int item, unsigned int enable)
{
    return -1; /* the menu item does not exist */
}

int SystemParametersInfo(int action, int param, void *metrics, int winini)
{
    return 0; /* not done: the caller falls back to its default */
}
