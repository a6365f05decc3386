/*
 * STAND-IN for ms_scada_native.dll, the ScadaPro product's native library (its live SCADA server,
 * data logger archive, replication store and exporter), which this machine does not have.
 * It exports every function that the wrappers in Telrelor.Scada declare and computes its answers
 * from plain text files in one data folder, named by the environment variable SCADA_STUB_DATA
 * (default: stubs/data). See stubs/README.md for the file formats.
 * Subscriber logger keys are a licence facility of the product: this stand-in always refuses them.
 */
#include <ctype.h>
#include <pthread.h>
#include <dirent.h>
#include <math.h>
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <time.h>

#define MAXCH 512
#define PATHLEN 1024

/* ---------------------------------------------------------------- helpers */

static const char *data_dir(void)
{
	const char *d = getenv("SCADA_STUB_DATA");
	return d && *d ? d : "stubs/data";
}

static int setting(const char *key, char *val, size_t size);
char *GetDir(const char *server, const char *name);

/* Windows paths from the callers: the path tokens are substituted, backslashes become slashes, and
 * the product's own folder on any drive (X:\<product_name>) is the data folder */
static void norm(char *dst, const char *src)
{
	char product[128] = "ScadaPro", tmp[PATHLEN];
	size_t o = 0;
	setting("product_name", product, sizeof product);
	/* the product's path tokens: %p the product name, %s the local server */
	for (const char *p = src ? src : ""; *p && o < PATHLEN - 130; p++) {
		if (*p == '%' && (p[1] == 'p' || p[1] == 's')) {
			o += (size_t)snprintf(dst + o, PATHLEN - o, "%s", p[1] == 'p' ? product : "LOCALHOST");
			p++;
		} else dst[o++] = *p == '\\' ? '/' : *p;
	}
	dst[o] = 0;
	size_t n = strlen(dst), pl;
	while (n > 1 && dst[n - 1] == '/') dst[--n] = 0;
	if (isalpha((unsigned char)dst[0]) && dst[1] == ':' && dst[2] == '/') {
		pl = strlen(product);
		if (!strncasecmp(dst + 3, product, pl) && (dst[3 + pl] == '/' || !dst[3 + pl]))
			snprintf(tmp, sizeof tmp, "%s%s", data_dir(), dst + 3 + pl);
		else
			snprintf(tmp, sizeof tmp, "%s", dst + 2);
		snprintf(dst, PATHLEN, "%s", tmp);
	}
}

static int is_dir(const char *p)
{
	struct stat st;
	return stat(p, &st) == 0 && S_ISDIR(st.st_mode);
}

static int is_file(const char *p)
{
	struct stat st;
	return stat(p, &st) == 0 && S_ISREG(st.st_mode);
}

/* returned strings live in a small ring of buffers: the callers copy them at once */
static char *ret_str(const char *s)
{
	static char ring[8][4096];
	static int next;
	char *b = ring[next++ % 8];
	snprintf(b, sizeof ring[0], "%s", s ? s : "");
	return b;
}

static void chomp(char *s)
{
	size_t n = strlen(s);
	while (n && (s[n - 1] == '\n' || s[n - 1] == '\r')) s[--n] = 0;
}

/* key=value files */
static int ini_get(const char *file, const char *key, char *val, size_t size)
{
	FILE *f = fopen(file, "r");
	char line[4096];
	size_t kl = strlen(key);
	int found = 0;
	if (!f) return 0;
	while (!found && fgets(line, sizeof line, f)) {
		chomp(line);
		if (strncasecmp(line, key, kl) == 0 && line[kl] == '=') {
			snprintf(val, size, "%s", line + kl + 1);
			found = 1;
		}
	}
	fclose(f);
	return found;
}

static int ini_set(const char *file, const char *key, const char *val)
{
	char lines[256][512];
	int n = 0, done = 0;
	size_t kl = strlen(key);
	FILE *f = fopen(file, "r");
	if (f) {
		while (n < 256 && fgets(lines[n], sizeof lines[0], f)) {
			chomp(lines[n]);
			if (strncasecmp(lines[n], key, kl) == 0 && lines[n][kl] == '=') {
				snprintf(lines[n], sizeof lines[0], "%s=%s", key, val);
				done = 1;
			}
			n++;
		}
		fclose(f);
	}
	if (!done && n < 256) snprintf(lines[n++], sizeof lines[0], "%s=%s", key, val);
	if (!(f = fopen(file, "w"))) return 0;
	for (int i = 0; i < n; i++) fprintf(f, "%s\n", lines[i]);
	fclose(f);
	return 1;
}

static int setting(const char *key, char *val, size_t size)
{
	char file[PATHLEN];
	snprintf(file, sizeof file, "%s/settings.ini", data_dir());
	return ini_get(file, key, val, size);
}

static int setting_int(const char *key, int def)
{
	char v[64];
	return setting(key, v, sizeof v) ? atoi(v) : def;
}

/* ---------------------------------------------------------------- channels */

typedef struct {
	char prefix[8];
	int no, dig;
	char tag[20], desc[40], units[16], on[33], off[33], himsg[33], lomsg[33];
	float value, al_lo, al_hi, wn_lo, wn_hi;
	int has_al_lo, has_al_hi, has_wn_lo, has_wn_hi, alarm_state, error;
} chan_t;

static chan_t chans[MAXCH];
static int nchans;
static time_t chans_time;

/* the channel table is shared: a caller holds the lock from loading it until it returns (the
 * dashboards' timers call from their own threads) */
static pthread_mutex_t chans_lock = PTHREAD_MUTEX_INITIALIZER;
static int lock_channels(void) { pthread_mutex_lock(&chans_lock); return 1; }
static void unlock_channels(int *locked) { pthread_mutex_unlock(&chans_lock); }
#define USE_CHANNELS(server) int channels_locked __attribute__((cleanup(unlock_channels))) = lock_channels(); load_channels(server)

static void chan_file(const char *server, char *file)
{
	snprintf(file, PATHLEN, "%s/channels-%s.txt", data_dir(), server ? server : "");
	for (char *p = file + strlen(data_dir()); *p; p++) *p = (char)tolower((unsigned char)*p);
	if (!server || !*server || !strcmp(server, ".") || !is_file(file))
		snprintf(file, PATHLEN, "%s/channels.txt", data_dir());
}

static int limit(const char *s, float *v)
{
	if (!s || !*s) return 0;
	*v = strtof(s, NULL);
	return 1;
}

/* one channel a line, fields split by '|':
 *   prefix|no|an|tag|desc|units|value|al_lo|al_hi|wn_lo|wn_hi|error|al_hi_message|al_lo_message
 *   prefix|no|dig|tag|desc|on_desc|off_desc|state|alarm_state|error|al_message */
static void load_channels(const char *server)
{
	char file[PATHLEN], line[1024];
	struct stat st;
	chan_file(server, file);
	nchans = 0;
	chans_time = stat(file, &st) == 0 ? st.st_mtime : 0;
	FILE *f = fopen(file, "r");
	if (!f) return;
	while (nchans < MAXCH && fgets(line, sizeof line, f)) {
		char *fld[16] = {0};
		int n = 0;
		chomp(line);
		if (!*line || *line == '#') continue;
		for (char *p = line; n < 16; n++) {
			fld[n] = p;
			if (!(p = strchr(p, '|'))) { n++; break; }
			*p++ = 0;
		}
		chan_t *c = &chans[nchans];
		memset(c, 0, sizeof *c);
		c->alarm_state = -1;
		snprintf(c->prefix, sizeof c->prefix, "%s", fld[0]);
		c->no = fld[1] ? atoi(fld[1]) : 0;
		c->dig = fld[2] && !strcasecmp(fld[2], "dig");
		snprintf(c->tag, sizeof c->tag, "%s", fld[3] ? fld[3] : "");
		snprintf(c->desc, sizeof c->desc, "%s", fld[4] ? fld[4] : "");
		if (c->dig) {
			snprintf(c->on, sizeof c->on, "%s", fld[5] ? fld[5] : "ON");
			snprintf(c->off, sizeof c->off, "%s", fld[6] ? fld[6] : "OFF");
			c->value = fld[7] ? strtof(fld[7], NULL) : 0;
			if (fld[8] && *fld[8]) c->alarm_state = atoi(fld[8]);
			c->error = fld[9] ? atoi(fld[9]) : 0;
			snprintf(c->himsg, sizeof c->himsg, "%s", fld[10] ? fld[10] : "");
		} else {
			snprintf(c->units, sizeof c->units, "%s", fld[5] ? fld[5] : "");
			c->value = fld[6] ? strtof(fld[6], NULL) : 0;
			c->has_al_lo = limit(fld[7], &c->al_lo);
			c->has_al_hi = limit(fld[8], &c->al_hi);
			c->has_wn_lo = limit(fld[9], &c->wn_lo);
			c->has_wn_hi = limit(fld[10], &c->wn_hi);
			c->error = fld[11] ? atoi(fld[11]) : 0;
			snprintf(c->himsg, sizeof c->himsg, "%s", fld[12] ? fld[12] : "");
			snprintf(c->lomsg, sizeof c->lomsg, "%s", fld[13] ? fld[13] : "");
		}
		nchans++;
	}
	fclose(f);
}

static void opt(FILE *f, int has, float v)
{
	if (has) fprintf(f, "|%.9g", v); else fprintf(f, "|");
}

static void save_channels(const char *server)
{
	char file[PATHLEN];
	chan_file(server, file);
	FILE *f = fopen(file, "w");
	if (!f) return;
	for (int i = 0; i < nchans; i++) {
		chan_t *c = &chans[i];
		if (c->dig) {
			fprintf(f, "%s|%d|dig|%s|%s|%s|%s|%d|", c->prefix, c->no, c->tag, c->desc, c->on, c->off, (int)c->value);
			if (c->alarm_state >= 0) fprintf(f, "%d", c->alarm_state);
			fprintf(f, "|%d|%s\n", c->error, c->himsg);
		} else {
			fprintf(f, "%s|%d|an|%s|%s|%s|%.9g", c->prefix, c->no, c->tag, c->desc, c->units, c->value);
			opt(f, c->has_al_lo, c->al_lo); opt(f, c->has_al_hi, c->al_hi);
			opt(f, c->has_wn_lo, c->wn_lo); opt(f, c->has_wn_hi, c->wn_hi);
			fprintf(f, "|%d|%s|%s\n", c->error, c->himsg, c->lomsg);
		}
	}
	fclose(f);
}

static chan_t *find_chan(const char *prefix, int no)
{
	for (int i = 0; i < nchans; i++)
		if (chans[i].no == no && !strcasecmp(chans[i].prefix, prefix)) return &chans[i];
	return NULL;
}

static int in_alarm(const chan_t *c)
{
	if (c->dig) return c->alarm_state >= 0 && (int)c->value == c->alarm_state;
	return (c->has_al_hi && c->value > c->al_hi) || (c->has_al_lo && c->value < c->al_lo);
}

/* D_STATUS bits as Channels.CopyByteToDSTATUS reads them */
static uint16_t status_bits(const chan_t *c)
{
	if (!c) return 1 << 5;
	int al = in_alarm(c);
	return (uint16_t)(((c->dig ? (int)c->value != 0 : 1) << 0) | (al << 1) | (al << 6)
		| ((c->error != 0) << 5) | ((!c->dig) << 7));
}

/* walks a channel string "A,1,2,D,1": calls back for each prefix and each channel */
typedef void (*chan_cb)(const char *prefix, int no, int is_prefix, void *ctx);

static void walk_channels(const char *list, chan_cb cb, void *ctx)
{
	char buf[8192], prefix[8] = "";
	snprintf(buf, sizeof buf, "%s", list ? list : "");
	for (char *tok = strtok(buf, ","); tok; tok = strtok(NULL, ",")) {
		while (*tok == ' ') tok++;
		if (isalpha((unsigned char)*tok)) {
			snprintf(prefix, sizeof prefix, "%s", tok);
			cb(prefix, 0, 1, ctx);
		} else if (isdigit((unsigned char)*tok)) {
			cb(prefix, atoi(tok), 0, ctx);
		}
	}
}

typedef struct { unsigned char *out; int off; } wbuf;

static void put_time(wbuf *w)
{
	int32_t t = (int32_t)chans_time;
	int16_t ms = 0;
	memcpy(w->out + w->off, &t, 4);
	memcpy(w->out + w->off + 4, &ms, 2);
	w->off += 6;
}

static void values_cb(const char *prefix, int no, int is_prefix, void *ctx)
{
	wbuf *w = ctx;
	if (is_prefix) { put_time(w); return; }
	chan_t *c = find_chan(prefix, no);
	uint16_t st = status_bits(c);
	memcpy(w->out + w->off, &st, 2);
	if ((st & (1 << 5)) || c->dig) { w->off += 4; return; }
	memcpy(w->out + w->off + 4, &c->value, 4);
	w->off += 8;
}

int MSGetChannelValues(const char *host, const char *args, unsigned char *result)
{
	wbuf w = { result, 2 };
	USE_CHANNELS(host);
	result[0] = '1';
	walk_channels(args, values_cb, &w);
	return 1;
}

static void put_str(unsigned char *at, const char *s, int size)
{
	strncpy((char *)at, s, (size_t)size);
}

static void configs_cb(const char *prefix, int no, int is_prefix, void *ctx)
{
	wbuf *w = ctx;
	if (is_prefix) { put_time(w); return; }
	unsigned char *o = w->out + w->off;
	chan_t *c = find_chan(prefix, no);
	w->off += 216;
	if (!c) return;
	int32_t type = c->dig;
	size_t tl = strlen(c->tag), dl = strlen(c->desc);
	put_str(o, c->tag, 8);
	if (tl > 8) put_str(o + 138, c->tag + 8, 4);
	if (tl > 12) put_str(o + 158, c->tag + 12, 3);
	put_str(o + 8, c->desc, 16);
	if (dl > 16) put_str(o + 142, c->desc + 16, 16);
	memcpy(o + 24, &type, 4);
	if (c->dig) {
		uint16_t bits = 1 | ((c->alarm_state >= 0) << 3) | ((c->alarm_state > 0) << 5);
		memcpy(o + 28, &bits, 2);
		put_str(o + 32, c->on, 32);
		put_str(o + 64, c->off, 32);
		put_str(o + 97, c->himsg, 32);
	} else {
		uint16_t bits = 1 | (c->has_al_hi << 2) | (c->has_al_lo << 5) | (c->has_wn_hi << 11) | (c->has_wn_lo << 12);
		float one = 1, zero = 0;
		memcpy(o + 28, &bits, 2);
		put_str(o + 32, c->units, 4);
		if (strlen(c->units) > 4) put_str(o + 161, c->units + 4, 4);
		memcpy(o + 36, &one, 4);
		memcpy(o + 40, &zero, 4);
		memcpy(o + 52, &c->al_hi, 4);
		memcpy(o + 60, &c->al_lo, 4);
		put_str(o + 74, c->himsg, 23);
		put_str(o + 97, c->lomsg, 32);
		memcpy(o + 176, &c->wn_hi, 4);
		memcpy(o + 180, &c->wn_lo, 4);
	}
}

int MSGetChannelConfigs(const char *host, const char *args, unsigned char *result)
{
	wbuf w = { result, 2 };
	USE_CHANNELS(host);
	result[0] = '1';
	walk_channels(args, configs_cb, &w);
	return 1;
}

int MSGetSources(const char *host, char *result)
{
	USE_CHANNELS(host);
	result[0] = 0;
	for (int i = 0; i < nchans; i++) {
		char key[12];
		snprintf(key, sizeof key, ",%s,", chans[i].prefix);
		char probe[8200];
		snprintf(probe, sizeof probe, ",%s,", result);
		if (strstr(probe, key)) continue;
		if (*result) strcat(result, ",");
		strcat(result, chans[i].prefix);
	}
	return 1;
}

/* native layouts of PointStructures.cs (Pack = 4) */
#pragma pack(push, 4)
typedef struct { int32_t an_dig, error_status, status, ev_tog, event_status, al_tog, alarm, unack; } D_STATUS;
typedef struct {
	int32_t enabled, ev_on, al_hi_on, hs_hi_on, common_hi, al_lo_on, hs_lo_on, common_lo, sig_on, ref_on,
		scale_on, wn_hi_on, wn_lo_on, al_er_on, common_er, dummy1;
	char units[12];
	float scale, offset, ev_high, ev_low, al_high, hs_high, al_low, hs_low, sig_change;
	char al_hi_message[32], al_lo_message[32];
	int32_t al_hi_priority, al_lo_priority; /* Int32 fields marshalled as U2 take 4 bytes under Mono */
	char extra_tag1[4], extra_desc[16], extra_tag2[3], extra_units[4];
	int32_t al_er_priority;
	uint16_t al_er_delay;
	float sc_high, sc_low, wn_high, wn_low;
	uint16_t al_hi_delay, al_lo_delay;
} AN_CONFIG;
typedef struct {
	int32_t enabled, common, ev_on, al_on, ev_stat, al_stat, al_er_on, common_er;
	char on_desc[32], off_desc[32];
	int32_t al_priority;
	char al_message[32];
	int32_t al_er_priority;
	uint16_t al_er_delay, al_delay;
} DIG_CONFIG;
typedef struct {
	char tag[19], desc[36];
	int32_t type;
	AN_CONFIG an;
	DIG_CONFIG dig;
} CHAN_CONFIG;
#pragma pack(pop)

int rem_read_an(const char *server, const char *prefix, int first, int last, float *values)
{
	int n = 0;
	USE_CHANNELS(server);
	for (int no = first; no <= last; no++, n++) {
		chan_t *c = find_chan(prefix, no);
		values[n] = c && !c->error ? c->value : NAN;
	}
	return n;
}

int rem_read_stat(const char *server, const char *prefix, int first, int last, D_STATUS *st)
{
	int n = 0;
	USE_CHANNELS(server);
	for (int no = first; no <= last; no++, n++) {
		uint16_t b = status_bits(find_chan(prefix, no));
		D_STATUS s = { b >> 7 & 1, b >> 5 & 1, b & 1, 0, 0, b >> 1 & 1, b >> 1 & 1, b >> 6 & 1 };
		st[n] = s;
	}
	return n;
}

int rem_read_config(const char *server, const char *prefix, int first, int last, CHAN_CONFIG *conf)
{
	int n = 0;
	USE_CHANNELS(server);
	for (int no = first; no <= last; no++, n++) {
		chan_t *c = find_chan(prefix, no);
		CHAN_CONFIG *o = &conf[n];
		memset(o, 0, sizeof *o);
		if (!c) continue;
		snprintf(o->tag, sizeof o->tag, "%s", c->tag);
		snprintf(o->desc, sizeof o->desc, "%s", c->desc);
		o->type = c->dig;
		if (c->dig) {
			o->dig.enabled = 1;
			o->dig.al_on = c->alarm_state >= 0;
			o->dig.al_stat = c->alarm_state > 0;
			snprintf(o->dig.on_desc, 32, "%s", c->on);
			snprintf(o->dig.off_desc, 32, "%s", c->off);
			snprintf(o->dig.al_message, 32, "%s", c->himsg);
		} else {
			o->an.enabled = 1;
			o->an.scale = 1;
			o->an.al_hi_on = c->has_al_hi; o->an.al_high = c->al_hi;
			o->an.al_lo_on = c->has_al_lo; o->an.al_low = c->al_lo;
			o->an.wn_hi_on = c->has_wn_hi; o->an.wn_high = c->wn_hi;
			o->an.wn_lo_on = c->has_wn_lo; o->an.wn_low = c->wn_lo;
			snprintf(o->an.units, 12, "%s", c->units);
			snprintf(o->an.al_hi_message, 32, "%s", c->himsg);
			snprintf(o->an.al_lo_message, 32, "%s", c->lomsg);
		}
	}
	return n;
}

int rem_write_an(const char *server, const char *prefix, int first, int last, float *values)
{
	int n = 0;
	USE_CHANNELS(server);
	for (int no = first; no <= last; no++, n++) {
		chan_t *c = find_chan(prefix, no);
		if (!c || c->dig) return 0;
		c->value = values[n];
	}
	save_channels(server);
	return n;
}

int rem_write_dig(const char *server, const char *prefix, int first, int last, D_STATUS *st)
{
	int n = 0;
	USE_CHANNELS(server);
	for (int no = first; no <= last; no++, n++) {
		chan_t *c = find_chan(prefix, no);
		if (!c || !c->dig) return 0;
		c->value = st[n].status ? 1 : 0;
	}
	save_channels(server);
	return n;
}

int rem_write_config(const char *server, const char *prefix, int first, int last, CHAN_CONFIG *conf)
{
	int n = 0;
	USE_CHANNELS(server);
	for (int no = first; no <= last; no++, n++) {
		chan_t *c = find_chan(prefix, no);
		CHAN_CONFIG *i = &conf[n];
		if (!c) return 0;
		snprintf(c->tag, sizeof c->tag, "%s", i->tag);
		snprintf(c->desc, sizeof c->desc, "%s", i->desc);
		if (c->dig) {
			snprintf(c->on, sizeof c->on, "%.32s", i->dig.on_desc);
			snprintf(c->off, sizeof c->off, "%.32s", i->dig.off_desc);
			c->alarm_state = i->dig.al_on ? (i->dig.al_stat != 0) : -1;
		} else {
			snprintf(c->units, sizeof c->units, "%.12s", i->an.units);
			c->has_al_hi = i->an.al_hi_on != 0; c->al_hi = i->an.al_high;
			c->has_al_lo = i->an.al_lo_on != 0; c->al_lo = i->an.al_low;
			c->has_wn_hi = i->an.wn_hi_on != 0; c->wn_hi = i->an.wn_high;
			c->has_wn_lo = i->an.wn_lo_on != 0; c->wn_lo = i->an.wn_low;
		}
	}
	save_channels(server);
	return n;
}

/* ---------------------------------------------------------------- folders */

/* a named product folder (settings "dir." + name, e.g. dir.ORC_WEBHMI=WEBHMI): for a path, the
 * nearest folder of that name at or above it; else, or when none is found, the data folder's own */
char *GetDir(const char *server, const char *name)
{
	char sub[256], path[PATHLEN], key[128], probe[PATHLEN * 2];
	snprintf(key, sizeof key, "dir.%s", name ? name : "");
	if (!setting(key, sub, sizeof sub)) snprintf(sub, sizeof sub, "%s", name ? name : "");
	norm(path, server);
	if (strchr(path, '/')) {
		for (;;) {
			snprintf(probe, sizeof probe, "%s/%s", path, sub);
			if (is_dir(probe)) return ret_str(probe);
			char *slash = strrchr(path, '/');
			if (!slash || slash == path) break;
			*slash = 0;
		}
	}
	snprintf(probe, sizeof probe, "%s/%s", data_dir(), sub);
	return ret_str(probe);
}

/* ---------------------------------------------------------------- system requests */

typedef struct { int32_t time; int16_t ms, us; } time_et;
typedef struct { uint16_t Year, Month, DayOfWeek, Day, Hour, Minute, Second, Milliseconds; } SYSTEMTIME;
typedef struct {
	int32_t Bias;
	uint16_t StandardName[32];
	SYSTEMTIME StandardDate;
	int32_t StandardBias;
	uint16_t DaylightName[32];
	SYSTEMTIME DaylightDate;
	int32_t DaylightBias;
} TIME_ZONE_INFORMATION;

static int system_enabled = 1;

int Enable_System(const char *host) { system_enabled = 1; return 1; }
int Disable_System(const char *host) { system_enabled = 0; return 1; }
int Get_System_Status(const char *host) { return system_enabled; }
int System_Opened(const char *host) { return 1; }

static void now_et(time_et *t)
{
	struct timespec ts;
	clock_gettime(CLOCK_REALTIME, &ts);
	t->time = (int32_t)ts.tv_sec;
	t->ms = (int16_t)(ts.tv_nsec / 1000000);
	t->us = (int16_t)(ts.tv_nsec / 1000 % 1000);
}

int Get_System_Time(const char *host, time_et *t)
{
	now_et(t);
	return 1;
}

/* time zone from settings: timezone.bias (minutes, UTC = local + bias) and timezone.name */
int Get_System_Time_And_TimeZone_Info(const char *host, time_et *t, TIME_ZONE_INFORMATION *tz)
{
	char name[64] = "Coordinated Universal Time";
	now_et(t);
	memset(tz, 0, sizeof *tz);
	tz->Bias = setting_int("timezone.bias", 0);
	setting("timezone.name", name, sizeof name);
	for (int i = 0; i < 31 && name[i]; i++) tz->StandardName[i] = tz->DaylightName[i] = (uint16_t)name[i];
	return 1;
}

int Store_Get_System_Time(int conn, const char *host, time_et *t) { return Get_System_Time(host, t); }
int Store_Get_System_Time_And_TimeZone_Info(int conn, const char *host, time_et *t, TIME_ZONE_INFORMATION *tz)
{
	return Get_System_Time_And_TimeZone_Info(host, t, tz);
}

/* ---------------------------------------------------------------- substitution */

static void substitute(const char *server, char *dst, const char *src, int size, int delimited)
{
	char product[128] = "ScadaPro", out[8192] = "";
	size_t o = 0;
	setting("product_name", product, sizeof product);
	int channels_locked __attribute__((cleanup(unlock_channels))) = lock_channels();
	if (delimited) load_channels(server);
	for (const char *p = src ? src : ""; *p && o < sizeof out - 64; p++) {
		char piece[128] = "";
		if (*p == '%' && (p[1] == 'p' || p[1] == 's')) {
			snprintf(piece, sizeof piece, "%s", p[1] == 'p' ? product
				: (!server || !*server || !strcmp(server, ".")) ? "LOCALHOST" : server);
			p++;
		} else if (delimited && *p == '{' && strchr(p, '}')) {
			char pre[8] = "";
			int no = 0, len = 0;
			if (sscanf(p + 1, "%7[A-Za-z]%d}%n", pre, &no, &len) == 2 && len) {
				chan_t *c = find_chan(pre, no);
				if (c && c->dig) snprintf(piece, sizeof piece, "%s", c->value != 0 ? c->on : c->off);
				else if (c) snprintf(piece, sizeof piece, "%g", c->value);
				p += len;
			} else piece[0] = *p, piece[1] = 0;
		} else piece[0] = *p, piece[1] = 0;
		o += (size_t)snprintf(out + o, sizeof out - o, "%s", piece);
	}
	snprintf(dst, (size_t)(size > 0 ? size : 1), "%s", out);
}

/* %p: product name, %s: server name */
void Substitute_Text(const char *server, char *dst, const char *src, int size) { substitute(server, dst, src, size, 0); }
/* as Substitute_Text, and {PrefixNumber} becomes that channel's current value */
void Substitute_Delimited_Text(const char *server, char *dst, const char *src, int size) { substitute(server, dst, src, size, 1); }
/* as Substitute_Text, for a path: backslashes become slashes */
void Substitute_Text_Path(const char *server, char *dst, const char *src, int size)
{
	char tmp[PATHLEN];
	substitute(server, dst, src, size, 0);
	norm(tmp, dst);
	snprintf(dst, (size_t)(size > 0 ? size : 1), "%s", tmp);
}

/* ---------------------------------------------------------------- logs */

/* a log is a folder holding data.csv ("Time,A1,A2,D1" then one row a log, time in seconds since
 * 1970 with an optional fraction), text.txt ("seconds|text" a line) and a file named "live" while
 * it is logging */
typedef struct {
	char dir[PATHLEN];
	int rows, cols;
	char names[64][12];
	double *times;
	float *vals;
} log_t;

static void free_log(log_t *l) { free(l->times); free(l->vals); }

static int load_log(const char *server, log_t *l)
{
	char file[PATHLEN + 16], line[8192];
	int cap = 0;
	memset(l, 0, sizeof *l);
	/* the local server (no path) stands for its own current log */
	norm(l->dir, !server || !*server || !strcmp(server, ".") || !strcasecmp(server, "LOCALHOST") ? GetDir(".", "ORC_LOGGED_DATA") : server);
	snprintf(file, sizeof file, "%s/data.csv", l->dir);
	FILE *f = fopen(file, "r");
	if (!f) return 0;
	if (fgets(line, sizeof line, f)) {
		chomp(line);
		char *tok = strtok(line, ",");
		for (tok = strtok(NULL, ","); tok && l->cols < 64; tok = strtok(NULL, ","))
			snprintf(l->names[l->cols++], 12, "%s", tok);
	}
	while (fgets(line, sizeof line, f)) {
		char *p = line, *e;
		if (l->rows == cap) {
			cap = cap ? cap * 2 : 256;
			l->times = realloc(l->times, sizeof(double) * cap);
			l->vals = realloc(l->vals, sizeof(float) * cap * (l->cols ? l->cols : 1));
		}
		l->times[l->rows] = strtod(p, &e);
		if (e == p) continue;
		for (int c = 0; c < l->cols; c++) {
			p = e;
			if (*p == ',') p++;
			float v = strtof(p, &e);
			l->vals[l->rows * l->cols + c] = e == p ? NAN : v;
		}
		l->rows++;
	}
	fclose(f);
	return 1;
}

static int log_live(const log_t *l)
{
	char file[PATHLEN + 8];
	snprintf(file, sizeof file, "%s/live", l->dir);
	return is_file(file);
}

static void to_et(double t, time_et *et)
{
	et->time = (int32_t)floor(t);
	et->ms = (int16_t)lround((t - floor(t)) * 1000);
	if (et->ms >= 1000) et->time++, et->ms -= 1000;
	et->us = 0;
}

static double from_et(const time_et *et) { return et->time + et->ms / 1000.0; }

/* the rows [*first, *last) between the times asked; fills in the times not asked */
static void range(const log_t *l, int bStart, time_et *start, int bStop, time_et *stop, int *first, int *last)
{
	double s = bStart ? from_et(start) : -1e300, e = bStop ? from_et(stop) : 1e300;
	*first = 0;
	while (*first < l->rows && l->times[*first] < s) (*first)++;
	*last = *first;
	while (*last < l->rows && l->times[*last] <= e) (*last)++;
	if (!bStart && l->rows) to_et(l->times[0], start);
	if (!bStop && l->rows) to_et(l->times[l->rows - 1], stop);
}

/* text entries between two times, "seconds\ttext\n" each */
static unsigned texts(const log_t *l, double s, double e, char *buf, unsigned cap)
{
	char file[PATHLEN + 16], line[1024];
	unsigned used = 0;
	snprintf(file, sizeof file, "%s/text.txt", l->dir);
	FILE *f = fopen(file, "r");
	if (buf && cap) buf[0] = 0;
	if (!f) return 0;
	while (fgets(line, sizeof line, f)) {
		char *bar = strchr(line, '|');
		chomp(line);
		if (!bar) continue;
		double t = strtod(line, NULL);
		if (t < s || t > e) continue;
		char entry[1100];
		int n = snprintf(entry, sizeof entry, "%.3f\t%s\n", t, bar + 1);
		if (buf && used + n < cap) memcpy(buf + used, entry, (size_t)n + 1);
		else if (buf) break;
		used += (unsigned)n;
	}
	fclose(f);
	return used;
}

int Store_Get_First_Time(const char *host)
{
	log_t l;
	int t = load_log(host, &l) && l.rows ? (int)l.times[0] : 0;
	free_log(&l);
	return t;
}

int Store_Get_Last_Time(const char *host)
{
	log_t l;
	int t = load_log(host, &l) && l.rows ? (int)l.times[l.rows - 1] : 0;
	free_log(&l);
	return t;
}

int Store_Get_Info(int conn, const char *server, int bStart, time_et *start, int bStop, time_et *stop,
	uint32_t *logs, uint32_t *textSize, int *bLive)
{
	log_t l;
	int first, last;
	if (!load_log(server, &l)) return 0;
	range(&l, bStart, start, bStop, stop, &first, &last);
	*logs = (uint32_t)(last - first);
	*textSize = texts(&l, from_et(start), from_et(stop), NULL, 0);
	*bLive = log_live(&l);
	free_log(&l);
	return 1;
}

/* a section of the log's metadata: the file <section>.txt in the log folder */
int Store_Get_TextSection(int conn, const char *server, const char *section, char *buf, uint32_t *size)
{
	char dir[PATHLEN], file[PATHLEN * 2];
	norm(dir, server);
	snprintf(file, sizeof file, "%s/%s.txt", dir, section);
	FILE *f = fopen(file, "r");
	if (!f) return 0;
	size_t n = fread(buf, 1, *size, f);
	buf[n] = 0;
	*size = (uint32_t)n;
	fclose(f);
	return 1;
}

typedef struct { const log_t *l; int cols[MAXCH]; int n; } sel_t;

static void select_cb(const char *prefix, int no, int is_prefix, void *ctx)
{
	sel_t *s = ctx;
	char name[16];
	if (is_prefix || s->n >= MAXCH) return;
	snprintf(name, sizeof name, "%s%d", prefix, no);
	s->cols[s->n] = -1;
	for (int c = 0; c < s->l->cols; c++)
		if (!strcasecmp(s->l->names[c], name)) s->cols[s->n] = c;
	s->n++;
}

static float cell(const log_t *l, int row, int col) { return col < 0 ? NAN : l->vals[row * l->cols + col]; }

int Store_Get_Channel_Series(int conn, const char *server, int bStart, time_et *start, int bStop, time_et *stop,
	const char *channels, uint32_t *noLogs, time_et *times, float *values, char *text, uint32_t *textSize, int *bLive)
{
	log_t l;
	sel_t s = { &l };
	int first, last;
	if (!load_log(server, &l)) return 0;
	walk_channels(channels, select_cb, &s);
	range(&l, bStart, start, bStop, stop, &first, &last);
	uint32_t n = (uint32_t)(last - first);
	if (*noLogs && n > *noLogs) n = *noLogs;
	for (uint32_t i = 0; i < n; i++) {
		to_et(l.times[first + i], &times[i]);
		for (int c = 0; c < s.n; c++) values[i * s.n + c] = cell(&l, first + (int)i, s.cols[c]);
	}
	*noLogs = n;
	*textSize = texts(&l, from_et(start), from_et(stop), text, *textSize + 1);
	*bLive = log_live(&l);
	free_log(&l);
	return 1;
}

typedef struct { time_et open, close; } time_et_open_close;
typedef struct { float open, high, low, close; } fvalue_open_close;

/* the logs between the times asked, reduced to open/high/low/close per bucket: the time range is
 * cut into `resolution` equal buckets; empty buckets are left out */
int Store_Get_GraphFiltered_Channel_Series(int conn, const char *server, int bStart, time_et *start, int bStop,
	time_et *stop, const char *channels, uint32_t resolution, uint32_t *noLogs, time_et_open_close *times,
	fvalue_open_close *values, char *text, uint32_t *textSize, int *bLive)
{
	log_t l;
	sel_t s = { &l };
	int first, last;
	uint32_t out = 0, cap = *noLogs;
	if (!load_log(server, &l)) return 0;
	walk_channels(channels, select_cb, &s);
	range(&l, bStart, start, bStop, stop, &first, &last);
	double t0 = from_et(start), span = from_et(stop) - t0;
	if (!resolution) resolution = 1;
	for (int r = first; r < last && (!cap || out < cap);) {
		int bucket = span > 0 ? (int)((l.times[r] - t0) / span * resolution) : 0;
		if (bucket >= (int)resolution) bucket = (int)resolution - 1;
		int e = r;
		while (e < last && (span > 0 ? (int)((l.times[e] - t0) / span * resolution) : 0) <= bucket) e++;
		if (e == r) e = r + 1;
		to_et(l.times[r], &times[out].open);
		to_et(l.times[e - 1], &times[out].close);
		for (int c = 0; c < s.n; c++) {
			fvalue_open_close *v = &values[out * s.n + c];
			v->open = cell(&l, r, s.cols[c]);
			v->close = cell(&l, e - 1, s.cols[c]);
			v->high = v->low = v->open;
			for (int k = r; k < e; k++) {
				float x = cell(&l, k, s.cols[c]);
				if (x > v->high) v->high = x;
				if (x < v->low) v->low = x;
			}
		}
		out++;
		r = e;
	}
	*noLogs = out;
	*textSize = texts(&l, t0, t0 + span, text, *textSize + 1);
	*bLive = log_live(&l);
	free_log(&l);
	return 1;
}

int Store_Disconnect(int conn, const char *host) { return 1; }

/* ---------------------------------------------------------------- replication */

static void repl_root(char *root)
{
	char sub[256] = "REPLICATION";
	setting("replication_root", sub, sizeof sub);
	snprintf(root, PATHLEN, "%s/%s", data_dir(), sub);
}

char *Get_Replication_Product_Root(const char *server)
{
	char root[PATHLEN];
	repl_root(root);
	return ret_str(root);
}

char *Orc_Get_Product_Name(void)
{
	char v[128] = "ScadaPro";
	setting("product_name", v, sizeof v);
	return ret_str(v);
}

char *Get_Replication_Product_Name(void)
{
	char v[128] = "ScadaPro Site To Office";
	setting("replication_product_name", v, sizeof v);
	return ret_str(v);
}

int Is_Replication_ProductInstalled(void)
{
	char root[PATHLEN];
	repl_root(root);
	return is_dir(root) ? 0 : 1;
}

/* asset terms: settings asset_terms=Term1,Term2 */
int Get_Replication_Number_Asset_Terms(const char *server)
{
	char v[512];
	int n = 0;
	if (!setting("asset_terms", v, sizeof v) || !*v) return 0;
	for (char *p = v; p; p = strchr(p + 1, ',')) n++;
	return n;
}

char *Get_Replication_Asset_Term(const char *server, int term)
{
	char v[512] = "";
	setting("asset_terms", v, sizeof v);
	char *tok = strtok(v, ",");
	for (int i = 1; tok && i < term; i++) tok = strtok(NULL, ",");
	return ret_str(term >= 1 && tok ? tok : "");
}

/* loggers: the log folders (holding a data.csv) under the replication root, in path order */
static int cmp_str(const void *a, const void *b) { return strcmp(*(char *const *)a, *(char *const *)b); }

static int find_loggers(const char *dir, char **out, int n)
{
	char probe[PATHLEN + 16];
	DIR *d = opendir(dir);
	struct dirent *e;
	if (!d) return n;
	snprintf(probe, sizeof probe, "%s/data.csv", dir);
	if (is_file(probe) && n < MAXCH) out[n++] = strdup(dir);
	while ((e = readdir(d))) {
		if (e->d_name[0] == '.') continue;
		char sub[PATHLEN + 260];
		snprintf(sub, sizeof sub, "%s/%s", dir, e->d_name);
		if (is_dir(sub)) n = find_loggers(sub, out, n);
	}
	closedir(d);
	return n;
}

static int loggers(char **out)
{
	char root[PATHLEN];
	repl_root(root);
	int n = find_loggers(root, out, 0);
	qsort(out, (size_t)n, sizeof *out, cmp_str);
	return n;
}

static void free_list(char **l, int n) { for (int i = 0; i < n; i++) free(l[i]); }

int Get_Replication_Number_Loggers(const char *server)
{
	char *l[MAXCH];
	int n = loggers(l);
	free_list(l, n);
	return n;
}

int Get_Number_Of_Loggers(const char *host) { return Get_Replication_Number_Loggers(host); }

char *Get_Replication_Logger_Dir(const char *server, int logger)
{
	char *l[MAXCH], *r;
	int n = loggers(l);
	r = ret_str(logger >= 0 && logger < n ? l[logger] : "");
	free_list(l, n);
	return r;
}

int Get_Logger_Number(const char *server, const char *name)
{
	char *l[MAXCH];
	int n = loggers(l), found = -1;
	for (int i = 0; i < n && found < 0; i++) {
		const char *base = strrchr(l[i], '/');
		if (!strcasecmp(base ? base + 1 : l[i], name ? name : "")) found = i;
	}
	free_list(l, n);
	return found;
}

int Get_Logger_Status(const char *host, const char *name)
{
	int no = Get_Logger_Number(host, name);
	if (no < 0) return -1;
	log_t l;
	load_log(Get_Replication_Logger_Dir(host, no), &l);
	int live = log_live(&l);
	free_log(&l);
	return live;
}

/* per-logger settings: logger.ini in the folder */
static void logger_ini(const char *dir, char *file)
{
	char d[PATHLEN];
	norm(d, dir);
	snprintf(file, PATHLEN + 16, "%s/logger.ini", d);
}

static int lget(const char *dir, const char *key, char *v, size_t size)
{
	char file[PATHLEN + 16];
	logger_ini(dir, file);
	return ini_get(file, key, v, size);
}

static int lset(const char *dir, const char *key, const char *v)
{
	char file[PATHLEN + 16], d[PATHLEN];
	norm(d, dir);
	if (!is_dir(d)) return 0;
	logger_ini(dir, file);
	return ini_set(file, key, v);
}

static int lseti(const char *dir, const char *key, int v)
{
	char s[32];
	snprintf(s, sizeof s, "%d", v);
	return lset(dir, key, s);
}

int Get_Replication_Position(const char *server, const char *dir, const char *db, float *lat, float *lon)
{
	char a[64], b[64];
	if (!lget(dir, "latitude", a, sizeof a) || !lget(dir, "longitude", b, sizeof b)) return 0;
	*lat = strtof(a, NULL);
	*lon = strtof(b, NULL);
	return 1;
}

int Set_Replication_Position(const char *server, const char *dir, const char *db, float lat, float lon)
{
	char a[64], b[64];
	snprintf(a, sizeof a, "%g", lat);
	snprintf(b, sizeof b, "%g", lon);
	return lset(dir, "latitude", a) && lset(dir, "longitude", b);
}

/* -1: no limit */
int Get_Replication_UserLimit(const char *server, const char *dir, const char *db)
{
	char v[32];
	return lget(dir, "user_limit", v, sizeof v) ? atoi(v) : -1;
}

int Set_Replication_UserLimit(const char *server, const char *dir, const char *db, int limit)
{
	return lseti(dir, "user_limit", limit);
}

char *Get_Replication_BccEmails(const char *server, const char *dir, const char *db)
{
	char v[1024] = "";
	lget(dir, "bcc_emails", v, sizeof v);
	return ret_str(v);
}

int Set_Replication_BccEmails(const char *server, const char *dir, const char *db, const char *emails)
{
	return lset(dir, "bcc_emails", emails ? emails : "");
}

static int get_expiry(const char *dir, const char *kind, int *w, int *e, int *wc, int *ec)
{
	char key[64], v[32];
	int *out[4] = { w, e, wc, ec };
	const char *names[4] = { "warning", "expiry", "warning_colour", "expiry_colour" };
	int found = 0;
	for (int i = 0; i < 4; i++) {
		snprintf(key, sizeof key, "%s_%s", kind, names[i]);
		if (lget(dir, key, v, sizeof v)) *out[i] = atoi(v), found = 1;
	}
	return found;
}

static int set_expiry(const char *dir, const char *kind, int w, int e, int wc, int ec)
{
	char key[64];
	int in[4] = { w, e, wc, ec }, ok = 1;
	const char *names[4] = { "warning", "expiry", "warning_colour", "expiry_colour" };
	for (int i = 0; i < 4; i++) {
		snprintf(key, sizeof key, "%s_%s", kind, names[i]);
		ok &= lseti(dir, key, in[i]);
	}
	return ok;
}

int Get_Replication_UserExpiryDetails(const char *s, const char *dir, const char *db, int *w, int *e, int *wc, int *ec)
{
	return get_expiry(dir, "user", w, e, wc, ec);
}

int Set_Replication_UserExpiryDetails(const char *s, const char *dir, const char *db, int w, int e, int wc, int ec)
{
	return set_expiry(dir, "user", w, e, wc, ec);
}

int Get_Replication_KeyExpiryDetails(const char *s, const char *dir, const char *db, int *w, int *e, int *wc, int *ec)
{
	return get_expiry(dir, "key", w, e, wc, ec);
}

int Set_Replication_KeyExpiryDetails(const char *s, const char *dir, const char *db, int w, int e, int wc, int ec)
{
	return set_expiry(dir, "key", w, e, wc, ec);
}

/* the logger's header: header.txt in its log folder; live status; time of its last log */
char *Get_Replication_Logger_Header(const char *server, const char *dir, const char *db, int *status, SYSTEMTIME *last)
{
	log_t l;
	char header[4096] = "";
	uint32_t size = sizeof header - 1;
	int ok = load_log(dir, &l);
	*status = ok ? log_live(&l) : 0;
	if (ok && l.rows) {
		time_t t = (time_t)l.times[l.rows - 1];
		struct tm tm;
		gmtime_r(&t, &tm);
		SYSTEMTIME st = { (uint16_t)(tm.tm_year + 1900), (uint16_t)(tm.tm_mon + 1), (uint16_t)tm.tm_wday,
			(uint16_t)tm.tm_mday, (uint16_t)tm.tm_hour, (uint16_t)tm.tm_min, (uint16_t)tm.tm_sec, 0 };
		*last = st;
	}
	free_log(&l);
	if (!Store_Get_TextSection(0, dir, "header", header, &size)) header[0] = 0;
	return ret_str(header);
}

/* subscriber logger keys: a licence facility, always refused here */
char *Get_Subscriber_Logger_Key(const char *s, const char *dir, const char *db, int *status)
{
	*status = 0;
	return NULL;
}

char *Create_Subscriber_Logger_Key(const char *s, const char *dir, const char *db, int expires, SYSTEMTIME *date)
{
	return NULL;
}

char *Get_Next_Subscriber_Logger_Key(const char *s, const char *dir, const char *db, const char *prev, int *expire,
	SYSTEMTIME *date, int *status)
{
	*status = 0;
	return NULL;
}

int Extend_Subscriber_Logger_Key(const char *s, const char *key, SYSTEMTIME *date) { return 0; }
int Delete_Subscriber_Logger_Key(const char *s, const char *key) { return -1; }

/* ---------------------------------------------------------------- exporter */

typedef struct { unsigned char prefix[2]; uint16_t from, to; } CHAN_RANGE;
typedef struct {
	uint8_t start_on, stop_on, append_on;
	int32_t start_time, stop_time;
	uint8_t replay_sel, title_type;
	CHAN_RANGE rep_chan[16];
	char title[2049];
	uint8_t header_on, time_base, time_unit, file_type;
	char chanlist[256];
	uint32_t replay_speed, nLongDateFormat, value_width, value_precision;
	char eolstring[3], sepstring[3];
	uint8_t index_on, text_on, replay_type, split_files, date_display;
	uint8_t expresions[3216], expr_channel[3456];
	int32_t nValueType[16];
	char file_name[1284];
	uint8_t shell_open, format[96], datetime_cols, skip_type, ms_col, text_header_worksheet, excel_template;
	char template_name[260];
	uint8_t hw_longdateformat, thw_date_display, data_logs_col_hdr_units;
	int32_t bMultPeriod;
	uint8_t periods[3968];
	int32_t bMultPeriodCopy, bMultPeriodDelete;
	uint8_t period_name[164];
	uint8_t bReportNegValuesAsZero;
} IBMR_CONFIG;

/* writes the export file that the .mec settings name, from the log: optional custom title, column
 * headers (names or tags), a date/time column, the selected channels' values with the width and
 * precision asked, the text entries when asked; delimiter and end of line as set */
int Generate_Export_File(const char *mecFile, const char *logPath)
{
	IBMR_CONFIG cfg;
	char path[PATHLEN], sep[4], eol[4], list[8192] = "";
	log_t l;
	sel_t s = { &l };
	FILE *in = fopen(mecFile, "rb");
	if (!in) return 0;
	memset(&cfg, 0, sizeof cfg);
	size_t got = fread(&cfg, 1, sizeof cfg, in);
	fclose(in);
	if (got < offsetof(IBMR_CONFIG, bReportNegValuesAsZero) || !load_log(logPath, &l)) return 0;
	snprintf(sep, sizeof sep, "%.3s", cfg.sepstring[0] ? cfg.sepstring : ",");
	snprintf(eol, sizeof eol, "%.3s", cfg.eolstring[0] ? cfg.eolstring : "\n");
	if (cfg.replay_sel == 1) {
		for (int i = 0; i < 16 && cfg.rep_chan[i].prefix[0]; i++) {
			size_t o = strlen(list);
			o += (size_t)snprintf(list + o, sizeof list - o, "%.2s,", (char *)cfg.rep_chan[i].prefix);
			for (int n = cfg.rep_chan[i].from; n <= cfg.rep_chan[i].to && o < sizeof list - 16; n++)
				o += (size_t)snprintf(list + o, sizeof list - o, "%d,", n);
		}
	} else if (cfg.replay_sel == 2) {
		char chl[PATHLEN * 2];
		snprintf(chl, sizeof chl, "%s/CHANLIST/%.255s.chl", GetDir(logPath, "ORC_REPLAY_OPTIONS"), cfg.chanlist);
		FILE *f = fopen(chl, "r");
		if (f) { if (!fgets(list, sizeof list, f)) list[0] = 0; chomp(list); fclose(f); }
	}
	if (cfg.replay_sel == 0 || !*list) {
		for (int c = 0; c < l.cols && c < MAXCH; c++) s.cols[s.n++] = c;
	} else {
		walk_channels(list, select_cb, &s);
	}
	norm(path, cfg.file_name);
	FILE *out = fopen(path, cfg.append_on ? "a" : "w");
	if (!out) { free_log(&l); return 0; }
	if (cfg.header_on == 2) fprintf(out, "%.2049s%s", cfg.title, eol);
	if (cfg.replay_type & 0x10) {
		if (cfg.datetime_cols) fprintf(out, "Date/Time%s", sep);
		int channels_locked __attribute__((cleanup(unlock_channels))) = lock_channels();
		if (cfg.replay_type & 0x20) load_channels(".");
		for (int c = 0; c < s.n; c++) {
			const char *name = s.cols[c] >= 0 ? l.names[s.cols[c]] : "?";
			if (cfg.replay_type & 0x20) {
				char pre[8] = "";
				int no = 0;
				sscanf(name, "%7[A-Za-z]%d", pre, &no);
				chan_t *ch = find_chan(pre, no);
				if (ch && *ch->tag) name = ch->tag;
			}
			fprintf(out, "%s%s", name, c + 1 < s.n ? sep : "");
		}
		fputs(eol, out);
	}
	double from = cfg.start_on ? cfg.start_time : -1e300, to = cfg.stop_on ? cfg.stop_time : 1e300;
	for (int r = 0; r < l.rows; r++) {
		if (l.times[r] < from || l.times[r] > to) continue;
		if (cfg.datetime_cols) {
			time_t t = (time_t)l.times[r];
			struct tm tm;
			char when[32];
			gmtime_r(&t, &tm);
			strftime(when, sizeof when, cfg.date_display ? "%Y-%m-%d %H:%M:%S" : "%H:%M:%S", &tm);
			fprintf(out, "%s%s", when, sep);
		}
		for (int c = 0; c < s.n; c++)
			fprintf(out, "%*.*f%s", (int)cfg.value_width, (int)cfg.value_precision, cell(&l, r, s.cols[c]),
				c + 1 < s.n ? sep : "");
		fputs(eol, out);
	}
	if (cfg.replay_type & 0x04) {
		char buf[65536];
		texts(&l, from, to, buf, sizeof buf);
		for (char *line = strtok(buf, "\n"); line; line = strtok(NULL, "\n")) {
			char *tab = strchr(line, '\t');
			if (tab) *tab = 0;
			fprintf(out, "%s%s%s%s", line, sep, tab ? tab + 1 : "", eol);
		}
	}
	fclose(out);
	free_log(&l);
	return 1;
}
