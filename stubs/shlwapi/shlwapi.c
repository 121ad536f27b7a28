/* Stand-in for Windows' shlwapi.dll on Linux: SHCreateStreamOnFileW opens a file (not a folder) for reading
 * and hands back a COM IStream whose Stat reports the file's size. Built into libshlwapi.so,
 * which Mono loads for DllImport("shlwapi.dll"). The IStream methods that nothing calls answer
 * E_NOTIMPL. */
#include <iconv.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

typedef int32_t HRESULT;
#define S_OK ((HRESULT)0)
#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_POINTER ((HRESULT)0x80004003)
#define E_OUTOFMEMORY ((HRESULT)0x8007000E)
#define E_ACCESSDENIED ((HRESULT)0x80070005)
#define STG_E_FILENOTFOUND ((HRESULT)0x80030002)

typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;

/* The STATSTG layout that the managed ComTypes.STATSTG marshals. */
typedef struct {
    uint16_t *pwcsName;
    uint32_t type;
    uint64_t cbSize;
    uint64_t mtime, ctime, atime;
    uint32_t grfMode, grfLocksSupported;
    GUID clsid;
    uint32_t grfStateBits, reserved;
} STATSTG;

typedef struct Stream Stream;
typedef struct {
    HRESULT (*QueryInterface)(Stream *, const GUID *, void **);
    uint32_t (*AddRef)(Stream *);
    uint32_t (*Release)(Stream *);
    HRESULT (*Unused[9])(void);  /* Read, Write, Seek, SetSize, CopyTo, Commit, Revert, LockRegion, UnlockRegion */
    HRESULT (*Stat)(Stream *, STATSTG *, uint32_t);
    HRESULT (*Clone)(void);
} StreamVtbl;

struct Stream { const StreamVtbl *vtbl; uint32_t refs; FILE *file; };

/* IUnknown, ISequentialStream and IStream: {0000000x-0000-0000-C000-000000000046}. */
static int is_stream_iid(const GUID *iid)
{
    static const uint8_t tail[8] = { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 };
    return (iid->d1 == 0x00 || iid->d1 == 0x0c || iid->d1 == 0x0c30a) && iid->d2 == 0 && iid->d3 == 0 && !memcmp(iid->d4, tail, 8);
}

static uint32_t add_ref(Stream *s) { return ++s->refs; }

static uint32_t release(Stream *s)
{
    uint32_t refs = --s->refs;
    if (refs == 0) {
        fclose(s->file);
        free(s);
    }
    return refs;
}

static HRESULT query_interface(Stream *s, const GUID *iid, void **out)
{
    if (!out)
        return E_POINTER;
    if (!is_stream_iid(iid)) {
        *out = NULL;
        return E_NOINTERFACE;
    }
    add_ref(s);
    *out = s;
    return S_OK;
}

static HRESULT not_implemented(void) { return E_NOTIMPL; }

static HRESULT stat_stream(Stream *s, STATSTG *stat, uint32_t flags)
{
    struct stat st;
    (void)flags;
    memset(stat, 0, sizeof *stat);
    if (fstat(fileno(s->file), &st) != 0)
        return E_NOTIMPL;
    stat->type = 2; /* STGTY_STREAM */
    stat->cbSize = (uint64_t)st.st_size;
    return S_OK;
}

static const StreamVtbl stream_vtbl = {
    query_interface, add_ref, release,
    { not_implemented, not_implemented, not_implemented, not_implemented, not_implemented,
      not_implemented, not_implemented, not_implemented, not_implemented },
    stat_stream, not_implemented
};

/* The name arrives as UTF-16; iconv turns it into UTF-8 for fopen. */
HRESULT SHCreateStreamOnFileW(const uint16_t *name, uint32_t mode, Stream **out)
{
    size_t len = 0, in_left, out_left;
    char *path, *in, *o;
    iconv_t utf16;
    struct stat st;
    FILE *file;
    Stream *s;
    (void)mode;
    if (!name || !out)
        return E_POINTER;
    *out = NULL;
    while (name[len])
        len++;
    path = malloc(len * 3 + 1);
    if (!path)
        return E_OUTOFMEMORY;
    in = (char *)name;
    in_left = len * 2;
    o = path;
    out_left = len * 3;
    utf16 = iconv_open("UTF-8", "UTF-16LE");
    iconv(utf16, &in, &in_left, &o, &out_left);
    iconv_close(utf16);
    *o = 0;
    file = fopen(path, "rb");
    free(path);
    if (!file)
        return STG_E_FILENOTFOUND;
    if (fstat(fileno(file), &st) != 0 || S_ISDIR(st.st_mode)) {
        fclose(file);
        return E_ACCESSDENIED;
    }
    s = malloc(sizeof *s);
    if (!s) {
        fclose(file);
        return E_OUTOFMEMORY;
    }
    s->vtbl = &stream_vtbl;
    s->refs = 1;
    s->file = file;
    *out = s;
    return S_OK;
}
