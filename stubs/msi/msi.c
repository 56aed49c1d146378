/* Stand-in for Windows Installer (msi.dll): the functions MsiWrapper imports, so that the updater's
   install runs here. An install opens the package (an OLE compound file, as every .msi and .msp is),
   reports its progress to the external UI handler as Windows Installer does, and logs to the log file.
   One install at a time: a second one meanwhile gets ERROR_INSTALL_ALREADY_RUNNING.
   Built as libmsi.so, which Mono loads for DllImport("msi.dll"). */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef uint16_t WCHAR;
typedef int (*UIHandlerRecord)(void *context, uint32_t type, uintptr_t record);

#define ERROR_SUCCESS 0
#define ERROR_INSTALL_USEREXIT 1602
#define ERROR_INSTALL_ALREADY_RUNNING 1618
#define ERROR_INSTALL_PACKAGE_OPEN_FAILED 1619
#define ERROR_INSTALL_PACKAGE_INVALID 1620
#define ERROR_MORE_DATA 234
#define IDCANCEL 2
#define INSTALLMESSAGE_ACTIONSTART 0x08000000u
#define INSTALLMESSAGE_ACTIONDATA 0x09000000u
#define INSTALLMESSAGE_PROGRESS 0x0A000000u
#define INSTALLMESSAGE_INITIALIZE 0x0C000000u
#define INSTALLMESSAGE_TERMINATE 0x0D000000u
#define STEPS 10

static UIHandlerRecord handler;
static uint32_t handler_filter;
static void *handler_context;
static char log_path[1024];
static volatile int installing;
static char record[256]; /* the record of the message being reported; its handle is 1 */

static void narrow(const WCHAR *in, char *out, size_t size)
{
    size_t i = 0;
    for (; in && in[i] && i + 1 < size; i++)
        out[i] = in[i] < 128 ? (char)in[i] : '?';
    out[i] = 0;
}

static void write_log(const char *what, const char *path, unsigned result)
{
    FILE *log;
    if (log_path[0] && (log = fopen(log_path, "a")) != NULL) {
        fprintf(log, "MSI (stand-in): %s %s: %u\n", what, path, result);
        fclose(log);
    }
}

/* Sends one message to the external UI handler; returns its answer (0 when no handler takes it). */
static int report(uint32_t type, const char *text)
{
    if (!handler || !(handler_filter & (1u << (type >> 24))))
        return 0;
    snprintf(record, sizeof record, "%s", text);
    return handler(handler_context, type, 1);
}

static unsigned run(const WCHAR *package, const char *what)
{
    static const unsigned char signature[8] = { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 };
    unsigned char header[8];
    char path[1024], text[64];
    unsigned result = ERROR_SUCCESS;
    FILE *file;
    int step;

    if (__sync_lock_test_and_set(&installing, 1))
        return ERROR_INSTALL_ALREADY_RUNNING;
    narrow(package, path, sizeof path);
    if ((file = fopen(path, "rb")) == NULL) {
        result = ERROR_INSTALL_PACKAGE_OPEN_FAILED;
    } else {
        if (fread(header, 1, 8, file) != 8 || memcmp(header, signature, 8) != 0)
            result = ERROR_INSTALL_PACKAGE_INVALID;
        fclose(file);
    }
    if (result == ERROR_SUCCESS) {
        report(INSTALLMESSAGE_INITIALIZE, "");
        report(INSTALLMESSAGE_PROGRESS, "1: 0 2: 100 3: 0 4: 0");
        report(INSTALLMESSAGE_PROGRESS, "1: 1 2: 10 3: 1");
        for (step = 0; step < STEPS && result == ERROR_SUCCESS; step++) {
            snprintf(text, sizeof text, "1: %d", step);
            if (report(INSTALLMESSAGE_ACTIONSTART, "1: InstallFiles") == IDCANCEL
                || report(INSTALLMESSAGE_ACTIONDATA, text) == IDCANCEL)
                result = ERROR_INSTALL_USEREXIT;
        }
        report(INSTALLMESSAGE_TERMINATE, "");
    }
    write_log(what, path, result);
    __sync_lock_release(&installing);
    return result;
}

unsigned MsiInstallProductW(const WCHAR *packagePath, const WCHAR *commandLine)
{
    (void)commandLine;
    return run(packagePath, "InstallProduct");
}

unsigned MsiApplyPatchW(const WCHAR *patchPackage, const WCHAR *installPackage, unsigned installType, const WCHAR *commandLine)
{
    (void)installPackage; (void)installType; (void)commandLine;
    return run(patchPackage, "ApplyPatch");
}

unsigned MsiEnableLogW(unsigned logMode, const WCHAR *logFile, unsigned logAttributes)
{
    (void)logAttributes;
    if (logMode == 0 || logFile == NULL)
        log_path[0] = 0;
    else
        narrow(logFile, log_path, sizeof log_path);
    return ERROR_SUCCESS;
}

unsigned MsiSetInternalUI(unsigned uiLevel, void **window)
{
    (void)window;
    return uiLevel;
}

void *MsiSetExternalUI(void *uiHandler, unsigned messageFilter, void *context)
{
    (void)uiHandler; (void)messageFilter; (void)context;
    return NULL;
}

void *MsiSetExternalUIRecord(UIHandlerRecord uiHandler, unsigned messageFilter, void *context, void **previous)
{
    if (previous)
        *previous = (void *)handler;
    handler = uiHandler;
    handler_filter = messageFilter;
    handler_context = context;
    return NULL;
}

/* Field n of the current record ("1: a 2: b ..."). */
int MsiRecordGetInteger(uintptr_t record_handle, unsigned field)
{
    char key[8];
    const char *at;
    (void)record_handle;
    snprintf(key, sizeof key, "%u: ", field);
    at = strstr(record, key);
    return at ? atoi(at + strlen(key)) : (int)0x80000000u;
}

unsigned MsiFormatRecordW(uintptr_t install, uintptr_t record_handle, WCHAR *buffer, unsigned *length)
{
    size_t i, n = strlen(record);
    (void)install; (void)record_handle;
    if (n + 1 > *length) {
        *length = (unsigned)n;
        return ERROR_MORE_DATA;
    }
    for (i = 0; i <= n; i++)
        buffer[i] = (WCHAR)(unsigned char)record[i];
    *length = (unsigned)n;
    return ERROR_SUCCESS;
}
