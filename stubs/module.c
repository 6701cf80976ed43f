/*
 * Stand-in for the module, a device that is not rebuilt here. It plays the module at one end of a
 * pseudo-terminal pair made by socat, answering FireClone's frames from the module-type byte, the
 * access code and the image area 0x6000-0x7FFF, which it keeps in a file.
 *
 * Usage: module <pseudo-terminal> <image file> [access code, hex]
 */
#include <fcntl.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

enum { READ_RAM = 0x10, READ_ROM = 0x11, WRITE_RAM = 0x12, WRITE_ROM = 0x13, START_PC_SESSION = 0x30, RESET = 0x40 };

#define TYPE_ADDRESS 0x0000
#define CODE_ADDRESS 0x0010
#define EXPANDER_TYPE 0x03
#define IMAGE_START 0x6000
#define IMAGE_SIZE 0x2000

static unsigned char image[IMAGE_SIZE];

static int get(int fd, unsigned char *buf, int n)
{
    int r;
    for (; n > 0; buf += r, n -= r)
        if ((r = read(fd, buf, n)) <= 0)
            return -1;
    return 0;
}

static unsigned char sum(const unsigned char *buf, int n)
{
    unsigned char s = 0;
    while (n--)
        s += *buf++;
    return s;
}

static unsigned long code_at(const unsigned char *p)
{
    return (unsigned long)p[0] << 24 | p[1] << 16 | p[2] << 8 | p[3];
}

static void save(const char *file)
{
    FILE *f = fopen(file, "wb");
    if (!f || fwrite(image, 1, IMAGE_SIZE, f) != IMAGE_SIZE)
        perror(file);
    if (f)
        fclose(f);
}

int main(int argc, char **argv)
{
    unsigned char req[259], ans[259];
    unsigned long code = argc > 3 ? strtoul(argv[3], NULL, 16) : 0x11112222;
    int fd, session = 0;
    FILE *f;

    if (argc < 3) {
        fprintf(stderr, "usage: module <pseudo-terminal> <image file> [access code, hex]\n");
        return 2;
    }
    memset(image, 0xFF, IMAGE_SIZE);
    if ((f = fopen(argv[2], "rb"))) {
        fread(image, 1, IMAGE_SIZE, f);
        fclose(f);
    } else
        save(argv[2]);
    if ((fd = open(argv[1], O_RDWR | O_NOCTTY)) < 0) {
        perror(argv[1]);
        return 1;
    }
    setvbuf(stdout, NULL, _IOLBF, 0);

    while (get(fd, req, 3) == 0 && get(fd, req + 3, req[1] + 1) == 0) {
        int n = req[1], address = req[3] << 8 | req[4], count = req[5], len = 0, ok = 0;
        int in_image = address >= IMAGE_START && address + count <= IMAGE_START + IMAGE_SIZE;
        const char *name = "bad frame";

        switch (req[3 + n] == sum(req, 3 + n) ? req[0] : 0) {
        case START_PC_SESSION:
            name = "START_PC_SESSION";
            ok = session = n == 4 && code_at(req + 3) == code;
            break;
        case READ_RAM:
            name = "READ_RAM";
            if ((ok = session && n == 3 && address == TYPE_ADDRESS && count == 1))
                ans[3 + len++] = EXPANDER_TYPE;
            break;
        case WRITE_RAM:
            name = "WRITE_RAM";
            if ((ok = session && n == 11 && address == CODE_ADDRESS && count == 8 && code_at(req + 6) == code))
                code = code_at(req + 10);
            break;
        case READ_ROM:
            name = "READ_ROM";
            if ((ok = session && n == 3 && in_image))
                memcpy(ans + 3, image + address - IMAGE_START, len = count);
            break;
        case WRITE_ROM:
            name = "WRITE_ROM";
            if ((ok = session && n == count + 3 && in_image)) {
                memcpy(image + address - IMAGE_START, req + 6, count);
                save(argv[2]);
            }
            break;
        case RESET:
            name = "RESET";
            ok = session;
            session = 0;
            break;
        }
        ans[0] = req[0];
        ans[1] = len;
        ans[2] = !ok;
        ans[3 + len] = sum(ans, 3 + len);
        write(fd, ans, len + 4);
        if (req[0] == START_PC_SESSION || req[0] == RESET)
            printf("%-16s %s\n", name, ok ? "done" : "refused");
        else
            printf("%-16s 0x%04X %3d %s\n", name, address, count, ok ? "done" : "refused");
    }
    return 0;
}
