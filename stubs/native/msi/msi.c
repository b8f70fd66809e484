/* Stand-in for Windows Installer (msi.dll): MsiQueryProductState, MsiSetInternalUI, MsiCollectUserInfo.
   Nothing is installed through Windows Installer here: every product reports not installed and no
   product key is taken. */
#include <stddef.h>

#define INSTALLSTATE_UNKNOWN (-1)
#define INSTALLUILEVEL_DEFAULT 1
#define ERROR_UNKNOWN_PRODUCT 1605

static int ui_level = INSTALLUILEVEL_DEFAULT;
static void *ui_window = NULL;

int MsiQueryProductState(const char *product)
{
    (void)product;
    return INSTALLSTATE_UNKNOWN;
}

int MsiSetInternalUI(int level, void **window)
{
    int old = ui_level;
    ui_level = level;
    if (window != NULL) {
        void *w = ui_window;
        ui_window = *window;
        *window = w;
    }
    return old;
}

int MsiCollectUserInfo(const char *product)
{
    (void)product;
    return ERROR_UNKNOWN_PRODUCT;
}
