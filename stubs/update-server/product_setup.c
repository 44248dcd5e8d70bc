/*
 * Stand-in for the product's setup, which is not part of this project: the update host serves
 * it as downloads/product/product_setup.exe, and updater.exe downloads and starts it on Install.
 * It installs nothing: it only says that it is the stand-in setup, then exits.
 * Build it with build.sh beside this file.
 */
#include <windows.h>

int WINAPI WinMain(HINSTANCE instance, HINSTANCE previous, LPSTR commandLine, int show)
{
    (void)instance;
    (void)previous;
    (void)commandLine;
    (void)show;
    MessageBoxA(NULL, "This is the stand-in setup of the update host. Nothing is installed.",
                "Stand-in setup", MB_OK | MB_ICONINFORMATION);
    return 0;
}
