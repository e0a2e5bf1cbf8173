/*
 * Stand-in for InMobDev.dll, the PC-to-device link that InMobDevNative calls. There is no
 * device here: the folder named by INMOBDEV_DEVICE serves as the device's file system (the
 * device name is that folder's name, and the device path \a\b is INMOBDEV_DEVICE/a/b). With the
 * variable unset, or its folder missing, no device is connected. A PC path such as c:\x\y is
 * read as Mono reads it under MONO_IOMAP=all: the folder c:/x under the current folder.
 * Built by gcc into libInMobDev.so; strings it returns are malloc'd UTF-16, freed by Mono.
 */
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>

#define FILE_ATTRIBUTE_DIRECTORY 0x10
#define FILE_ATTRIBUTE_NORMAL 0x80
#define INVALID_HANDLE_VALUE ((void *)-1)
/* Seconds from 1601-01-01, where FILETIME counts from, to 1970-01-01. */
#define EPOCH_1601 11644473600ULL

typedef struct {
	uint32_t dwLowDateTime;
	uint32_t dwHighDateTime;
} FILETIME;

/* The layout InMobDevNative.CE_FIND_DATA declares: Name at byte 40. */
typedef struct {
	uint32_t dwFileAttributes;
	FILETIME ftCreationTime;
	FILETIME ftLastAccessTime;
	FILETIME ftLastWriteTime;
	uint32_t nFileSizeHigh;
	uint32_t nFileSizeLow;
	uint32_t dwOID;
	uint16_t cFileName[260];
} CE_FIND_DATA;

typedef struct {
	DIR *dir;
	char *folder;
} FIND;

static char *to_utf8(const uint16_t *s)
{
	size_t n = 0;
	while (s[n]) n++;
	char *out = malloc(n * 3 + 1), *p = out;
	for (size_t i = 0; i < n; i++) {
		uint32_t c = s[i];
		if (c >= 0xd800 && c < 0xdc00 && s[i + 1] >= 0xdc00 && s[i + 1] < 0xe000)
			c = 0x10000 + ((c - 0xd800) << 10) + (s[++i] - 0xdc00);
		if (c < 0x80) *p++ = c;
		else if (c < 0x800) { *p++ = 0xc0 | c >> 6; *p++ = 0x80 | (c & 0x3f); }
		else if (c < 0x10000) { *p++ = 0xe0 | c >> 12; *p++ = 0x80 | (c >> 6 & 0x3f); *p++ = 0x80 | (c & 0x3f); }
		else { *p++ = 0xf0 | c >> 18; *p++ = 0x80 | (c >> 12 & 0x3f); *p++ = 0x80 | (c >> 6 & 0x3f); *p++ = 0x80 | (c & 0x3f); }
	}
	*p = 0;
	return out;
}

/* Writes at most max - 1 UTF-16 units of s and a terminator; returns the units written. */
static size_t utf8_to_utf16(const char *s, uint16_t *out, size_t max)
{
	const unsigned char *p = (const unsigned char *)s;
	size_t n = 0;
	while (*p) {
		uint32_t c = *p++;
		int more = c >= 0xf0 ? 3 : c >= 0xe0 ? 2 : c >= 0xc0 ? 1 : 0;
		c &= more ? 0x3f >> more : 0x7f;
		while (more-- > 0 && (*p & 0xc0) == 0x80) c = c << 6 | (*p++ & 0x3f);
		if (n + (c >= 0x10000 ? 2 : 1) >= max) break;
		if (c >= 0x10000) {
			out[n++] = 0xd800 + ((c - 0x10000) >> 10);
			out[n++] = 0xdc00 + ((c - 0x10000) & 0x3ff);
		} else {
			out[n++] = c;
		}
	}
	out[n] = 0;
	return n;
}

static uint16_t *new_utf16(const char *s)
{
	size_t max = strlen(s) + 1;
	uint16_t *out = malloc(max * sizeof(uint16_t));
	utf8_to_utf16(s, out, max);
	return out;
}

static const char *device_root(void)
{
	struct stat st;
	const char *root = getenv("INMOBDEV_DEVICE");
	if (root == NULL || root[0] == 0 || stat(root, &st) != 0 || !S_ISDIR(st.st_mode)) return NULL;
	return root;
}

static void slashes(char *path)
{
	for (; *path; path++)
		if (*path == '\\') *path = '/';
}

/* Device path \a\b as INMOBDEV_DEVICE/a/b, or NULL with no device. */
static char *device_path(const uint16_t *path)
{
	const char *root = device_root();
	if (root == NULL) return NULL;
	char *rel = to_utf8(path);
	char *out = malloc(strlen(root) + strlen(rel) + 2);
	sprintf(out, "%s/%s", root, rel);
	free(rel);
	slashes(out + strlen(root));
	return out;
}

static char *pc_path(const uint16_t *path)
{
	char *out = to_utf8(path);
	slashes(out);
	return out;
}

static int copy_file(const char *from, const char *to)
{
	char buf[65536];
	size_t n;
	int ok = 1;
	if (from == NULL || to == NULL) return 0;
	FILE *in = fopen(from, "rb");
	if (in == NULL) return 0;
	FILE *out = fopen(to, "wb");
	if (out == NULL) { fclose(in); return 0; }
	while ((n = fread(buf, 1, sizeof buf, in)) > 0)
		if (fwrite(buf, 1, n, out) != n) { ok = 0; break; }
	if (ferror(in)) ok = 0;
	fclose(in);
	if (fclose(out) != 0) ok = 0;
	return ok;
}

static FILETIME to_filetime(time_t t)
{
	uint64_t v = ((uint64_t)t + EPOCH_1601) * 10000000ULL;
	FILETIME ft = { (uint32_t)v, (uint32_t)(v >> 32) };
	return ft;
}

/* Fills fd with the next entry other than "." and ".."; 0 when the folder has no more. */
static int next_entry(FIND *find, CE_FIND_DATA *fd)
{
	struct dirent *e;
	struct stat st;
	while ((e = readdir(find->dir)) != NULL) {
		if (strcmp(e->d_name, ".") == 0 || strcmp(e->d_name, "..") == 0) continue;
		char *full = malloc(strlen(find->folder) + strlen(e->d_name) + 2);
		sprintf(full, "%s/%s", find->folder, e->d_name);
		int found = stat(full, &st) == 0;
		free(full);
		if (!found) continue;
		memset(fd, 0, sizeof *fd);
		fd->dwFileAttributes = S_ISDIR(st.st_mode) ? FILE_ATTRIBUTE_DIRECTORY : FILE_ATTRIBUTE_NORMAL;
		fd->ftCreationTime = to_filetime(st.st_ctime);
		fd->ftLastAccessTime = to_filetime(st.st_atime);
		fd->ftLastWriteTime = to_filetime(st.st_mtime);
		if (!S_ISDIR(st.st_mode)) {
			fd->nFileSizeHigh = (uint32_t)((uint64_t)st.st_size >> 32);
			fd->nFileSizeLow = (uint32_t)st.st_size;
		}
		utf8_to_utf16(e->d_name, fd->cFileName, 260);
		return 1;
	}
	return 0;
}

void *InMobDev_Connect(void)
{
	const char *root = device_root();
	return root == NULL ? NULL : strdup(root);
}

void InMobDev_Disconnect(void *dev)
{
	free(dev);
}

uint16_t *InMobDev_GetDeviceName(void *dev)
{
	char *root = strdup(dev);
	size_t len = strlen(root);
	while (len > 1 && root[len - 1] == '/') root[--len] = 0;
	uint16_t *out = new_utf16(strrchr(root, '/') ? strrchr(root, '/') + 1 : root);
	free(root);
	return out;
}

/* Lists the folder of "\folder\*" or "\folder\*.*"; other patterns match nothing. */
void *InMobDev_FindFirstFile(void *dev, const uint16_t *pattern, CE_FIND_DATA *fd)
{
	if (dev == NULL) return INVALID_HANDLE_VALUE;
	char *path = device_path(pattern);
	if (path == NULL) return INVALID_HANDLE_VALUE;
	char *last = strrchr(path, '/');
	if (strcmp(last + 1, "*") != 0 && strcmp(last + 1, "*.*") != 0) {
		free(path);
		return INVALID_HANDLE_VALUE;
	}
	*last = 0;
	FIND *find = malloc(sizeof *find);
	find->folder = path;
	find->dir = opendir(path);
	if (find->dir != NULL && next_entry(find, fd)) return find;
	if (find->dir != NULL) closedir(find->dir);
	free(path);
	free(find);
	return INVALID_HANDLE_VALUE;
}

int InMobDev_FindNextFile(void *dev, FIND *find, CE_FIND_DATA *fd)
{
	return next_entry(find, fd);
}

int InMobDev_FindClose(void *dev, FIND *find)
{
	closedir(find->dir);
	free(find->folder);
	free(find);
	return 1;
}

/* "512 bytes" below 1 KB, else one decimal place of KB, MB or GB: "17.6 KB". */
uint16_t *InMobDev_FileSizeToString(uint32_t high, uint32_t low)
{
	static const char *units[] = { "KB", "MB", "GB", "TB" };
	uint64_t size = (uint64_t)high << 32 | low;
	char text[64];
	if (size < 1024) {
		snprintf(text, sizeof text, "%u bytes", (unsigned)size);
	} else {
		double v = size / 1024.0;
		int u = 0;
		while (v >= 1024 && u < 3) { v /= 1024; u++; }
		snprintf(text, sizeof text, "%.1f %s", v, units[u]);
	}
	return new_utf16(text);
}

/* "2026-12-14 17:46", in UTC. */
uint16_t *InMobDev_FileDateTimeToString(FILETIME ft)
{
	uint64_t v = (uint64_t)ft.dwHighDateTime << 32 | ft.dwLowDateTime;
	time_t t = (time_t)(v / 10000000ULL - EPOCH_1601);
	struct tm tm;
	char text[32];
	gmtime_r(&t, &tm);
	strftime(text, sizeof text, "%Y-%m-%d %H:%M", &tm);
	return new_utf16(text);
}

int InMobDev_CopyFileFromDevice(const uint16_t *deviceFile, const uint16_t *destination)
{
	char *from = device_path(deviceFile), *to = pc_path(destination);
	int ok = copy_file(from, to);
	free(from);
	free(to);
	return ok;
}

int InMobDev_CopyFileToDevice(const uint16_t *computerFile, const uint16_t *destination)
{
	char *from = pc_path(computerFile), *to = device_path(destination);
	int ok = copy_file(from, to);
	free(from);
	free(to);
	return ok;
}
