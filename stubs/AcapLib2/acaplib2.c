/*
 * Stand-in for the AcapLib2 frame-grabber driver (AcapLib2.dll) that 001's Midalor.AcapLib2 binds
 * and 010's AcapLib2Capture calls. Built with gcc into 010's output as AcapLib2.dll.so, the name
 * [DllImport("AcapLib2.dll")] finds on Linux. It exports only the functions AcapLib2Capture calls,
 * with 001's signatures, and simulates one board ("SIMULATED", board 0, one channel) with a line
 * camera:
 *
 * - AcapSelectFile reads the camera settings from an ini file: XSize= (frame width, required),
 *   YSize= (lines per frame) and BoardBit= (8 or 16 bits per pixel).
 * - AcapSetInfo sets ACL_X_SIZE, ACL_Y_SIZE, ACL_MEM_NUM (ring buffers); AcapReflectParam
 *   (re)allocates the buffers, which the board owns.
 * - AcapGrabStart(count) makes frames on its own thread (count 0: until AcapGrabStop) every
 *   ACAPLIB2_SIMULATED_FRAME_MS milliseconds (default 20): ACL_INT_GRABSTART first, then for each
 *   frame ACL_INT_GRABEND with the frame number (counted from 1 across grabs on one handle) and the
 *   buffer index, and after the last frame of a counted grab the load-stop event (0x8).
 *   Line y, column x of frame f holds (7f + x + 3y) % 256 (both bytes of a 16-bit pixel).
 * - When the environment variable ACAPLIB2_SIMULATED_TIMEOUT_FRAME is set to n, frame n is not
 *   delivered: ACL_INT_TIMEOUT comes instead and that grab ends.
 */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>

#define ACL_X_SIZE 0x1001
#define ACL_Y_SIZE 0x1002
#define ACL_BOARD_BIT 0x1007
#define ACL_MEM_NUM 0x100A
#define ACL_IMAGE_PTR 0x10A0

#define EVENT_GRABSTART 0x00000001u
#define EVENT_GRABEND 0x00000004u
#define EVENT_GRABEND_LOADSTOP 0x00000008u
#define EVENT_TIMEOUT 0x00000800u

#define BOARD_NAME "SIMULATED"
#define MAX_MEM 16

typedef void (*callback_t)(int ch, unsigned int event, int frame, int index);

typedef struct {
    char name[16];
    int id;
    int device;
    int custom;
    int channel_num;
    int fpga_ver;
    long long serial_no;
} board_index_t;

typedef struct {
    int board_num;
    board_index_t index[8];
} board_info_t;

typedef struct {
    int ch;
    int xsize, ysize, bit, memnum;
    unsigned char *buffers[MAX_MEM];
    callback_t callback;
    unsigned int mask;
    pthread_t thread;
    int has_thread;
    volatile int grabbing;
    volatile int stop;
    int count;
    long frame;
} device_t;

static int env_int(const char *name, int fallback) {
    const char *value = getenv(name);
    return value && *value ? atoi(value) : fallback;
}

static void notify(device_t *dev, unsigned int event, int frame, int index) {
    if (dev->callback && (dev->mask & event))
        dev->callback(dev->ch, event, frame, index);
}

static void free_buffers(device_t *dev) {
    for (int i = 0; i < MAX_MEM; i++) {
        free(dev->buffers[i]);
        dev->buffers[i] = NULL;
    }
}

static int allocate_buffers(device_t *dev) {
    free_buffers(dev);
    if (dev->xsize <= 0 || dev->ysize <= 0 || dev->memnum <= 0 || dev->memnum > MAX_MEM)
        return 0;
    size_t size = (size_t)dev->xsize * dev->ysize * ((dev->bit + 7) / 8);
    for (int i = 0; i < dev->memnum; i++)
        if (!(dev->buffers[i] = calloc(1, size)))
            return 0;
    return 1;
}

static void fill(device_t *dev, unsigned char *buffer, long frame) {
    int bytes = (dev->bit + 7) / 8;
    for (int y = 0; y < dev->ysize; y++)
        for (int x = 0; x < dev->xsize; x++) {
            unsigned char value = (unsigned char)((7 * frame + x + 3 * y) % 256);
            for (int b = 0; b < bytes; b++)
                buffer[((size_t)y * dev->xsize + x) * bytes + b] = value;
        }
}

static void *grab(void *arg) {
    device_t *dev = arg;
    int interval = env_int("ACAPLIB2_SIMULATED_FRAME_MS", 20);
    long timeout_frame = env_int("ACAPLIB2_SIMULATED_TIMEOUT_FRAME", 0);
    int delivered = 0, index = 0;
    long frame = dev->frame;

    notify(dev, EVENT_GRABSTART, 0, 0);
    while (!dev->stop && (dev->count == 0 || delivered < dev->count)) {
        usleep(interval * 1000);
        if (dev->stop)
            break;
        frame = ++dev->frame;
        index = (int)((frame - 1) % dev->memnum);
        if (frame == timeout_frame) {
            notify(dev, EVENT_TIMEOUT, (int)frame, index);
            dev->grabbing = 0;
            return NULL;
        }
        fill(dev, dev->buffers[index], frame);
        notify(dev, EVENT_GRABEND, (int)frame, index);
        delivered++;
    }
    if (!dev->stop && dev->count > 0)
        notify(dev, EVENT_GRABEND_LOADSTOP, (int)frame, index);
    dev->grabbing = 0;
    return NULL;
}

static void stop_grab(device_t *dev) {
    dev->stop = 1;
    /* A stop from inside a callback runs on the grab thread itself, which then ends on its own. */
    if (dev->has_thread && !pthread_equal(dev->thread, pthread_self())) {
        pthread_join(dev->thread, NULL);
        dev->has_thread = 0;
    }
}

int AcapGetBoardInfoEx(board_info_t *info) {
    memset(info, 0, sizeof(*info));
    info->board_num = 1;
    strcpy(info->index[0].name, BOARD_NAME);
    info->index[0].id = 0;
    info->index[0].channel_num = 1;
    return 1;
}

void *AcapOpen(const char *board_name, int board_no, int ch) {
    if (!board_name || strcmp(board_name, BOARD_NAME) != 0 || board_no != 0)
        return NULL;
    device_t *dev = calloc(1, sizeof(device_t));
    if (!dev)
        return NULL;
    dev->ch = ch;
    dev->bit = 8;
    dev->memnum = 4;
    return dev;
}

int AcapClose(void *handle, int ch) {
    device_t *dev = handle;
    if (!dev)
        return 0;
    stop_grab(dev);
    if (dev->has_thread)
        pthread_detach(dev->thread);
    free_buffers(dev);
    free(dev);
    return 1;
}

int AcapSelectFile(void *handle, int ch, const char *file_name, int read_write) {
    device_t *dev = handle;
    if (!dev || read_write != 0)
        return 0;
    FILE *file = fopen(file_name, "r");
    if (!file)
        return 0;
    char line[256];
    int xsize = 0;
    while (fgets(line, sizeof line, file)) {
        char *value = strchr(line, '=');
        if (!value)
            continue;
        *value++ = '\0';
        if (strcasecmp(line, "XSize") == 0)
            xsize = atoi(value);
        else if (strcasecmp(line, "YSize") == 0)
            dev->ysize = atoi(value);
        else if (strcasecmp(line, "BoardBit") == 0)
            dev->bit = atoi(value);
    }
    fclose(file);
    if (xsize <= 0 || (dev->bit != 8 && dev->bit != 16))
        return 0;
    dev->xsize = xsize;
    return 1;
}

int AcapGetInfo(void *handle, int ch, unsigned int type, int mem_num, int *value) {
    device_t *dev = handle;
    if (!dev || !value)
        return 0;
    switch (type) {
    case ACL_X_SIZE: *value = dev->xsize; return 1;
    case ACL_Y_SIZE: *value = dev->ysize; return 1;
    case ACL_BOARD_BIT: *value = dev->bit; return 1;
    case ACL_MEM_NUM: *value = dev->memnum; return 1;
    default: return 0;
    }
}

int AcapSetInfo(void *handle, int ch, unsigned int type, int mem_num, int value) {
    device_t *dev = handle;
    if (!dev || dev->grabbing || value <= 0)
        return 0;
    switch (type) {
    case ACL_X_SIZE: dev->xsize = value; return 1;
    case ACL_Y_SIZE: dev->ysize = value; return 1;
    case ACL_MEM_NUM: if (value > MAX_MEM) return 0; dev->memnum = value; return 1;
    default: return 0;
    }
}

int AcapReflectParam(void *handle, int ch) {
    device_t *dev = handle;
    return dev && !dev->grabbing ? allocate_buffers(dev) : 0;
}

int AcapRegistCallback(void *handle, int ch, unsigned int event_mask, void *function) {
    device_t *dev = handle;
    if (!dev)
        return 0;
    dev->mask = event_mask;
    dev->callback = (callback_t)function;
    return 1;
}

int AcapGrabStart(void *handle, int ch, int input_num) {
    device_t *dev = handle;
    if (!dev || dev->grabbing || input_num < 0)
        return 0;
    if (dev->has_thread) {
        pthread_join(dev->thread, NULL);
        dev->has_thread = 0;
    }
    if (!dev->buffers[0] && !allocate_buffers(dev))
        return 0;
    dev->count = input_num;
    dev->stop = 0;
    dev->grabbing = 1;
    if (pthread_create(&dev->thread, NULL, grab, dev) != 0) {
        dev->grabbing = 0;
        return 0;
    }
    dev->has_thread = 1;
    return 1;
}

int AcapGrabStop(void *handle, int ch) {
    device_t *dev = handle;
    if (!dev)
        return 0;
    stop_grab(dev);
    return 1;
}

int AcapGetBufferAddress(void *handle, int ch, unsigned int type, int mem_num, void **address) {
    device_t *dev = handle;
    if (!dev || !address || type != ACL_IMAGE_PTR || mem_num < 0 || mem_num >= dev->memnum || !dev->buffers[mem_num])
        return 0;
    *address = dev->buffers[mem_num];
    return 1;
}
