/*
 * Stand-in for the printer maker's port DLL (Trace.dll) and for Windows'
 * spooler (winspool.Drv), so that FenmeRen's PrintJob runs where neither
 * exists. It is one attached printer: USB finds it under one name, it opens
 * by that name or on ports 0-5 (LPT1, COM1-4, LPT2; anything else fails),
 * the spooler calls succeed, and the bytes it is sent are appended to the
 * file named by FENMEREN_PRINTER_OUT (default: printer.out in the working
 * folder), read at each write. It never answers (RcvBuf receives nothing).
 * Built by FenmeRen/FenmeRen.csproj into stubs/printer/bin/libtrace.so;
 * FenmeRen.dll.config maps both DLL names to it under Mono.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define USB_NAME "USB Label Printer"

/* Appends count bytes to the output file; returns the bytes written. */
static int put(const void *buf, int count)
{
    const char *name = getenv("FENMEREN_PRINTER_OUT");
    FILE *f = fopen(name && *name ? name : "printer.out", "ab");
    int n = 0;
    if (f) {
        if (count > 0)
            n = (int)fwrite(buf, 1, (size_t)count, f);
        fclose(f);
    }
    return n;
}

/* Trace.dll */
int openport(const char *port)
{   /* "0" LPT1, "1".."4" COM1..COM4, "5" LPT2 */
    return port && port[0] >= '0' && port[0] <= '5' && port[1] == '\0';
}
void closeport(void) {}
int setbaudrate(int rate) { return rate > 0; }
int sendbuf(const void *buf, int count) { return put(buf, count); }
int OpenUSB(const char *name) { return name && strcmp(name, USB_NAME) == 0; }
int FindFirstUSB(char *name) { strcpy(name, USB_NAME); return 1; }
int FindNextUSB(char *name) { (void)name; return 0; }
int RcvBuf(char *buf, int count) { (void)buf; (void)count; return 0; }

/* winspool.Drv */
typedef struct { char *pDocName, *pOutputFile, *pDatatype; } DOC_INFO_1A;

int OpenPrinterA(const char *name, void **handle, void *defaults)
{
    (void)defaults;
    *handle = name && *name ? (void *)1 : NULL;
    return *handle != NULL;
}
int ClosePrinter(void *h) { return h != NULL; }
int StartDocPrinterA(void *h, int level, DOC_INFO_1A *doc) { return h && level == 1 && doc; }
int EndDocPrinter(void *h) { return h != NULL; }
int StartPagePrinter(void *h) { return h != NULL; }
int EndPagePrinter(void *h) { return h != NULL; }
int WritePrinter(void *h, const void *buf, int count, int *written)
{
    *written = h ? put(buf, count) : 0;
    return h && *written == count;
}
int EnumPrinters(void *h, void *buf, int count, int *written)
{
    (void)h; (void)buf; (void)count;
    *written = 0;
    return 0;
}
