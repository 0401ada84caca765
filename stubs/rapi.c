/* Stand-in for rapi.dll, the desktop side of RAPI, for machines with no Windows CE device: it serves
   a local folder as the device's storage, the one named by RAPI_DEVICE_ROOT, else ./device. Only the
   functions that src/Win32/rapi.cs declares are here. */
#include <dirent.h>
#include <fcntl.h>
#include <fnmatch.h>
#include <iconv.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

typedef struct { int cbsize; void *heRapiInit; int hrRapiInit; } RAPIINIT;

#pragma pack(push, 4)
typedef struct
{
    uint32_t dwFileAttributes;
    uint64_t ftCreationTime, ftLastAccessTime, ftLastWriteTime;
    uint32_t nFileSizeHigh, nFileSizeLow, dwOID;
    uint16_t cFileName[260];
} CE_FIND_DATA;
#pragma pack(pop)

static int m_pipe[2] = { -1, -1 };
static int m_connected;

static const char *device_root(void)
{
    const char *root = getenv("RAPI_DEVICE_ROOT");
    return root ? root : "device";
}

static size_t convert(const char *to, const char *from, const void *in, size_t inlen, void *out, size_t outlen)
{
    iconv_t cd = iconv_open(to, from);
    char *pin = (char *)in, *pout = out;
    size_t left = outlen;
    iconv(cd, &pin, &inlen, &pout, &left);
    iconv_close(cd);
    return outlen - left;
}

/* Maps a device path such as \My Documents\a.txt onto the device folder. */
static void local_path(const uint16_t *device_path, char *path, size_t size)
{
    size_t len = 0, n = snprintf(path, size, "%s/", device_root());
    while (device_path[len])
        len++;
    n += convert("UTF-8", "UTF-16LE", device_path, len * 2, path + n, size - n - 1);
    path[n] = 0;
    for (char *p = path; *p; p++)
        if (*p == '\\')
            *p = '/';
}

static uint64_t filetime(struct timespec t)
{
    return ((uint64_t)t.tv_sec + 11644473600ULL) * 10000000ULL + t.tv_nsec / 100;
}

int CeRapiUninit(void)
{
    for (int i = 0; i < 2; i++)
        if (m_pipe[i] >= 0)
            close(m_pipe[i]);
    m_pipe[0] = m_pipe[1] = -1;
    m_connected = 0;
    return 0;
}

/* The init event is the read end of a pipe, signalled at once where the device folder exists; where
   that path is not a folder, it is signalled with a failed init outcome. */
int CeRapiInitEx(RAPIINIT *pRapiInit)
{
    struct stat st;
    CeRapiUninit();
    if (pipe(m_pipe) != 0)
        return -1;
    int found = stat(device_root(), &st) == 0;
    m_connected = found && S_ISDIR(st.st_mode);
    if (found)
        write(m_pipe[1], "", 1);
    pRapiInit->heRapiInit = (void *)(intptr_t)m_pipe[0];
    pRapiInit->hrRapiInit = m_connected ? 0 : (int)0x80004005;
    return 0;
}

/* Returns 0 on success, as the library tests it. */
int CeFindAllFiles(const uint16_t *szPath, uint32_t dwFlags, uint32_t *lpdwFoundCount, CE_FIND_DATA **ppFindDataArray)
{
    char path[4096];
    CE_FIND_DATA *found = NULL;
    uint32_t count = 0;
    *lpdwFoundCount = 0;
    *ppFindDataArray = NULL;
    if (!m_connected)
        return 1;
    local_path(szPath, path, sizeof(path));
    char *slash = strrchr(path, '/');
    const char *pattern = strcmp(slash + 1, "*.*") == 0 ? "*" : slash + 1;
    *slash = 0;
    DIR *dir = opendir(path);
    if (!dir)
        return 1;
    for (struct dirent *entry; (entry = readdir(dir)) != NULL; )
    {
        char file[8192];
        struct stat st;
        snprintf(file, sizeof(file), "%s/%s", path, entry->d_name);
        if (!strcmp(entry->d_name, ".") || !strcmp(entry->d_name, "..") || fnmatch(pattern, entry->d_name, 0) != 0
            || stat(file, &st) != 0 || ((dwFlags & 0x4000) && !S_ISDIR(st.st_mode)))
            continue;
        found = realloc(found, (count + 1) * sizeof(CE_FIND_DATA));
        CE_FIND_DATA *data = memset(&found[count++], 0, sizeof(CE_FIND_DATA));
        data->dwFileAttributes = S_ISDIR(st.st_mode) ? 0x10 : 0x80;
        data->ftCreationTime = filetime(st.st_ctim);
        data->ftLastAccessTime = filetime(st.st_atim);
        data->ftLastWriteTime = filetime(st.st_mtim);
        data->nFileSizeHigh = (uint32_t)((uint64_t)st.st_size >> 32);
        data->nFileSizeLow = (uint32_t)st.st_size;
        convert("UTF-16LE", "UTF-8", entry->d_name, strlen(entry->d_name), data->cFileName, sizeof(data->cFileName) - 2);
    }
    closedir(dir);
    *lpdwFoundCount = count;
    *ppFindDataArray = found;
    return 0;
}

int CeRapiFreeBuffer(void *Buffer)
{
    free(Buffer);
    return 0;
}

/* Opens a device file for reading: the handle is its descriptor, or -1. */
intptr_t CeCreateFile(const uint16_t *lpFileName, uint32_t dwDesiredAccess, int dwShareMode, int lpSecurityAttributes,
                      int dwCreationDisposition, int dwFlagsAndAttributes, int hTemplateFile)
{
    char path[4096];
    if (!m_connected)
        return -1;
    local_path(lpFileName, path, sizeof(path));
    return open(path, O_RDONLY);
}

int CeReadFile(intptr_t hFile, void *lpBuffer, int nNumberOfBytesToRead, int *lpNumberOfBytesRead, int lpOverlapped)
{
    ssize_t n = read((int)hFile, lpBuffer, nNumberOfBytesToRead);
    *lpNumberOfBytesRead = n < 0 ? 0 : (int)n;
    return n >= 0;
}

int CeCloseHandle(intptr_t hObject)
{
    return close((int)hObject) == 0;
}
