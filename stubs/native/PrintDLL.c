/* Stands in for the card printer and its firmware (PrintDLL): one printer whose prints are PNG files in PRINTDLL_OUTPUT_DIR. */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <zlib.h>

#define TRUE 1
#define FALSE 0
#define SERIAL_LEN 16	/* one SerialNumRec: a zero-terminated ASCII serial in 16 bytes */
#define INFO_LEN 38	/* one firmware record; its version is the big-endian 16 bits at bytes 34 and 35 */
#define FIRM_MAIN 1
#define FIRM_PARAM 3
#define RESULT_WRITE_FAILED 3000

typedef struct {
	int open;
	uint16_t status;	/* 0 ready */
	char serial[SERIAL_LEN];
	uint8_t firmware[2][INFO_LEN];	/* main, parameter */
	uint32_t printCount, holoCount;
} Printer;

static Printer printer_ = { 0, 0, "CMPRN0000001", { { 0 }, { 0 } }, 0, 0 };

void *CFW_init(const char *dllpath) { (void)dllpath; return &printer_; }
void CFW_term(void *h) { (void)h; }
int CFW_open(void *h, const char *dllpath, uint16_t *rResult) {
	Printer *p = h;
	(void)dllpath;
	p->open = 1; p->status = 0;
	*rResult = 0;
	return TRUE;
}
void CFW_close(void *h) { ((Printer *)h)->open = 0; }
uint16_t CFW_listupPrinter(void *h, uint8_t *rIdArray) { (void)h; rIdArray[0] = 0; return 1; }
uint8_t CFW_selectPrinter(void *h, uint8_t printerId, uint16_t *rResult) {
	(void)h;
	*rResult = printerId == 0 ? 0 : 1008;
	return printerId == 0 ? TRUE : FALSE;
}
uint16_t CFW_listupPrinterSN(void *h, char *rSerialArray) {
	memcpy(rSerialArray, ((Printer *)h)->serial, SERIAL_LEN);
	return 1;
}
void *CFW_selectPrinterSN(void *h, const char *printerSN, uint16_t *rResult) {
	Printer *p = h;
	int same = strncmp(printerSN, p->serial, SERIAL_LEN) == 0;
	*rResult = same ? 0 : 1008;
	return same ? h : NULL;
}
/* Tag 3: the firmware records, main at byte 39 and parameter at byte 77 of a 153-byte answer. */
int CFW_getPrinterInfo(void *h, uint16_t tagNumber, uint8_t *rBuffer, uint32_t *rLen) {
	Printer *p = h;
	if (tagNumber != 3 || *rLen < 39 + 2 * INFO_LEN) return FALSE;
	memset(rBuffer, 0, *rLen);
	memcpy(rBuffer + 39, p->firmware[0], INFO_LEN);
	memcpy(rBuffer + 39 + INFO_LEN, p->firmware[1], INFO_LEN);
	*rLen = 39 + 2 * INFO_LEN;
	return TRUE;
}
int CFW_status(void *h, uint16_t *rResult) { *rResult = ((Printer *)h)->status; return TRUE; }
int CFW_statusAll(void *h, uint8_t *rIdArray, uint16_t *rResultArray) {
	rIdArray[0] = 0;
	rResultArray[0] = ((Printer *)h)->status;
	return TRUE;
}
int CFW_resetPrinter(void *h, uint16_t *rResult) { ((Printer *)h)->status = 0; *rResult = 0; return TRUE; }
/* A firmware file starts with its record; a file shorter than one record is not firmware. */
static int readRecord(const char *filename, uint8_t *record) {
	FILE *f = filename ? fopen(filename, "rb") : NULL;
	if (!f) return FALSE;
	size_t n = fread(record, 1, INFO_LEN, f);
	fclose(f);
	return n == INFO_LEN;
}
int CFW_getFirmwareInfo(void *h, uint8_t update, const char *filename, uint8_t *rBuffer, uint32_t *rLen, uint16_t *rResult) {
	(void)h;
	if ((update != FIRM_MAIN && update != FIRM_PARAM) || *rLen < INFO_LEN || !readRecord(filename, rBuffer)) {
		*rResult = 1;
		return FALSE;
	}
	*rLen = INFO_LEN;
	*rResult = 0;
	return TRUE;
}
int CFW_updateFirmware(void *h, uint8_t update, const char *filename, uint16_t *rResult) {
	Printer *p = h;
	uint8_t record[INFO_LEN];
	if ((update != FIRM_MAIN && update != FIRM_PARAM) || !readRecord(filename, record)) {
		*rResult = 1;
		return FALSE;
	}
	memcpy(p->firmware[update == FIRM_MAIN ? 0 : 1], record, INFO_LEN);
	*rResult = 0;
	return TRUE;
}

/* PNG of width x height RGBA pixels given bottom row first (as Unity's GetPixels32). */
static void chunk(FILE *f, const char *type, const uint8_t *data, uint32_t len) {
	uint8_t be[4] = { len >> 24, len >> 16, len >> 8, len };
	fwrite(be, 1, 4, f);
	fwrite(type, 1, 4, f);
	if (len) fwrite(data, 1, len, f);
	uLong crc = crc32(crc32(0, (const Bytef *)type, 4), data, len);
	uint8_t c[4] = { crc >> 24, crc >> 16, crc >> 8, crc };
	fwrite(c, 1, 4, f);
}
static int writePng(const char *path, int width, int height, const uint8_t *rgba) {
	size_t row = (size_t)width * 4, rawLen = (row + 1) * height;
	uint8_t *raw = malloc(rawLen);
	uLongf zLen = compressBound(rawLen);
	uint8_t *z = malloc(zLen);
	FILE *f = fopen(path, "wb");
	int ok = raw && z && f;
	if (ok) {
		for (int y = 0; y < height; ++y) {
			raw[y * (row + 1)] = 0;
			memcpy(raw + y * (row + 1) + 1, rgba + (size_t)(height - 1 - y) * row, row);
		}
		ok = compress2(z, &zLen, raw, rawLen, Z_BEST_SPEED) == Z_OK;
	}
	if (ok) {
		uint8_t ihdr[13] = { width >> 24, width >> 16, width >> 8, width, height >> 24, height >> 16, height >> 8, height, 8, 6, 0, 0, 0 };
		fwrite("\x89PNG\r\n\x1a\n", 1, 8, f);
		chunk(f, "IHDR", ihdr, 13);
		chunk(f, "IDAT", z, zLen);
		chunk(f, "IEND", NULL, 0);
	}
	if (f && fclose(f) != 0) ok = 0;
	free(raw); free(z);
	return ok;
}
/* Prints one card: writes <dir>/<name>.png and, for a holo card, <dir>/<name>_holo.png; counts the print. */
int CFW_print(void *h, const char *name, int width, int height, const uint8_t *rgba, const uint8_t *holoRgba, uint16_t *rResult) {
	Printer *p = h;
	const char *dir = getenv("PRINTDLL_OUTPUT_DIR");
	char path[4096], base[256];
	if (!dir || !*dir) dir = "prints";
	if (!p->open || width <= 0 || height <= 0 || !rgba) { *rResult = p->open ? 1 : 2000; return FALSE; }
	if (name && *name) snprintf(base, sizeof base, "%s", name);
	else snprintf(base, sizeof base, "print_%u", p->printCount + 1);
	mkdir(dir, 0777);
	snprintf(path, sizeof path, "%s/%s.png", dir, base);
	int ok = writePng(path, width, height, rgba);
	if (ok && holoRgba) {
		snprintf(path, sizeof path, "%s/%s_holo.png", dir, base);
		ok = writePng(path, width, height, holoRgba);
	}
	if (!ok) { *rResult = RESULT_WRITE_FAILED; return FALSE; }
	p->printCount++;
	if (holoRgba) p->holoCount++;
	*rResult = 0;
	return TRUE;
}
int CFW_getPrintCount(void *h, uint32_t *printCount, uint32_t *holoCount) {
	*printCount = ((Printer *)h)->printCount;
	*holoCount = ((Printer *)h)->holoCount;
	return TRUE;
}
