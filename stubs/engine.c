/* Stand-in for the native anti-spam engine library, which is outside code that no registry serves.
 * It exports the loader entry point, checks that the folders in the load parameters exist, and
 * creates a loader object that counts its releases. The loader is kept after its release so that
 * its counts can be read; when the library is unloaded it notes how often the loader had been
 * released by then. */
#include <stdint.h>
#include <stdlib.h>
#include <sys/stat.h>

#define KAS_E_NOT_FOUND ((int32_t)0x80040002u)
#define KAS_E_OUT_OF_MEMORY ((int32_t)0x80040003u)

typedef struct { const uint16_t *chars; uint64_t length; } wide_string;
typedef struct { const wide_string *temp_folder; const wide_string *bases_folder; } engine_params;
typedef struct { const wide_string *temp_folder; const wide_string *compiled_bases_file_path; } compiler_params;

typedef struct loader {
	void (*release)(struct loader *);
	int32_t release_count;
	int32_t release_order;
	int32_t releases_at_unload;
} loader;

static loader *last_loader;

static void release_loader(loader *l)
{
	l->release_count++;
}

__attribute__((destructor)) static void unload(void)
{
	if (last_loader)
		last_loader->releases_at_unload = last_loader->release_count;
}

/* The path is UTF-16; the file system takes UTF-8. */
static int is_folder(const wide_string *path)
{
	char utf8[4096];
	size_t n = 0;
	for (uint64_t i = 0; i < path->length; i++) {
		uint32_t c = path->chars[i];
		if (c >= 0xD800 && c < 0xDC00 && i + 1 < path->length)
			c = 0x10000 + ((c - 0xD800) << 10) + (path->chars[++i] - 0xDC00);
		if (n + 5 > sizeof utf8)
			return 0;
		if (c < 0x80) {
			utf8[n++] = (char)c;
		} else if (c < 0x800) {
			utf8[n++] = (char)(0xC0 | c >> 6);
			utf8[n++] = (char)(0x80 | (c & 0x3F));
		} else if (c < 0x10000) {
			utf8[n++] = (char)(0xE0 | c >> 12);
			utf8[n++] = (char)(0x80 | (c >> 6 & 0x3F));
			utf8[n++] = (char)(0x80 | (c & 0x3F));
		} else {
			utf8[n++] = (char)(0xF0 | c >> 18);
			utf8[n++] = (char)(0x80 | (c >> 12 & 0x3F));
			utf8[n++] = (char)(0x80 | (c >> 6 & 0x3F));
			utf8[n++] = (char)(0x80 | (c & 0x3F));
		}
	}
	utf8[n] = 0;
	struct stat st;
	return stat(utf8, &st) == 0 && S_ISDIR(st.st_mode);
}

int32_t kas_create_loader(const engine_params *engine, const compiler_params *compiler, loader **result)
{
	if (!is_folder(engine->bases_folder) || !is_folder(engine->temp_folder) || !is_folder(compiler->temp_folder))
		return KAS_E_NOT_FOUND;
	loader *l = calloc(1, sizeof *l);
	if (!l)
		return KAS_E_OUT_OF_MEMORY;
	l->release = release_loader;
	last_loader = l;
	*result = l;
	return 0;
}
