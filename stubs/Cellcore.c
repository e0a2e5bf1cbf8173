/*
 * Stand-in for Cellcore.dll's lineGetGeneralInfo, which asks the phone for its identity. There
 * is no phone here: the serial number comes from CELLCORE_SERIAL. It fills the caller's
 * LINEGENERALINFO (total size at byte 0, needed and used sizes at 4 and 8, serial number size
 * and offset at 36 and 40) with the serial as UTF-16 after the fixed part. With the variable
 * unset or empty it fails, as a phone in flight mode does. Built by gcc into libCellcore.so.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define LINEGENERALINFO_SIZE 52
#define LINEERR_OPERATIONFAILED ((int32_t)0x80000048)
#define LINEERR_STRUCTURETOOSMALL ((int32_t)0x8000004D)

static void put32(uint8_t *info, int at, uint32_t value)
{
	memcpy(info + at, &value, sizeof value);
}

int32_t lineGetGeneralInfo(void *hLine, uint8_t *info)
{
	const char *serial = getenv("CELLCORE_SERIAL");
	uint32_t total, size;
	(void)hLine;
	if (serial == NULL || serial[0] == 0) return LINEERR_OPERATIONFAILED;
	memcpy(&total, info, sizeof total);
	size = (uint32_t)strlen(serial) * 2;
	put32(info, 4, LINEGENERALINFO_SIZE + size);
	if (total < LINEGENERALINFO_SIZE + size) return LINEERR_STRUCTURETOOSMALL;
	put32(info, 8, LINEGENERALINFO_SIZE + size);
	put32(info, 36, size);
	put32(info, 40, LINEGENERALINFO_SIZE);
	/* A serial number is digits and letters: each byte widens to one UTF-16 unit. */
	for (uint32_t i = 0; i < size / 2; i++) {
		info[LINEGENERALINFO_SIZE + 2 * i] = (uint8_t)serial[i];
		info[LINEGENERALINFO_SIZE + 2 * i + 1] = 0;
	}
	return 0;
}
