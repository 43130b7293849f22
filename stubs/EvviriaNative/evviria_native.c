/*
 * Stand-in for the PDF engine that Evviria.dll wraps (its FSCRT_* / FSPDF_* C interface), which
 * is not available. Only the functions that the wrapper calls are here. Each hands the work on to
 * PDFium (libpdfium.so of the bblanchon.PDFium.Linux package, loaded with dlopen from the x64/ or
 * arm64/ folder beside this library, or from beside it) where PDFium does that work, and answers
 * the engine's "unsupported" code (-16) where it does not (signing, verifying, signature strings
 * other than SubFilter and Reason). Engine handles are PDFium handles where PDFium has the object
 * (document, page, text page, search, web links, font, bitmap, signature) and small blocks of this
 * library where it has none (text selection, renderer, render context, attachment list, file).
 * Return codes are the engine's: 0 success, -1 error, -5 out of memory, -8 file, -9 parameter,
 * -14 not found, -16 unsupported, -3 invalid module.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define EXPORT __attribute__((visibility("default")))

enum { OK = 0, E_ERROR = -1, E_MODULE = -3, E_MEMORY = -5, E_FILE = -8, E_PARAM = -9,
       E_NOTFOUND = -14, E_UNSUPPORTED = -16 };

/* ---- PDFium, resolved at run time ---- */
typedef void *HDOC, *HPAGE, *HTEXT, *HFIND, *HLINK, *HFONT, *HBMP, *HSIG, *HATT;
typedef struct { float a, b, c, d, e, f; } PD_MATRIX;
typedef struct { float left, top, right, bottom; } PD_RECTF;

#define PDFIUM_FUNCS(X) \
    X(void, FPDF_InitLibrary, (void)) \
    X(void, FPDF_DestroyLibrary, (void)) \
    X(void, FPDF_CloseDocument, (HDOC)) \
    X(HDOC, FPDF_CreateNewDocument, (void)) \
    X(int, FPDF_GetPageCount, (HDOC)) \
    X(HPAGE, FPDF_LoadPage, (HDOC, int)) \
    X(void, FPDF_ClosePage, (HPAGE)) \
    X(void, FPDFText_ClosePage, (HTEXT)) \
    X(void, FPDFText_FindClose, (HFIND)) \
    X(void, FPDFLink_CloseWebLinks, (HLINK)) \
    X(HFONT, FPDFText_LoadStandardFont, (HDOC, const char *)) \
    X(void, FPDFFont_Close, (HFONT)) \
    X(HBMP, FPDFBitmap_CreateEx, (int, int, int, void *, int)) \
    X(int, FPDFBitmap_FillRect, (HBMP, int, int, int, int, unsigned long)) \
    X(void, FPDFBitmap_Destroy, (HBMP)) \
    X(void, FPDF_RenderPageBitmapWithMatrix, (HBMP, HPAGE, const PD_MATRIX *, const PD_RECTF *, int)) \
    X(unsigned long, FPDFSignatureObj_GetSubFilter, (HSIG, char *, unsigned long)) \
    X(unsigned long, FPDFSignatureObj_GetReason, (HSIG, void *, unsigned long)) \
    X(HATT, FPDFDoc_AddAttachment, (HDOC, const unsigned short *)) \
    X(int, FPDFAttachment_SetFile, (HATT, HDOC, const void *, unsigned long)) \
    X(HDOC, FPDF_LoadDocument, (const char *, const char *)) \
    X(unsigned long, FPDF_GetLastError, (void)) \
    X(HTEXT, FPDFText_LoadPage, (HPAGE)) \
    X(HFIND, FPDFText_FindStart, (HTEXT, const unsigned short *, unsigned long, int)) \
    X(HLINK, FPDFLink_LoadWebLinks, (HTEXT)) \
    X(HSIG, FPDF_GetSignatureObject, (HDOC, int)) \
    X(float, FPDF_GetPageHeightF, (HPAGE))

#define DECLARE(ret, name, args) static ret (*p_##name) args;
PDFIUM_FUNCS(DECLARE)

static void *g_pdfium;
static int g_initialized;

/* Loads libpdfium.so (once) from beside this library and starts PDFium (again after a destroy). */
static int ensure(void)
{
    if (!g_pdfium) {
        Dl_info info;
        char path[4096], dir[4096];
        if (!dladdr((void *)&ensure, &info) || !info.dli_fname)
            return E_MODULE;
        snprintf(dir, sizeof dir, "%s", info.dli_fname);
        char *slash = strrchr(dir, '/');
        if (slash) *slash = 0; else strcpy(dir, ".");
#if defined(__aarch64__)
        const char *arch = "arm64";
#elif defined(__x86_64__)
        const char *arch = "x64";
#elif defined(__arm__)
        const char *arch = "arm";
#else
        const char *arch = "x86";
#endif
        snprintf(path, sizeof path, "%s/%s/libpdfium.so", dir, arch);
        g_pdfium = dlopen(path, RTLD_NOW | RTLD_GLOBAL);
        if (!g_pdfium) {
            snprintf(path, sizeof path, "%s/libpdfium.so", dir);
            g_pdfium = dlopen(path, RTLD_NOW | RTLD_GLOBAL);
        }
        if (!g_pdfium) {
            fprintf(stderr, "EvviriaNative: cannot load PDFium: %s\n", dlerror());
            return E_MODULE;
        }
#define RESOLVE(ret, name, args) \
        p_##name = (ret(*) args)dlsym(g_pdfium, #name); \
        if (!p_##name) { fprintf(stderr, "EvviriaNative: PDFium lacks %s\n", #name); return E_MODULE; }
        PDFIUM_FUNCS(RESOLVE)
    }
    if (!g_initialized) {
        p_FPDF_InitLibrary();
        g_initialized = 1;
    }
    return OK;
}
#define ENSURE() do { int e_ = ensure(); if (e_) return e_; } while (0)

/* ---- memory and strings (FSCRT_BSTR: UTF-8 bytes owned by this library) ---- */
typedef struct { char *str; uint32_t len; } FSCRT_BSTR;

EXPORT void FSCRT_Memory_Free(void *p) { free(p); }

EXPORT int FSCRT_BStr_Init(FSCRT_BSTR *s)
{
    if (!s) return E_PARAM;
    s->str = NULL; s->len = 0;
    return OK;
}

EXPORT int FSCRT_BStr_Clear(FSCRT_BSTR *s)
{
    if (!s) return E_PARAM;
    free(s->str);
    s->str = NULL; s->len = 0;
    return OK;
}

EXPORT int FSCRT_BStr_Set(FSCRT_BSTR *s, const char *str, uint32_t len)
{
    if (!s || (!str && len)) return E_PARAM;
    char *copy = malloc(len + 1);
    if (!copy) return E_MEMORY;
    if (len) memcpy(copy, str, len);
    copy[len] = 0;
    free(s->str);
    s->str = copy; s->len = len;
    return OK;
}

/* UTF-16LE (count code units) to UTF-8 into the BSTR. */
EXPORT int FSCRT_UTF8_FromUTF16LE(FSCRT_BSTR *s, const uint16_t *w, uint32_t count)
{
    if (!s || (!w && count)) return E_PARAM;
    char *out = malloc((size_t)count * 3 + 1);
    if (!out) return E_MEMORY;
    uint32_t n = 0;
    for (uint32_t i = 0; i < count; i++) {
        uint32_t c = w[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < count && w[i + 1] >= 0xDC00 && w[i + 1] < 0xE000) {
            c = 0x10000 + ((c - 0xD800) << 10) + (w[i + 1] - 0xDC00);
            i++;
        }
        if (c < 0x80) out[n++] = (char)c;
        else if (c < 0x800) { out[n++] = (char)(0xC0 | c >> 6); out[n++] = (char)(0x80 | (c & 0x3F)); }
        else if (c < 0x10000) { out[n++] = (char)(0xE0 | c >> 12); out[n++] = (char)(0x80 | ((c >> 6) & 0x3F)); out[n++] = (char)(0x80 | (c & 0x3F)); }
        else { out[n++] = (char)(0xF0 | c >> 18); out[n++] = (char)(0x80 | ((c >> 12) & 0x3F)); out[n++] = (char)(0x80 | ((c >> 6) & 0x3F)); out[n++] = (char)(0x80 | (c & 0x3F)); }
    }
    out[n] = 0;
    free(s->str);
    s->str = out; s->len = n;
    return OK;
}

/* UTF-8 to a NUL-ended UTF-16LE copy (BMP and surrogate pairs). */
static uint16_t *utf16_from_utf8(const char *s, uint32_t len)
{
    uint16_t *w = malloc(((size_t)len + 1) * 2 * sizeof(uint16_t));
    if (!w) return NULL;
    size_t n = 0;
    for (uint32_t i = 0; i < len;) {
        unsigned char b = (unsigned char)s[i];
        uint32_t c; int k;
        if (b < 0x80) { c = b; k = 1; }
        else if ((b & 0xE0) == 0xC0) { c = b & 0x1F; k = 2; }
        else if ((b & 0xF0) == 0xE0) { c = b & 0x0F; k = 3; }
        else { c = b & 0x07; k = 4; }
        for (int j = 1; j < k && i + j < len; j++) c = (c << 6) | ((unsigned char)s[i + j] & 0x3F);
        i += k;
        if (c >= 0x10000) { c -= 0x10000; w[n++] = (uint16_t)(0xD800 + (c >> 10)); w[n++] = (uint16_t)(0xDC00 + (c & 0x3FF)); }
        else w[n++] = (uint16_t)c;
    }
    w[n] = 0;
    return w;
}

/* ---- library ---- */
typedef int (*IconReleaseFn)(void *);
typedef int (*IconGetIDFn)(void *, FSCRT_BSTR *, uint32_t *);
typedef struct {
    intptr_t lStructSize; void *clientData; IconReleaseFn Release; IconGetIDFn GetProviderID;
    void *HasIcon, *CanChangeColor, *GetIcon, *SetShadingColor, *GetDisplaySize;
} ICONPROVIDER;

static ICONPROVIDER *g_iconProvider;
static HDOC g_fontDoc; /* scratch document that holds the standard fonts */
static void *g_privateKey, *g_privateData;

EXPORT int FSCRT_PDFModule_Finalize(void) { return g_initialized ? OK : E_MODULE; }

EXPORT void FSCRT_Library_DestroyMgr(void)
{
    if (g_iconProvider && g_iconProvider->Release)
        g_iconProvider->Release(g_iconProvider->clientData);
    g_iconProvider = NULL;
    g_privateKey = g_privateData = NULL;
    if (g_initialized) {
        if (g_fontDoc) p_FPDF_CloseDocument(g_fontDoc);
        g_fontDoc = NULL;
        p_FPDF_DestroyLibrary();
        g_initialized = 0;
    }
}

/* PDFium finds the system's fonts itself once it is started. */
EXPORT int FSCRT_Library_LoadSystemFonts(void) { return ensure(); }

EXPORT int FSCRT_Library_SetPrivateData(void *key, void *data, void *freeData)
{
    (void)freeData; /* the wrapper passes its module key here; the data is its icon provider */
    g_privateKey = key;
    g_privateData = data;
    return OK;
}

/* Takes the provider after asking it for its ID; PDFium draws no icons, so nothing else calls it
 * until the library is destroyed, when its Release is called. */
EXPORT int FSPDF_Annot_SetIconProvider(ICONPROVIDER *provider)
{
    if (!provider || !provider->GetProviderID) return E_PARAM;
    FSCRT_BSTR id = { NULL, 0 };
    uint32_t version = 0;
    int ret = provider->GetProviderID(provider->clientData, &id, &version);
    int named = id.len > 0;
    FSCRT_BStr_Clear(&id);
    if (ret) return ret;
    if (!named) return E_PARAM;
    g_iconProvider = provider;
    return OK;
}

/* ---- document and page ---- */
EXPORT int FSPDF_Doc_Close(HDOC doc)
{
    if (!doc) return E_PARAM;
    ENSURE();
    p_FPDF_CloseDocument(doc);
    return OK;
}

EXPORT int FSPDF_Doc_GetPage(HDOC doc, int index, HPAGE *page)
{
    if (!doc || !page) return E_PARAM;
    ENSURE();
    if (index < 0 || index >= p_FPDF_GetPageCount(doc)) return E_PARAM;
    *page = p_FPDF_LoadPage(doc, index);
    return *page ? OK : E_ERROR;
}

/* PDFium loads a page's annotations with the page. */
EXPORT int FSPDF_Page_LoadAnnots(HPAGE page) { return page ? OK : E_PARAM; }
EXPORT int FSPDF_Page_UnloadAnnots(HPAGE page) { return page ? OK : E_PARAM; }

EXPORT int FSPDF_Page_Clear(HPAGE page)
{
    if (!page) return E_PARAM;
    ENSURE();
    p_FPDF_ClosePage(page);
    return OK;
}

/* ---- text ---- */
typedef struct { HTEXT text; int start, count; } TEXTSELECTION;

EXPORT int FSPDF_TextPage_Release(HTEXT text)
{
    if (!text) return E_PARAM;
    ENSURE();
    p_FPDFText_ClosePage(text);
    return OK;
}

EXPORT int FSPDF_TextLink_Release(HLINK link)
{
    if (!link) return E_PARAM;
    ENSURE();
    p_FPDFLink_CloseWebLinks(link);
    return OK;
}

EXPORT int FSPDF_TextSearch_Release(HFIND search)
{
    if (!search) return E_PARAM;
    ENSURE();
    p_FPDFText_FindClose(search);
    return OK;
}

/* PDFium has no selection object: a selection is a character range of a text page. */
EXPORT int FSPDF_TextPage_SelectByRange(HTEXT text, int start, int count, TEXTSELECTION **selection)
{
    if (!text || !selection || start < 0 || count < -1) return E_PARAM;
    TEXTSELECTION *s = malloc(sizeof *s);
    if (!s) return E_MEMORY;
    s->text = text; s->start = start; s->count = count;
    *selection = s;
    return OK;
}

EXPORT int FSPDF_TextSelection_Release(TEXTSELECTION *selection)
{
    if (!selection) return E_PARAM;
    free(selection);
    return OK;
}

/* ---- fonts (standard fonts live in a scratch document of this library) ---- */
static const char *const k_standardFonts[14] = {
    "Courier", "Courier-Bold", "Courier-BoldOblique", "Courier-Oblique",
    "Helvetica", "Helvetica-Bold", "Helvetica-BoldOblique", "Helvetica-Oblique",
    "Times-Roman", "Times-Bold", "Times-BoldItalic", "Times-Italic", "Symbol", "ZapfDingbats" };

EXPORT int FSCRT_Font_CreateStandard(int id, HFONT *font)
{
    if (id < 0 || id > 13 || !font) return E_PARAM;
    ENSURE();
    if (!g_fontDoc) g_fontDoc = p_FPDF_CreateNewDocument();
    *font = g_fontDoc ? p_FPDFText_LoadStandardFont(g_fontDoc, k_standardFonts[id]) : NULL;
    return *font ? OK : E_ERROR;
}

EXPORT int FSCRT_Font_Release(HFONT font)
{
    if (!font) return E_PARAM;
    ENSURE();
    p_FPDFFont_Close(font);
    return OK;
}

/* ---- files ---- */
typedef int (*FileReleaseFn)(void *);
typedef struct { intptr_t lStructSize; void *clientData; FileReleaseFn Release; void *GetSize, *ReadBlock, *WriteBlock, *Flush; } FILEHANDLER;
typedef struct { char *path; FILEHANDLER *handler; } FSFILE;

EXPORT int FSCRT_File_CreateFromFileName(FSCRT_BSTR *path, uint32_t mode, FSFILE **file)
{
    (void)mode;
    if (!path || !path->str || !file) return E_PARAM;
    FILE *f = fopen(path->str, "rb");
    if (!f) return E_FILE;
    fclose(f);
    FSFILE *h = calloc(1, sizeof *h);
    if (!h || !(h->path = strdup(path->str))) { free(h); return E_MEMORY; }
    *file = h;
    return OK;
}

EXPORT int FSCRT_File_Create(FILEHANDLER *handler, FSFILE **file)
{
    if (!handler || !file) return E_PARAM;
    FSFILE *h = calloc(1, sizeof *h);
    if (!h) return E_MEMORY;
    h->handler = handler;
    *file = h;
    return OK;
}

EXPORT int FSCRT_File_Release(FSFILE *file)
{
    if (!file) return E_PARAM;
    if (file->handler && file->handler->Release)
        file->handler->Release(file->handler->clientData);
    free(file->path);
    free(file);
    return OK;
}

/* ---- loading (the engine's progressive load done at once: no progress is returned) ---- */
EXPORT int FSPDF_Doc_StartLoadWithFlag(FSFILE *file, FSCRT_BSTR *password, uint32_t flag, HDOC *doc, void **progress)
{
    (void)flag;
    if (!file || !doc) return E_PARAM;
    if (!file->path) return E_UNSUPPORTED; /* files on a caller's handler: PDFium reads paths here */
    ENSURE();
    *doc = p_FPDF_LoadDocument(file->path, password && password->str ? password->str : NULL);
    if (progress) *progress = NULL;
    if (*doc) return OK;
    switch (p_FPDF_GetLastError()) {
    case 2: return E_FILE;    /* FPDF_ERR_FILE */
    case 3: return -7;        /* FPDF_ERR_FORMAT */
    case 4: return -6;        /* FPDF_ERR_PASSWORD */
    case 6: return E_UNSUPPORTED;
    default: return E_ERROR;
    }
}

EXPORT int FSPDF_Doc_GetSignature(HDOC doc, int index, HSIG *sig)
{
    if (!doc || !sig || index < 0) return E_PARAM;
    ENSURE();
    *sig = p_FPDF_GetSignatureObject(doc, index);
    return *sig ? OK : E_NOTFOUND;
}

EXPORT int FSPDF_TextPage_LoadWithOption(HPAGE page, int option, HTEXT *text)
{
    (void)option;
    if (!page || !text) return E_PARAM;
    ENSURE();
    *text = p_FPDFText_LoadPage(page);
    return *text ? OK : E_ERROR;
}

/* SearchFlag bits (MatchCase 1, WholeWord 2, Consecutive 4) are PDFium's FPDF_MATCHCASE etc. */
EXPORT int FSPDF_TextPage_StartSearch(HTEXT text, FSCRT_BSTR *pattern, uint32_t flags, int start, HFIND *search)
{
    if (!text || !pattern || !pattern->str || !pattern->len || !search) return E_PARAM;
    ENSURE();
    uint16_t *w = utf16_from_utf8(pattern->str, pattern->len);
    if (!w) return E_MEMORY;
    *search = p_FPDFText_FindStart(text, w, flags, start);
    free(w);
    return *search ? OK : E_ERROR;
}

EXPORT int FSPDF_TextPage_ExtractLinks(HTEXT text, HLINK *link)
{
    if (!text || !link) return E_PARAM;
    ENSURE();
    *link = p_FPDFLink_LoadWebLinks(text);
    return *link ? OK : E_ERROR;
}

/* ---- attachments (a new attachment is added to the PDF when it is inserted) ---- */
typedef struct { HDOC doc; char *name; void *data; long size; } ATTACHMENT;
typedef struct { HDOC doc; ATTACHMENT **items; int count; } ATTACHMENTS;

EXPORT int FSPDF_Doc_LoadAttachments(HDOC doc, ATTACHMENTS **attachments)
{
    if (!doc || !attachments) return E_PARAM;
    ATTACHMENTS *a = calloc(1, sizeof *a);
    if (!a) return E_MEMORY;
    a->doc = doc;
    *attachments = a;
    return OK;
}

static void attachment_free(ATTACHMENT *a) { if (a) { free(a->name); free(a->data); free(a); } }

EXPORT int FSPDF_Attachments_Release(ATTACHMENTS *attachments)
{
    if (!attachments) return E_PARAM;
    for (int i = 0; i < attachments->count; i++) attachment_free(attachments->items[i]);
    free(attachments->items);
    free(attachments);
    return OK;
}

EXPORT int FSPDF_Attachment_Create(HDOC doc, ATTACHMENT **attachment)
{
    if (!doc || !attachment) return E_PARAM;
    ATTACHMENT *a = calloc(1, sizeof *a);
    if (!a) return E_MEMORY;
    a->doc = doc;
    *attachment = a;
    return OK;
}

EXPORT int FSPDF_Attachment_Release(HDOC doc, ATTACHMENT *attachment)
{
    if (!doc || !attachment) return E_PARAM;
    attachment_free(attachment);
    return OK;
}

EXPORT int FSPDF_Attachment_SetFileName(ATTACHMENT *attachment, FSCRT_BSTR *name, int flag)
{
    (void)flag;
    if (!attachment || !name || !name->str || !name->len) return E_PARAM;
    char *copy = strdup(name->str);
    if (!copy) return E_MEMORY;
    free(attachment->name);
    attachment->name = copy;
    return OK;
}

/* Reads the whole file named by a file made with FSCRT_File_CreateFromFileName. */
EXPORT int FSPDF_Attachment_SetFile(ATTACHMENT *attachment, FSFILE *file)
{
    if (!attachment || !file) return E_PARAM;
    if (!file->path) return E_UNSUPPORTED;
    FILE *f = fopen(file->path, "rb");
    if (!f) return E_FILE;
    fseek(f, 0, SEEK_END);
    long size = ftell(f);
    fseek(f, 0, SEEK_SET);
    void *data = malloc(size > 0 ? (size_t)size : 1);
    if (!data) { fclose(f); return E_MEMORY; }
    long got = size > 0 ? (long)fread(data, 1, (size_t)size, f) : 0;
    fclose(f);
    if (got != size) { free(data); return E_FILE; }
    free(attachment->data);
    attachment->data = data;
    attachment->size = size;
    return OK;
}

/* PDFium appends to the document's EmbeddedFiles name tree, which it keeps sorted by name. */
EXPORT int FSPDF_Attachments_InsertAttachment(ATTACHMENTS *attachments, int index, ATTACHMENT *attachment)
{
    if (!attachments || !attachment || index < 0 || index > attachments->count) return E_PARAM;
    if (!attachment->name || !attachment->data) return E_PARAM;
    ENSURE();
    uint16_t *wname = utf16_from_utf8(attachment->name, (uint32_t)strlen(attachment->name));
    if (!wname) return E_MEMORY;
    HATT pdfAttachment = p_FPDFDoc_AddAttachment(attachments->doc, wname);
    free(wname);
    if (!pdfAttachment) return E_ERROR;
    if (!p_FPDFAttachment_SetFile(pdfAttachment, attachments->doc, attachment->data, (unsigned long)attachment->size))
        return E_ERROR;
    ATTACHMENT **items = realloc(attachments->items, sizeof *items * (size_t)(attachments->count + 1));
    if (!items) return E_MEMORY;
    memmove(items + index + 1, items + index, sizeof *items * (size_t)(attachments->count - index));
    items[index] = attachment;
    attachments->items = items;
    attachments->count++;
    return OK;
}

/* ---- rendering ---- */
typedef struct { HBMP bitmap; int width, height; } BITMAP;
typedef struct { BITMAP *bitmap; } RENDERER;
typedef struct { PD_MATRIX matrix; uint32_t flags; } RENDERCONTEXT;

EXPORT int FSCRT_Bitmap_Create(int width, int height, int format, void *buffer, int stride, BITMAP **bitmap)
{
    if (width <= 0 || height <= 0 || !bitmap) return E_PARAM;
    int pdfFormat;
    switch (format) {
    case 5: pdfFormat = 2; break;  /* 24bpp BGR */
    case 6: pdfFormat = 3; break;  /* 32bpp BGRx */
    case 7: pdfFormat = 4; break;  /* 32bpp BGRA */
    default: return E_UNSUPPORTED; /* 565 and 1bpp: PDFium has no such bitmap */
    }
    ENSURE();
    BITMAP *b = malloc(sizeof *b);
    if (!b) return E_MEMORY;
    b->bitmap = p_FPDFBitmap_CreateEx(width, height, pdfFormat, buffer, stride);
    if (!b->bitmap) { free(b); return E_MEMORY; }
    b->width = width; b->height = height;
    *bitmap = b;
    return OK;
}

EXPORT int FSCRT_Bitmap_FillRect(BITMAP *bitmap, uint32_t color, const int *rect)
{
    if (!bitmap) return E_PARAM;
    if (rect) p_FPDFBitmap_FillRect(bitmap->bitmap, rect[0], rect[1], rect[2] - rect[0], rect[3] - rect[1], color);
    else p_FPDFBitmap_FillRect(bitmap->bitmap, 0, 0, bitmap->width, bitmap->height, color);
    return OK;
}

EXPORT int FSCRT_Bitmap_Release(BITMAP *bitmap)
{
    if (!bitmap) return E_PARAM;
    p_FPDFBitmap_Destroy(bitmap->bitmap);
    free(bitmap);
    return OK;
}

EXPORT int FSCRT_Renderer_CreateOnBitmap(BITMAP *bitmap, RENDERER **renderer)
{
    if (!bitmap || !renderer) return E_PARAM;
    RENDERER *r = malloc(sizeof *r);
    if (!r) return E_MEMORY;
    r->bitmap = bitmap;
    *renderer = r;
    return OK;
}

EXPORT int FSCRT_Renderer_Release(RENDERER *renderer)
{
    if (!renderer) return E_PARAM;
    free(renderer);
    return OK;
}

EXPORT int FSPDF_RenderContext_Create(RENDERCONTEXT **context)
{
    if (!context) return E_PARAM;
    RENDERCONTEXT *c = calloc(1, sizeof *c);
    if (!c) return E_MEMORY;
    c->matrix.a = c->matrix.d = 1;
    *context = c;
    return OK;
}

EXPORT int FSPDF_RenderContext_Release(RENDERCONTEXT *context)
{
    if (!context) return E_PARAM;
    free(context);
    return OK;
}

EXPORT int FSPDF_RenderContext_SetMatrix(RENDERCONTEXT *context, const PD_MATRIX *matrix)
{
    if (!context || !matrix) return E_PARAM;
    context->matrix = *matrix;
    return OK;
}

EXPORT int FSPDF_RenderContext_SetFlags(RENDERCONTEXT *context, uint32_t flags)
{
    if (!context) return E_PARAM;
    context->flags = flags;
    return OK;
}

/* The engine's RenderFlags bits to PDFium's FPDF_* render flags. */
static int pdfium_flags(uint32_t flags)
{
    int f = 0;
    if (flags & 64) f |= 0x01;      /* Annot -> FPDF_ANNOT */
    if (flags & 1) f |= 0x02;       /* LCDText -> FPDF_LCD_TEXT */
    if (flags & 16) f |= 0x04;      /* NoNativeText -> FPDF_NO_NATIVETEXT */
    if (flags & 8) f |= 0x08;       /* GrayScale -> FPDF_GRAYSCALE */
    if (flags & 1024) f |= 0x200;   /* LimitedImageCache -> FPDF_RENDER_LIMITEDIMAGECACHE */
    return f;
}

/* Renders the whole page at once (PDFium's call is not progressive): no progress is returned.
 * The engine's matrix maps PDF user space (y up) to the device; PDFium first flips y about the
 * page height itself, so the matrix handed on is the engine's one after that flip. */
EXPORT int FSPDF_RenderContext_StartPage(RENDERCONTEXT *context, RENDERER *renderer, HPAGE page, int flag, void **progress)
{
    (void)flag;
    if (!context || !renderer || !page || !progress) return E_PARAM;
    ENSURE();
    PD_RECTF clip = { 0, 0, (float)renderer->bitmap->width, (float)renderer->bitmap->height };
    const PD_MATRIX *m = &context->matrix;
    float h = p_FPDF_GetPageHeightF(page);
    PD_MATRIX flipped = { m->a, m->b, -m->c, -m->d, m->c * h + m->e, m->d * h + m->f };
    p_FPDF_RenderPageBitmapWithMatrix(renderer->bitmap->bitmap, page, &flipped, &clip, pdfium_flags(context->flags));
    *progress = NULL;
    return OK;
}

EXPORT int FSCRT_Progress_Continue(void *progress, void *pause) { (void)pause; return progress ? 2 : E_PARAM; }
EXPORT int FSCRT_Progress_Release(void *progress) { return progress ? OK : E_PARAM; }

/* ---- signatures: PDFium reads SubFilter and Reason; it cannot sign, verify or write ---- */
static int bstr_take(FSCRT_BSTR *out, char *utf8, uint32_t len)
{
    int ret = FSCRT_BStr_Set(out, utf8, len);
    return ret;
}

EXPORT int FSPDF_Signature_GetSubFilter(HSIG sig, FSCRT_BSTR *out)
{
    if (!sig || !out) return E_PARAM;
    ENSURE();
    unsigned long n = p_FPDFSignatureObj_GetSubFilter(sig, NULL, 0);
    if (!n) return E_NOTFOUND;
    char *buf = malloc(n);
    if (!buf) return E_MEMORY;
    p_FPDFSignatureObj_GetSubFilter(sig, buf, n);
    int ret = bstr_take(out, buf, (uint32_t)strlen(buf));
    free(buf);
    return ret;
}

EXPORT int FSPDF_Signature_GetReason(HSIG sig, FSCRT_BSTR *out)
{
    if (!sig || !out) return E_PARAM;
    ENSURE();
    unsigned long n = p_FPDFSignatureObj_GetReason(sig, NULL, 0);
    if (!n) return E_NOTFOUND;
    uint16_t *buf = malloc(n);
    if (!buf) return E_MEMORY;
    p_FPDFSignatureObj_GetReason(sig, buf, n);
    int ret = FSCRT_UTF8_FromUTF16LE(out, buf, (uint32_t)(n / 2 - 1));
    free(buf);
    return ret;
}

#define SIG_STRING_UNSUPPORTED(name) \
    EXPORT int name(HSIG sig, FSCRT_BSTR *s) { return (!sig || !s) ? E_PARAM : E_UNSUPPORTED; }
SIG_STRING_UNSUPPORTED(FSPDF_Signature_GetFilter)
SIG_STRING_UNSUPPORTED(FSPDF_Signature_GetSigner)
SIG_STRING_UNSUPPORTED(FSPDF_Signature_GetLocation)
SIG_STRING_UNSUPPORTED(FSPDF_Signature_GetContactInfo)
SIG_STRING_UNSUPPORTED(FSPDF_Signature_GetDistinguishedName)
SIG_STRING_UNSUPPORTED(FSPDF_Signature_GetText)
SIG_STRING_UNSUPPORTED(FSPDF_Signature_SetFilter)
SIG_STRING_UNSUPPORTED(FSPDF_Signature_SetSubFilter)
SIG_STRING_UNSUPPORTED(FSPDF_Signature_SetSigner)
SIG_STRING_UNSUPPORTED(FSPDF_Signature_SetLocation)
SIG_STRING_UNSUPPORTED(FSPDF_Signature_SetReason)
SIG_STRING_UNSUPPORTED(FSPDF_Signature_SetContactInfo)
SIG_STRING_UNSUPPORTED(FSPDF_Signature_SetDistinguishedName)
SIG_STRING_UNSUPPORTED(FSPDF_Signature_SetText)

EXPORT int FSPDF_Signature_SetFlags(HSIG sig, uint32_t flags) { (void)flags; return sig ? E_UNSUPPORTED : E_PARAM; }
EXPORT int FSPDF_Signature_ClearData(HSIG sig) { return sig ? E_UNSUPPORTED : E_PARAM; }
EXPORT int FSPDF_Signature_InitValue(HSIG sig) { return sig ? E_UNSUPPORTED : E_PARAM; }
EXPORT int FSPDF_Signature_StartSign(HSIG sig, FSFILE *file, void **progress)
{
    (void)file; (void)progress;
    return sig ? E_UNSUPPORTED : E_PARAM;
}
EXPORT int FSPDF_Signature_StartVerify(HSIG sig, void **progress)
{
    (void)progress;
    return sig ? E_UNSUPPORTED : E_PARAM;
}
