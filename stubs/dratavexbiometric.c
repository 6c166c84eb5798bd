/*
 * STAND-IN for the native fingerprint SDK (VrBio.dll / libdratavexbiometric.so) and its reader.
 * The real SDK and reader can't be had here. This small replacement holds only the functions the
 * Dratavex.Biometric library calls, doing the real work on images: BMP files are read and written,
 * and the reader is a folder of BMP files named by the DRATAVEX_READER_DIR environment variable
 * (no variable or no folder: no reader). Templates are 16x16 grids of block means and a match
 * score compares two of them. Every licence function refuses.
 * Built by Dratavex.Biometric/Dratavex.Biometric.csproj with gcc.
 */
#include <ctype.h>
#include <dirent.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define IMG_RAW 0
#define IMG_BITMAP 1

#define ERR_PARAM -1
#define ERR_FILE -2
#define ERR_FORMAT -3
#define ERR_NO_READER -4
#define ERR_LICENSE -5

#define EVT_PLUG 0x02
#define EVT_FEATURE_LOST 0x04
#define EVT_FEATURE_DETECTED 0x08
#define EVT_IMAGE_FRAME 0x10
#define EVT_SAMPLE_ACQUIRED 0x20
#define EVT_REQUEST_REMOVAL 0x40
#define EVT_ALL_ENUMERATED 0x80

#define READER_NAME "DratavexFolderReader"
#define GRID 16
#define TPT_SIZE (4 + GRID * GRID)

/* Same layout as BiometricSdkApi.Native_BiometricImageInternal (Pack = 1). */
typedef struct __attribute__((packed)) {
    int width, height, resolution, channels;
    int biometricModality, scannerType, imageFormat, bufferSize, compressionRate, fingerQuality;
    void *isoParam;
    unsigned char *buffer;
    void *reserved;
} BioImage;

typedef void (*CaptureCallback)(int eventType, const char *readerName, BioImage *image, void *userData);

static CaptureCallback callback;
static pthread_t sdk_thread, reader_thread;
static int sdk_running, reader_running, reader_stop;
static int sync_next;

/* ---- BMP ---- */

static int rd16(const unsigned char *p) { return p[0] | p[1] << 8; }
static int rd32(const unsigned char *p) { return p[0] | p[1] << 8 | p[2] << 16 | (unsigned)p[3] << 24; }
static void wr16(unsigned char *p, int v) { p[0] = v; p[1] = v >> 8; }
static void wr32(unsigned char *p, int v) { wr16(p, v); wr16(p + 2, v >> 16); }

/* Decodes an 8-bit (palette) or 24-bit BMP into one grey byte per pixel, top row first. */
static int bmp_decode(const unsigned char *d, long len, BioImage *img)
{
    if (len < 54 || d[0] != 'B' || d[1] != 'M') return ERR_FORMAT;
    int offset = rd32(d + 10), header = rd32(d + 14);
    int w = rd32(d + 18), h = rd32(d + 22), bpp = rd16(d + 28), ppm = rd32(d + 38);
    int topDown = h < 0;
    if (topDown) h = -h;
    if (w <= 0 || h <= 0 || (bpp != 8 && bpp != 24) || rd32(d + 30) != 0) return ERR_FORMAT;
    long stride = ((long)w * bpp / 8 + 3) & ~3L;
    if (offset + stride * h > len) return ERR_FORMAT;
    const unsigned char *palette = d + 14 + header;
    unsigned char *gray = malloc((size_t)w * h);
    for (int y = 0; y < h; y++) {
        const unsigned char *row = d + offset + stride * (topDown ? y : h - 1 - y);
        for (int x = 0; x < w; x++) {
            const unsigned char *c = bpp == 24 ? row + 3 * x : palette + 4 * row[x];
            gray[(long)y * w + x] = (c[0] + c[1] + c[2]) / 3;
        }
    }
    img->width = w;
    img->height = h;
    img->channels = 1;
    if (ppm > 0) img->resolution = (ppm + 50) / 100;
    img->imageFormat = IMG_RAW;
    img->bufferSize = w * h;
    img->buffer = gray;
    return 0;
}

/* Encodes grey pixels as an 8-bit BMP with a grey palette, resolution in pixels per cm. */
static int bmp_encode(const unsigned char *gray, int w, int h, int resolution, BioImage *out)
{
    long stride = (w + 3) & ~3L, size = 54 + 1024 + stride * h;
    unsigned char *d = calloc(1, size);
    d[0] = 'B'; d[1] = 'M';
    wr32(d + 2, size);
    wr32(d + 10, 54 + 1024);
    wr32(d + 14, 40);
    wr32(d + 18, w);
    wr32(d + 22, h);
    wr16(d + 26, 1);
    wr16(d + 28, 8);
    wr32(d + 34, stride * h);
    wr32(d + 38, resolution * 100);
    wr32(d + 42, resolution * 100);
    wr32(d + 46, 256);
    for (int i = 0; i < 256; i++) memset(d + 54 + 4 * i, i, 3);
    for (int y = 0; y < h; y++)
        memcpy(d + 54 + 1024 + stride * (h - 1 - y), gray + (long)y * w, w);
    out->width = w;
    out->height = h;
    out->resolution = resolution;
    out->channels = 1;
    out->imageFormat = IMG_BITMAP;
    out->bufferSize = size;
    out->buffer = d;
    return 0;
}

static int load_file(const char *name, BioImage *img)
{
    FILE *f = fopen(name, "rb");
    if (!f) return ERR_FILE;
    fseek(f, 0, SEEK_END);
    long len = ftell(f);
    fseek(f, 0, SEEK_SET);
    unsigned char *data = malloc(len > 0 ? len : 1);
    int code = fread(data, 1, len, f) == (size_t)len ? bmp_decode(data, len, img) : ERR_FILE;
    free(data);
    fclose(f);
    return code;
}

/* ---- images ---- */

int VInitializeBiometricImage(BioImage **image)
{
    if (!image) return ERR_PARAM;
    *image = calloc(1, sizeof(BioImage));
    return 0;
}

int VDestroyBiometricImage(BioImage **image)
{
    if (!image || !*image) return ERR_PARAM;
    free((*image)->buffer);
    free(*image);
    *image = NULL;
    return 0;
}

int VLoadImageFromFile(const char *filename, int resolution, BioImage **image)
{
    if (!filename || !image) return ERR_PARAM;
    if (!*image) *image = calloc(1, sizeof(BioImage));
    BioImage loaded = **image;
    int code = load_file(filename, &loaded);
    if (code < 0) return code;
    loaded.resolution = resolution;
    **image = loaded;
    return 0;
}

int VConvertImage(BioImage *in, BioImage **out)
{
    if (!in || !out || !*out || !in->buffer) return ERR_PARAM;
    BioImage *o = *out;
    if (in->imageFormat == o->imageFormat) {
        int target = o->imageFormat;
        *o = *in;
        o->imageFormat = target;
        o->buffer = malloc(in->bufferSize);
        memcpy(o->buffer, in->buffer, in->bufferSize);
        return 0;
    }
    if (in->imageFormat == IMG_RAW && o->imageFormat == IMG_BITMAP) {
        if (in->bufferSize < in->width * in->height) return ERR_FORMAT;
        return bmp_encode(in->buffer, in->width, in->height, in->resolution, o);
    }
    if (in->imageFormat == IMG_BITMAP && o->imageFormat == IMG_RAW) {
        o->resolution = in->resolution;
        return bmp_decode(in->buffer, in->bufferSize, o);
    }
    return ERR_FORMAT;
}

/* ---- templates ---- */

/* A template: "DVT" and a version byte, then the mean grey of each cell of a GRID x GRID split of
 * the image, stretched so the darkest cell is 0 and the brightest 255. */
int VExtract(BioImage *in, unsigned char **tpt, int *size, int format)
{
    (void)format;
    if (!in || !tpt || !size || !in->buffer) return ERR_PARAM;
    BioImage raw = *in;
    if (in->imageFormat == IMG_BITMAP) {
        int code = bmp_decode(in->buffer, in->bufferSize, &raw);
        if (code < 0) return code;
    } else if (in->width <= 0 || in->height <= 0 || in->bufferSize < in->width * in->height) {
        return ERR_FORMAT;
    }
    int w = raw.width, h = raw.height, cells[GRID * GRID], lo = 255, hi = 0;
    for (int cy = 0; cy < GRID; cy++)
        for (int cx = 0; cx < GRID; cx++) {
            int x0 = cx * w / GRID, x1 = (cx + 1) * w / GRID, y0 = cy * h / GRID, y1 = (cy + 1) * h / GRID;
            if (x1 <= x0) x1 = x0 + 1;
            if (y1 <= y0) y1 = y0 + 1;
            long sum = 0;
            for (int y = y0; y < y1; y++)
                for (int x = x0; x < x1; x++) sum += raw.buffer[(long)y * w + x];
            int mean = sum / ((long)(x1 - x0) * (y1 - y0));
            cells[cy * GRID + cx] = mean;
            if (mean < lo) lo = mean;
            if (mean > hi) hi = mean;
        }
    if (raw.buffer != in->buffer) free(raw.buffer);
    unsigned char *t = malloc(TPT_SIZE);
    memcpy(t, "DVT\1", 4);
    for (int i = 0; i < GRID * GRID; i++)
        t[4 + i] = hi > lo ? (cells[i] - lo) * 255 / (hi - lo) : 0;
    *tpt = t;
    *size = TPT_SIZE;
    return 0;
}

/* Score 0..100: 100 less the mean difference of the two templates' cells (identical: 100). */
int dratavexbio_match(const unsigned char *tpt1, int size1, const unsigned char *tpt2, int size2)
{
    if (!tpt1 || !tpt2 || size1 != TPT_SIZE || size2 != TPT_SIZE) return ERR_PARAM;
    if (memcmp(tpt1, "DVT\1", 4) || memcmp(tpt2, "DVT\1", 4)) return ERR_FORMAT;
    long diff = 0;
    for (int i = 4; i < TPT_SIZE; i++) diff += abs(tpt1[i] - tpt2[i]);
    int score = 100 - diff / (GRID * GRID);
    return score > 0 ? score : 0;
}

/* ---- the folder reader ---- */

static const char *reader_dir(void)
{
    const char *dir = getenv("DRATAVEX_READER_DIR");
    DIR *d = dir && *dir ? opendir(dir) : NULL;
    if (!d) return NULL;
    closedir(d);
    return dir;
}

static int known_reader(const char *name)
{
    return name && reader_dir() && strcmp(name, READER_NAME) == 0;
}

static int is_bmp(const char *name)
{
    size_t n = strlen(name);
    return n > 4 && name[n - 4] == '.' && tolower(name[n - 3]) == 'b' && tolower(name[n - 2]) == 'm'
        && tolower(name[n - 1]) == 'p';
}

static int by_name(const struct dirent **a, const struct dirent **b) { return strcmp((*a)->d_name, (*b)->d_name); }
static int bmp_entry(const struct dirent *e) { return is_bmp(e->d_name); }

/* Loads the index-th BMP file of the folder, in name order, wrapping around. */
static int reader_image(int index, BioImage *img)
{
    struct dirent **list;
    const char *dir = reader_dir();
    int n = dir ? scandir(dir, &list, bmp_entry, by_name) : -1;
    if (n <= 0) return ERR_NO_READER;
    char path[4096];
    snprintf(path, sizeof path, "%s/%s", dir, list[index % n]->d_name);
    for (int i = 0; i < n; i++) free(list[i]);
    free(list);
    memset(img, 0, sizeof *img);
    img->resolution = 197;
    return load_file(path, img);
}

static int reader_count(void)
{
    struct dirent **list;
    const char *dir = reader_dir();
    int n = dir ? scandir(dir, &list, bmp_entry, by_name) : -1;
    for (int i = 0; i < n; i++) free(list[i]);
    if (n >= 0) free(list);
    return n < 0 ? 0 : n;
}

int VListDevices(char ***list, int *n)
{
    if (!list || !n) return ERR_PARAM;
    *n = reader_dir() ? 1 : 0;
    *list = calloc(*n + 1, sizeof(char *));
    if (*n) (*list)[0] = strdup(READER_NAME);
    return 0;
}

int VStringListFree(char ***list)
{
    if (!list || !*list) return ERR_PARAM;
    for (char **s = *list; *s; s++) free(*s);
    free(*list);
    *list = NULL;
    return 0;
}

int dratavexcap_getReaderString(const char *reader, int code, char **value)
{
    static const char *strings[] = { READER_NAME, "Dratavex folder reader", "Dratavex stand-in", "BMP folder reader" };
    if (!known_reader(reader) || !value || code < 0 || code > 4) return ERR_NO_READER;
    *value = strdup(code == 4 ? reader_dir() : strings[code]);
    return 0;
}

int dratavexutil_stringFree(char **value)
{
    if (!value) return ERR_PARAM;
    free(*value);
    *value = NULL;
    return 0;
}

static void *sdk_main(void *arg)
{
    (void)arg;
    if (reader_dir()) callback(EVT_PLUG, READER_NAME, NULL, NULL);
    callback(EVT_ALL_ENUMERATED, reader_dir() ? READER_NAME : "", NULL, NULL);
    return NULL;
}

int VStartSDK(CaptureCallback cb)
{
    if (sdk_running) return 0;
    callback = cb;
    if (!cb) return 0;
    sdk_running = pthread_create(&sdk_thread, NULL, sdk_main, NULL) == 0;
    return sdk_running ? 0 : ERR_PARAM;
}

/* Like a finger on a reader: each image of the folder is detected, framed, acquired and removed. */
static void *reader_main(void *arg)
{
    (void)arg;
    int n = reader_count();
    for (int i = 0; i < n && !reader_stop; i++) {
        BioImage img;
        if (reader_image(i, &img) < 0) continue;
        callback(EVT_FEATURE_DETECTED, READER_NAME, NULL, NULL);
        callback(EVT_IMAGE_FRAME, READER_NAME, &img, NULL);
        callback(EVT_SAMPLE_ACQUIRED | EVT_REQUEST_REMOVAL, READER_NAME, &img, NULL);
        callback(EVT_FEATURE_LOST, READER_NAME, NULL, NULL);
        free(img.buffer);
        usleep(20000);
    }
    return NULL;
}

int VStopReader(const char *name)
{
    if (!known_reader(name)) return ERR_NO_READER;
    if (reader_running) {
        reader_stop = 1;
        pthread_join(reader_thread, NULL);
        reader_running = 0;
    }
    return 0;
}

int VStartReader(const char *name)
{
    if (!known_reader(name)) return ERR_NO_READER;
    if (!callback) return ERR_PARAM;
    VStopReader(name);
    reader_stop = 0;
    reader_running = pthread_create(&reader_thread, NULL, reader_main, NULL) == 0;
    return reader_running ? 0 : ERR_PARAM;
}

int VStopSDK(void)
{
    if (reader_running) VStopReader(READER_NAME);
    if (sdk_running) pthread_join(sdk_thread, NULL);
    sdk_running = 0;
    callback = NULL;
    return 0;
}

int VSyncCapture(const char *name, int timeout, BioImage **image)
{
    (void)timeout;
    if (!known_reader(name)) return ERR_NO_READER;
    if (!image || !*image) return ERR_PARAM;
    BioImage img;
    int code = reader_image(sync_next, &img);
    if (code < 0) return code;
    sync_next++;
    **image = img;
    return 0;
}

/* ---- licence: the stand-in refuses every key and licence text ---- */

int dratavexutil_installLicenseTextEx(const char *text, char **key) { (void)text; (void)key; return ERR_LICENSE; }
int dratavexutil_makeLicenseRequest(const char *key, void **request) { (void)key; (void)request; return ERR_LICENSE; }
int dratavexutil_installLicenseResponse(void *request, const char *response) { (void)request; (void)response; return ERR_LICENSE; }
int dratavexutil_freeLicenseRequest(void **request) { (void)request; return 0; }
int dratavexutil_getLicenseText(char **text) { (void)text; return ERR_LICENSE; }
