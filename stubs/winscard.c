/*
 * Stand-in for winscard.dll, the Windows smart-card resource manager, so that the PCSC library's
 * tests and example run on Linux. It follows the declarations of src/WinSCardAPI.cs: int results,
 * 32-bit DWORDs, pointer-sized handles, UTF-16LE strings and multi-strings.
 *
 * Its readers come from the environment variable SCARD_STUB_READERS, read at first use: entries
 * split by ';', each GROUP/NAME, or NAME alone for group SCard$DefaultReaders. Each reader holds a
 * virtual card with one fixed ATR, which speaks T0 and T1 and has 256 bytes of memory that last
 * while the process runs. It answers READ BINARY and UPDATE BINARY.
 */
#include <iconv.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef int32_t LONG;
typedef uint32_t DWORD;
typedef intptr_t HANDLE;
typedef uint16_t WCHAR;

#define SCARD_S_SUCCESS 0
#define ERROR_INVALID_HANDLE 6
#define SCARD_E_INVALID_HANDLE ((LONG)0x80100003)
#define SCARD_E_NO_MEMORY ((LONG)0x80100006)
#define SCARD_E_INSUFFICIENT_BUFFER ((LONG)0x80100008)
#define SCARD_E_UNKNOWN_READER ((LONG)0x80100009)
#define SCARD_E_SHARING_VIOLATION ((LONG)0x8010000B)
#define SCARD_E_PROTO_MISMATCH ((LONG)0x8010000F)
#define SCARD_E_INVALID_VALUE ((LONG)0x80100011)
#define SCARD_E_NOT_TRANSACTED ((LONG)0x80100016)
#define SCARD_E_UNSUPPORTED_FEATURE ((LONG)0x80100022)
#define SCARD_E_NO_READERS_AVAILABLE ((LONG)0x8010002E)

#define SCARD_SHARE_EXCLUSIVE 1
#define SCARD_SHARE_DIRECT 3
#define SCARD_PROTOCOL_UNDEFINED 0
#define SCARD_PROTOCOL_T0 1
#define SCARD_PROTOCOL_T1 2
#define SCARD_PROTOCOL_RAW 0x00010000
#define SCARD_ATTR_CURRENT_PROTOCOL_TYPE 0x00080201
#define SCARD_ATTR_ATR_STRING 0x00090303

#define MAX_READERS 32
#define MAX_NAME 256
#define MAX_HANDLES 1024
#define MAX_ATTRS 32
#define MEMORY_SIZE 256

typedef struct
{
    DWORD dwProtocol;
    DWORD cbPciLength;
} SCARD_IO_REQUEST;

const SCARD_IO_REQUEST g_rgSCardT0Pci = { SCARD_PROTOCOL_T0, sizeof(SCARD_IO_REQUEST) };
const SCARD_IO_REQUEST g_rgSCardT1Pci = { SCARD_PROTOCOL_T1, sizeof(SCARD_IO_REQUEST) };
const SCARD_IO_REQUEST g_rgSCardRawPci = { SCARD_PROTOCOL_RAW, sizeof(SCARD_IO_REQUEST) };

/* T0 = 80: TD1 follows; TD1 = 80: T=0, TD2 follows; TD2 = 01: T=1; then the check byte. */
static const unsigned char atr[] = { 0x3B, 0x80, 0x80, 0x01, 0x01 };

struct attr
{
    DWORD id;
    DWORD length;
    unsigned char *value;
};

struct reader
{
    WCHAR name[MAX_NAME];
    WCHAR group[MAX_NAME];
    unsigned char memory[MEMORY_SIZE];
    struct attr attrs[MAX_ATTRS];
    int attrCount;
    HANDLE transaction;
};

enum kind { FREE, CONTEXT, CARD };

struct handle
{
    HANDLE value;
    enum kind kind;
    int reader;
    DWORD shareMode;
    DWORD protocol;
};

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int loaded;
static struct reader readers[MAX_READERS];
static int readerCount;
static struct handle handles[MAX_HANDLES];
static HANDLE nextHandle = 0x1000;

/* Converts UTF-8 to a zero-closed UTF-16LE string of at most MAX_NAME characters. */
static void to_utf16(const char *text, size_t length, WCHAR *out)
{
    iconv_t cd = iconv_open("UTF-16LE", "UTF-8");
    char *in = (char *)text, *o = (char *)out;
    size_t outLeft = (MAX_NAME - 1) * sizeof(WCHAR);
    iconv(cd, &in, &length, &o, &outLeft);
    iconv_close(cd);
    memset(o, 0, sizeof(WCHAR));
}

static size_t wlen(const WCHAR *s)
{
    size_t n = 0;
    while (s[n] != 0)
    {
        n++;
    }
    return n;
}

static int wequal(const WCHAR *a, const WCHAR *b)
{
    size_t n = wlen(a);
    return n == wlen(b) && memcmp(a, b, n * sizeof(WCHAR)) == 0;
}

/* Takes the lock, reading SCARD_STUB_READERS the first time. */
static void enter(void)
{
    pthread_mutex_lock(&lock);
    if (loaded)
    {
        return;
    }
    loaded = 1;
    const char *entry = getenv("SCARD_STUB_READERS");
    while (entry != NULL && *entry != 0 && readerCount < MAX_READERS)
    {
        const char *end = strchr(entry, ';');
        size_t length = end ? (size_t)(end - entry) : strlen(entry);
        const char *slash = memchr(entry, '/', length);
        if (length > 0)
        {
            struct reader *r = &readers[readerCount++];
            if (slash != NULL)
            {
                to_utf16(entry, slash - entry, r->group);
                to_utf16(slash + 1, length - (slash - entry) - 1, r->name);
            }
            else
            {
                to_utf16("SCard$DefaultReaders", 20, r->group);
                to_utf16(entry, length, r->name);
            }
        }
        entry = end ? end + 1 : NULL;
    }
}

static LONG leave(LONG result)
{
    pthread_mutex_unlock(&lock);
    return result;
}

static struct handle *find(HANDLE value, enum kind kind)
{
    for (int i = 0; i < MAX_HANDLES; i++)
    {
        if (handles[i].kind == kind && handles[i].value == value)
        {
            return &handles[i];
        }
    }
    return NULL;
}

static struct handle *add(enum kind kind)
{
    struct handle *h = find(0, FREE);
    if (h != NULL)
    {
        h->value = nextHandle++;
        h->kind = kind;
    }
    return h;
}

/* Writes a multi-string of count strings, or only its length when out is NULL. */
static LONG put_multistring(const WCHAR **strings, int count, unsigned char *out, int32_t *pcch)
{
    int32_t length = 1;
    for (int i = 0; i < count; i++)
    {
        length += (int32_t)wlen(strings[i]) + 1;
    }
    if (out != NULL)
    {
        if (*pcch < length)
        {
            return SCARD_E_INSUFFICIENT_BUFFER;
        }
        for (int i = 0; i < count; i++)
        {
            size_t n = (wlen(strings[i]) + 1) * sizeof(WCHAR);
            memcpy(out, strings[i], n);
            out += n;
        }
        memset(out, 0, sizeof(WCHAR));
    }
    *pcch = length;
    return SCARD_S_SUCCESS;
}

/* Checks the sharing rules for a connection to reader r by all handles but self, and chooses the
   active protocol. */
static LONG open_card(int r, DWORD shareMode, DWORD preferred, struct handle *self, DWORD *protocol)
{
    if (shareMode < SCARD_SHARE_EXCLUSIVE || shareMode > SCARD_SHARE_DIRECT)
    {
        return SCARD_E_INVALID_VALUE;
    }
    for (int i = 0; i < MAX_HANDLES; i++)
    {
        struct handle *h = &handles[i];
        if (h != self && h->kind == CARD && h->reader == r
            && (shareMode == SCARD_SHARE_EXCLUSIVE || h->shareMode == SCARD_SHARE_EXCLUSIVE))
        {
            return SCARD_E_SHARING_VIOLATION;
        }
    }
    if (preferred & SCARD_PROTOCOL_T1)
    {
        *protocol = SCARD_PROTOCOL_T1;
    }
    else if (preferred & SCARD_PROTOCOL_T0)
    {
        *protocol = SCARD_PROTOCOL_T0;
    }
    else if (preferred & SCARD_PROTOCOL_RAW)
    {
        *protocol = SCARD_PROTOCOL_RAW;
    }
    else if (shareMode == SCARD_SHARE_DIRECT)
    {
        *protocol = SCARD_PROTOCOL_UNDEFINED;
    }
    else
    {
        return SCARD_E_PROTO_MISMATCH;
    }
    return SCARD_S_SUCCESS;
}

/* Finds the open card handle, and checks the disposition where the call takes one. */
static LONG card(HANDLE hCard, DWORD disposition, struct handle **h)
{
    *h = find(hCard, CARD);
    if (*h == NULL)
    {
        return SCARD_E_INVALID_HANDLE;
    }
    return disposition > 3 ? SCARD_E_INVALID_VALUE : SCARD_S_SUCCESS;
}

static void copy_out(const void *value, DWORD length, unsigned char *out, DWORD *pcb)
{
    if (length > 0)
    {
        memcpy(out, value, length);
    }
    *pcb = length;
}

LONG SCardEstablishContext(DWORD dwScope, const void *pvReserved1, const void *pvReserved2,
    HANDLE *phContext)
{
    enter();
    if (dwScope > 2)
    {
        return leave(SCARD_E_INVALID_VALUE);
    }
    struct handle *h = add(CONTEXT);
    if (h == NULL)
    {
        return leave(SCARD_E_NO_MEMORY);
    }
    *phContext = h->value;
    return leave(SCARD_S_SUCCESS);
}

LONG SCardReleaseContext(HANDLE hContext)
{
    enter();
    struct handle *h = find(hContext, CONTEXT);
    if (h == NULL)
    {
        return leave(SCARD_E_INVALID_HANDLE);
    }
    h->kind = FREE;
    h->value = 0;
    return leave(SCARD_S_SUCCESS);
}

LONG SCardIsValidContext(HANDLE hContext)
{
    enter();
    return leave(find(hContext, CONTEXT) ? SCARD_S_SUCCESS : ERROR_INVALID_HANDLE);
}

LONG SCardCancel(HANDLE hContext)
{
    enter();
    return leave(find(hContext, CONTEXT) ? SCARD_S_SUCCESS : SCARD_E_INVALID_HANDLE);
}

LONG SCardListReaders(HANDLE hContext, const unsigned char *mszGroups, unsigned char *mszReaders,
    int32_t *pcchReaders)
{
    enter();
    if (!find(hContext, CONTEXT))
    {
        return leave(SCARD_E_INVALID_HANDLE);
    }
    const WCHAR *names[MAX_READERS];
    int count = 0;
    for (int r = 0; r < readerCount; r++)
    {
        int listed = mszGroups == NULL;
        for (const unsigned char *g = mszGroups; !listed && (g[0] | g[1]) != 0; )
        {
            WCHAR group[MAX_NAME];
            size_t n = 0;
            for (; (g[0] | g[1]) != 0; g += 2)
            {
                if (n < MAX_NAME - 1)
                {
                    group[n++] = (WCHAR)(g[0] | g[1] << 8);
                }
            }
            group[n] = 0;
            g += 2;
            listed = wequal(group, readers[r].group);
        }
        if (listed)
        {
            names[count++] = readers[r].name;
        }
    }
    if (count == 0)
    {
        return leave(SCARD_E_NO_READERS_AVAILABLE);
    }
    return leave(put_multistring(names, count, mszReaders, pcchReaders));
}

LONG SCardListReaderGroups(HANDLE hContext, unsigned char *mszGroups, int32_t *pcchGroups)
{
    enter();
    if (!find(hContext, CONTEXT))
    {
        return leave(SCARD_E_INVALID_HANDLE);
    }
    const WCHAR *groups[MAX_READERS];
    int count = 0;
    for (int r = 0; r < readerCount; r++)
    {
        int seen = 0;
        for (int i = 0; i < count; i++)
        {
            seen |= wequal(groups[i], readers[r].group);
        }
        if (!seen)
        {
            groups[count++] = readers[r].group;
        }
    }
    return leave(put_multistring(groups, count, mszGroups, pcchGroups));
}

LONG SCardConnect(HANDLE hContext, const unsigned char *szReader, DWORD dwShareMode,
    DWORD dwPreferredProtocols, HANDLE *phCard, DWORD *pdwActiveProtocol)
{
    enter();
    if (!find(hContext, CONTEXT))
    {
        return leave(SCARD_E_INVALID_HANDLE);
    }
    WCHAR name[MAX_NAME];
    size_t n = 0;
    for (; (szReader[2 * n] | szReader[2 * n + 1]) != 0 && n < MAX_NAME - 1; n++)
    {
        name[n] = (WCHAR)(szReader[2 * n] | szReader[2 * n + 1] << 8);
    }
    name[n] = 0;
    int r = 0;
    while (r < readerCount && !wequal(name, readers[r].name))
    {
        r++;
    }
    if (r == readerCount)
    {
        return leave(SCARD_E_UNKNOWN_READER);
    }
    DWORD protocol;
    LONG result = open_card(r, dwShareMode, dwPreferredProtocols, NULL, &protocol);
    if (result != SCARD_S_SUCCESS)
    {
        return leave(result);
    }
    struct handle *h = add(CARD);
    if (h == NULL)
    {
        return leave(SCARD_E_NO_MEMORY);
    }
    h->reader = r;
    h->shareMode = dwShareMode;
    h->protocol = protocol;
    *phCard = h->value;
    *pdwActiveProtocol = protocol;
    return leave(SCARD_S_SUCCESS);
}

LONG SCardReconnect(HANDLE hCard, DWORD dwShareMode, DWORD dwPreferredProtocols,
    DWORD dwInitialization, DWORD *pdwActiveProtocol)
{
    enter();
    struct handle *h;
    DWORD protocol;
    LONG result = card(hCard, dwInitialization, &h);
    if (result == SCARD_S_SUCCESS)
    {
        result = open_card(h->reader, dwShareMode, dwPreferredProtocols, h, &protocol);
    }
    if (result == SCARD_S_SUCCESS)
    {
        h->shareMode = dwShareMode;
        h->protocol = protocol;
        *pdwActiveProtocol = protocol;
    }
    return leave(result);
}

LONG SCardDisconnect(HANDLE hCard, DWORD dwDisposition)
{
    enter();
    struct handle *h;
    LONG result = card(hCard, dwDisposition, &h);
    if (result == SCARD_S_SUCCESS)
    {
        if (readers[h->reader].transaction == hCard)
        {
            readers[h->reader].transaction = 0;
        }
        h->kind = FREE;
        h->value = 0;
    }
    return leave(result);
}

LONG SCardBeginTransaction(HANDLE hCard)
{
    enter();
    struct handle *h;
    LONG result = card(hCard, 0, &h);
    if (result == SCARD_S_SUCCESS)
    {
        struct reader *r = &readers[h->reader];
        if (r->transaction != 0 && r->transaction != hCard)
        {
            return leave(SCARD_E_SHARING_VIOLATION);
        }
        r->transaction = hCard;
    }
    return leave(result);
}

LONG SCardEndTransaction(HANDLE hCard, DWORD dwDisposition)
{
    enter();
    struct handle *h;
    LONG result = card(hCard, dwDisposition, &h);
    if (result == SCARD_S_SUCCESS)
    {
        struct reader *r = &readers[h->reader];
        if (r->transaction != hCard)
        {
            return leave(SCARD_E_NOT_TRANSACTED);
        }
        r->transaction = 0;
    }
    return leave(result);
}

LONG SCardTransmit(HANDLE hCard, const SCARD_IO_REQUEST *pioSendPci,
    const unsigned char *pbSendBuffer, DWORD cbSendLength, SCARD_IO_REQUEST *pioRecvPci,
    unsigned char *pbRecvBuffer, DWORD *pcbRecvLength)
{
    enter();
    struct handle *h;
    LONG result = card(hCard, 0, &h);
    if (result != SCARD_S_SUCCESS)
    {
        return leave(result);
    }
    const SCARD_IO_REQUEST *pci = h->protocol == SCARD_PROTOCOL_T0 ? &g_rgSCardT0Pci
        : h->protocol == SCARD_PROTOCOL_T1 ? &g_rgSCardT1Pci
        : h->protocol == SCARD_PROTOCOL_RAW ? &g_rgSCardRawPci : NULL;
    if (pci == NULL || pioSendPci != pci)
    {
        return leave(SCARD_E_PROTO_MISMATCH);
    }

    unsigned char *memory = readers[h->reader].memory;
    unsigned char reply[MEMORY_SIZE + 2];
    DWORD length = 0;
    unsigned int sw = 0x9000;
    if (cbSendLength < 4)
    {
        sw = 0x6700;
    }
    else
    {
        unsigned int offset = pbSendBuffer[2] << 8 | pbSendBuffer[3];
        unsigned int count = cbSendLength > 4 ? pbSendBuffer[4] : 0;
        unsigned int data = cbSendLength > 5 ? cbSendLength - 5 : 0;
        if (pbSendBuffer[1] == 0xB0)
        {
            count = count == 0 ? MEMORY_SIZE : count;
            if (offset + count > MEMORY_SIZE)
            {
                sw = 0x6B00;
            }
            else
            {
                memcpy(reply, memory + offset, count);
                length = count;
            }
        }
        else if (pbSendBuffer[1] == 0xD6)
        {
            if (count > data)
            {
                sw = 0x6700;
            }
            else if (offset + count > MEMORY_SIZE)
            {
                sw = 0x6B00;
            }
            else
            {
                memcpy(memory + offset, pbSendBuffer + 5, count);
            }
        }
        else
        {
            sw = 0x6D00;
        }
    }
    reply[length++] = (unsigned char)(sw >> 8);
    reply[length++] = (unsigned char)sw;
    if (length > *pcbRecvLength)
    {
        *pcbRecvLength = length;
        return leave(SCARD_E_INSUFFICIENT_BUFFER);
    }
    copy_out(reply, length, pbRecvBuffer, pcbRecvLength);
    return leave(SCARD_S_SUCCESS);
}

LONG SCardControl(HANDLE hCard, DWORD dwControlCode, const unsigned char *lpInBuffer,
    DWORD nInBufferSize, unsigned char *lpOutBuffer, DWORD nOutBufferSize, DWORD *lpBytesReturned)
{
    enter();
    struct handle *h;
    LONG result = card(hCard, 0, &h);
    if (result == SCARD_S_SUCCESS)
    {
        if (nInBufferSize > nOutBufferSize)
        {
            return leave(SCARD_E_INSUFFICIENT_BUFFER);
        }
        copy_out(lpInBuffer, nInBufferSize, lpOutBuffer, lpBytesReturned);
    }
    return leave(result);
}

LONG SCardGetAttrib(HANDLE hCard, DWORD dwAttrId, unsigned char *pbAttr, DWORD *pcbAttrLen)
{
    enter();
    struct handle *h;
    LONG result = card(hCard, 0, &h);
    if (result != SCARD_S_SUCCESS)
    {
        return leave(result);
    }
    const void *value = NULL;
    DWORD length = 0;
    int found = 1;
    unsigned char protocol[4] = { h->protocol, h->protocol >> 8, h->protocol >> 16, h->protocol >> 24 };
    struct reader *r = &readers[h->reader];
    if (dwAttrId == SCARD_ATTR_ATR_STRING)
    {
        value = atr;
        length = sizeof atr;
    }
    else if (dwAttrId == SCARD_ATTR_CURRENT_PROTOCOL_TYPE)
    {
        value = protocol;
        length = sizeof protocol;
    }
    else
    {
        found = 0;
        for (int i = 0; i < r->attrCount; i++)
        {
            if (r->attrs[i].id == dwAttrId)
            {
                value = r->attrs[i].value;
                length = r->attrs[i].length;
                found = 1;
            }
        }
    }
    if (!found)
    {
        return leave(SCARD_E_UNSUPPORTED_FEATURE);
    }
    if (length > *pcbAttrLen)
    {
        *pcbAttrLen = length;
        return leave(SCARD_E_INSUFFICIENT_BUFFER);
    }
    copy_out(value, length, pbAttr, pcbAttrLen);
    return leave(SCARD_S_SUCCESS);
}

LONG SCardSetAttrib(HANDLE hCard, DWORD dwAttrId, const unsigned char *pbAttr, DWORD cbAttrLen)
{
    enter();
    struct handle *h;
    LONG result = card(hCard, 0, &h);
    if (result != SCARD_S_SUCCESS)
    {
        return leave(result);
    }
    struct reader *r = &readers[h->reader];
    int i = 0;
    while (i < r->attrCount && r->attrs[i].id != dwAttrId)
    {
        i++;
    }
    if (i == MAX_ATTRS)
    {
        return leave(SCARD_E_NO_MEMORY);
    }
    unsigned char *value = malloc(cbAttrLen + 1);
    if (cbAttrLen > 0)
    {
        memcpy(value, pbAttr, cbAttrLen);
    }
    free(r->attrs[i].value);
    r->attrs[i] = (struct attr){ dwAttrId, cbAttrLen, value };
    r->attrCount += i == r->attrCount;
    return leave(result);
}
