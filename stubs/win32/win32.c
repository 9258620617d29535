/*
 * Stand-in for the Windows system libraries (user32, kernel32, gdi32, shell32) on this machine.
 * It exports each function that the project declares with DllImport, with plain results: there are
 * no native windows, hooks, GDI objects or shell items here, so a call reports what Windows reports
 * when it has nothing to act on (no hook installed, 0 for a message, FALSE/0/NULL for a failure,
 * E_NOTIMPL for a shell item). GetCurrentThreadId gives the real thread id.
 * The <Assembly>.dll.config files beside the assemblies map the DLL names to libwin32.so.
 */
#define _GNU_SOURCE
#include <stdint.h>
#include <unistd.h>
#include <sys/syscall.h>

typedef int BOOL;
typedef intptr_t HANDLE;
typedef int32_t HRESULT;

#define FALSE 0
#define CLR_INVALID 0xFFFFFFFFu
#define E_NOTIMPL ((HRESULT)0x80004001u)

/* kernel32 */
uint32_t GetCurrentThreadId(void) { return (uint32_t)syscall(SYS_gettid); }

/* user32: hooks */
HANDLE SetWindowsHookEx(int idHook, void *lpfn, HANDLE hMod, uint32_t dwThreadId) { return 0; }
BOOL UnhookWindowsHookEx(HANDLE hhk) { return FALSE; }
HANDLE CallNextHookEx(HANDLE hhk, int nCode, HANDLE wParam, HANDLE lParam) { return 0; }

/* user32: windows and messages */
HANDLE SendMessage(HANDLE hWnd, int msg, HANDLE wParam, HANDLE lParam) { return 0; }
BOOL RedrawWindow(HANDLE hWnd, HANDLE lprcUpdate, HANDLE hrgnUpdate, uint32_t flags) { return FALSE; }
HANDLE GetWindow(HANDLE hWnd, uint32_t uCmd) { return 0; }
BOOL SetWindowTextW(HANDLE hWnd, const uint16_t *lpString) { return FALSE; }
HANDLE GetFocus(void) { return 0; }
BOOL IsChild(HANDLE hWndParent, HANDLE hWnd) { return FALSE; }
BOOL HideCaret(HANDLE hWnd) { return FALSE; }
BOOL ShowScrollBar(HANDLE hWnd, int wBar, BOOL bShow) { return FALSE; }
int GetWindowLong(HANDLE hWnd, int nIndex) { return 0; }
int SetWindowLong(HANDLE hWnd, int nIndex, int dwNewLong) { return 0; }
HANDLE SetWindowLongW(HANDLE hWnd, int nIndex, int dwNewLong) { return 0; }
HANDLE SetWindowLongPtrW(HANDLE hWnd, int nIndex, HANDLE dwNewLong) { return 0; }
BOOL SetWindowPos(HANDLE hWnd, HANDLE hWndInsertAfter, int x, int y, int cx, int cy, uint32_t uFlags) { return FALSE; }

/* gdi32 */
HANDLE CreateSolidBrush(int crColor) { return 0; }
BOOL DeleteObject(HANDLE hObject) { return FALSE; }
uint32_t SetTextColor(HANDLE hdc, int crColor) { return CLR_INVALID; }
uint32_t SetBkColor(HANDLE hdc, int crColor) { return CLR_INVALID; }

/* shell32 */
HRESULT SHCreateItemFromParsingName(const uint16_t *pszPath, HANDLE pbc, const void *riid, void **ppv)
{
    if (ppv) *ppv = 0;
    return E_NOTIMPL;
}
