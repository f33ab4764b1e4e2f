/* Stands in for the native libhttp plugin: HTTP/1.1 requests over plain TCP sockets, pumped by HTTP_procSocket. */
#define _GNU_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <netinet/in.h>
#include <poll.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/socket.h>
#include <unistd.h>

#define MAX_CONN 64
enum { State_Connect, State_RequestWrite, State_ResponseRead, State_Finish, State_Clean, State_Close, State_Error };
enum { Err_None = 0, Err_TIMEDOUT = 10060, Err_ABORTED = 90000, Err_UNKNOWN = 90001, Err_CORRUPTED = 90002 };
static const char *methods[] = { "GET", "GET", "HEAD", "POST" };

typedef struct { char *p; size_t len, cap; } Buf;
typedef struct {
	int used, built, fd, state, error, status, connecting;
	uint32_t ipv4; uint16_t port;
	Buf head, req, resp;	/* head: request line and headers while building; req: whole request; resp: raw answer */
	size_t sent, bodyOff;
	char *body; size_t bodyLen;
} Conn;
typedef struct { Conn c[MAX_CONN]; } Ctx;

static uint64_t allocated_, freed_;
static void *xalloc(size_t n) { size_t *p = malloc(n + sizeof(size_t)); if (!p) return NULL; *p = n; allocated_ += n; return p + 1; }
static void xfree(void *q) { if (q) { size_t *p = (size_t *)q - 1; freed_ += *p; free(p); } }
static int put(Buf *b, const void *s, size_t n) {
	if (b->len + n + 1 > b->cap) {
		size_t cap = b->cap ? b->cap : 256;
		while (cap < b->len + n + 1) cap *= 2;
		char *p = xalloc(cap);
		if (!p) return 0;
		if (b->p) { memcpy(p, b->p, b->len); xfree(b->p); }
		b->p = p; b->cap = cap;
	}
	memcpy(b->p + b->len, s, n); b->len += n; b->p[b->len] = 0;
	return 1;
}
static void bfree(Buf *b) { xfree(b->p); b->p = NULL; b->len = b->cap = 0; }
/* Strings come as UTF-16 with a length; they go out as UTF-8. */
static void put16(Buf *b, const uint16_t *s, int n) {
	for (int i = 0; s && i < n; ++i) {
		uint32_t c = s[i]; unsigned char o[4]; int k = 0;
		if (c >= 0xD800 && c < 0xDC00 && i + 1 < n) c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
		if (c < 0x80) o[k++] = c;
		else if (c < 0x800) { o[k++] = 0xC0 | c >> 6; o[k++] = 0x80 | (c & 63); }
		else if (c < 0x10000) { o[k++] = 0xE0 | c >> 12; o[k++] = 0x80 | (c >> 6 & 63); o[k++] = 0x80 | (c & 63); }
		else { o[k++] = 0xF0 | c >> 18; o[k++] = 0x80 | (c >> 12 & 63); o[k++] = 0x80 | (c >> 6 & 63); o[k++] = 0x80 | (c & 63); }
		put(b, o, k);
	}
}
static Conn *get(Ctx *x, int h) { return (x && h >= 0 && h < MAX_CONN && x->c[h].used) ? &x->c[h] : NULL; }
static void release(Conn *c) {
	if (c->fd >= 0) close(c->fd);
	bfree(&c->head); bfree(&c->req); bfree(&c->resp); xfree(c->body);
	memset(c, 0, sizeof *c); c->fd = -1;
}
static void fail(Conn *c, int err) {
	if (c->fd >= 0) { close(c->fd); c->fd = -1; }
	c->error = err; c->state = State_Error;
}
static int mapErrno(int e) {
	switch (e) {
	case ETIMEDOUT: return Err_TIMEDOUT;
	case ECONNREFUSED: return 10061;
	case ECONNRESET: return 10054;
	case ENETUNREACH: return 10051;
	case EHOSTUNREACH: return 10065;
	default: return Err_UNKNOWN;
	}
}

void *HTTP_Initialize(int importCerts) {
	(void)importCerts;
	Ctx *x = calloc(1, sizeof(Ctx));
	for (int i = 0; x && i < MAX_CONN; ++i) x->c[i].fd = -1;
	return x;
}
void HTTP_terminate(void *ctx) {
	Ctx *x = ctx;
	if (!x) return;
	for (int i = 0; i < MAX_CONN; ++i) if (x->c[i].used) release(&x->c[i]);
	free(x);
}
int HTTP_createTCP(void *ctx, uint32_t ipv4, uint16_t port, int method, int pathLength, const uint16_t *path) {
	Ctx *x = ctx;
	if (!x || method < 1 || method > 3) return -1;
	for (int h = 0; h < MAX_CONN; ++h) {
		Conn *c = &x->c[h];
		if (c->used) continue;
		c->used = 1; c->fd = -1; c->ipv4 = ipv4; c->port = port; c->state = State_Connect;
		put(&c->head, methods[method], strlen(methods[method]));
		put(&c->head, " ", 1);
		if (pathLength <= 0 || !path || path[0] != '/') put(&c->head, "/", 1);
		put16(&c->head, path, pathLength);
		put(&c->head, " HTTP/1.1\r\n", 11);
		return h;
	}
	return -1;
}
/* No TLS here: a TLS request cannot be created. */
int HTTP_createTLS(void *ctx, uint32_t ipv4, uint16_t port, int hostLength, const uint16_t *host, int method, int pathLength, const uint16_t *path) {
	(void)ctx; (void)ipv4; (void)port; (void)hostLength; (void)host; (void)method; (void)pathLength; (void)path;
	return -1;
}
void HTTP_addHeader(void *ctx, int h, int keyLength, const uint16_t *key, int valueLength, const uint16_t *value) {
	Conn *c = get(ctx, h);
	if (!c || c->built) return;
	put16(&c->head, key, keyLength); put(&c->head, ": ", 2);
	put16(&c->head, value, valueLength); put(&c->head, "\r\n", 2);
}
void HTTP_addHeader_int(void *ctx, int h, int keyLength, const uint16_t *key, int value) {
	Conn *c = get(ctx, h);
	char num[16];
	if (!c || c->built) return;
	put16(&c->head, key, keyLength);
	put(&c->head, num, snprintf(num, sizeof num, ": %d\r\n", value));
}
/* The builder handle becomes the socket handle; the body is copied. */
int HTTP_buildRequest(void *ctx, int h, int size, const void *data) {
	Conn *c = get(ctx, h);
	if (!c || c->built) return -1;
	if (!put(&c->req, c->head.p, c->head.len) || !put(&c->req, "\r\n", 2)) return -1;
	if (size > 0 && data && !put(&c->req, data, size)) return -1;
	bfree(&c->head);
	c->built = 1;
	return h;
}
void HTTP_cancelBuild(void *ctx, int h) { Conn *c = get(ctx, h); if (c && !c->built) release(c); }
void HTTP_destroy(void *ctx, int h) { Conn *c = get(ctx, h); if (c && c->built) release(c); }
void HTTP_abort(void *ctx, int h) {
	Conn *c = get(ctx, h);
	if (c && c->state < State_Finish) fail(c, Err_ABORTED);
}

static int ieq(const char *a, const char *b, size_t n) { return strncasecmp(a, b, n) == 0; }
/* Value of a response header (case-insensitive name), or NULL; *vlen gets its length. */
static const char *field(Conn *c, const char *key, size_t klen, size_t *vlen) {
	const char *p = c->resp.p ? strstr(c->resp.p, "\r\n") : NULL;
	const char *end = c->bodyOff ? c->resp.p + c->bodyOff - 2 : NULL;
	while (p && end && p < end) {
		p += 2;
		const char *e = strstr(p, "\r\n");
		if (!e) break;
		if ((size_t)(e - p) > klen && p[klen] == ':' && ieq(p, key, klen)) {
			const char *v = p + klen + 1;
			while (*v == ' ') ++v;
			*vlen = e - v;
			return v;
		}
		p = e;
	}
	return NULL;
}
/* Parses status, headers and body of the answer; returns 1 when complete (or closed with eof). */
static int parse(Conn *c, int eof) {
	if (!c->bodyOff) {
		char *e = c->resp.p ? strstr(c->resp.p, "\r\n\r\n") : NULL;
		if (!e) return eof ? -1 : 0;
		c->bodyOff = e + 4 - c->resp.p;
		if (sscanf(c->resp.p, "HTTP/%*d.%*d %d", &c->status) != 1) return -1;
	}
	size_t vl, total = c->resp.len - c->bodyOff;
	const char *v = field(c, "Transfer-Encoding", 17, &vl);
	if (v && ieq(v, "chunked", 7)) {
		Buf out = {0};
		const char *p = c->resp.p + c->bodyOff, *end = c->resp.p + c->resp.len;
		for (;;) {
			char *nl = memmem(p, end - p, "\r\n", 2);
			if (!nl) { bfree(&out); return eof ? -1 : 0; }
			size_t n = strtoul(p, NULL, 16);
			if (n == 0) break;
			if ((size_t)(end - nl - 2) < n + 2) { bfree(&out); return eof ? -1 : 0; }
			put(&out, nl + 2, n);
			p = nl + 2 + n + 2;
		}
		xfree(c->body); c->body = out.p; c->bodyLen = out.len;
		return 1;
	}
	v = field(c, "Content-Length", 14, &vl);
	if (v) {
		size_t n = strtoul(v, NULL, 10);
		if (total < n) return eof ? -1 : 0;
		total = n;
	} else if (!eof) return 0;
	xfree(c->body);
	c->body = xalloc(total + 1);
	if (!c->body) return -1;
	memcpy(c->body, c->resp.p + c->bodyOff, total);
	c->bodyLen = total;
	return 1;
}
/* One non-blocking step of the connection. */
int HTTP_procSocket(void *ctx, int h) {
	Conn *c = get(ctx, h);
	if (!c || !c->built) return State_Error;
	if (c->state == State_Connect) {
		if (c->fd < 0) {
			struct sockaddr_in a = { .sin_family = AF_INET, .sin_port = htons(c->port), .sin_addr.s_addr = c->ipv4 };
			c->fd = socket(AF_INET, SOCK_STREAM, 0);
			if (c->fd < 0) { fail(c, mapErrno(errno)); return c->state; }
			fcntl(c->fd, F_SETFL, fcntl(c->fd, F_GETFL) | O_NONBLOCK);
			if (connect(c->fd, (struct sockaddr *)&a, sizeof a) == 0) c->state = State_RequestWrite;
			else if (errno != EINPROGRESS) fail(c, mapErrno(errno));
			return c->state;
		}
		int err = 0; socklen_t l = sizeof err;
		struct pollfd pf = { .fd = c->fd, .events = POLLOUT };
		if (poll(&pf, 1, 0) <= 0) return c->state;
		getsockopt(c->fd, SOL_SOCKET, SO_ERROR, &err, &l);
		if (err) { fail(c, mapErrno(err)); return c->state; }
		c->state = State_RequestWrite;
	}
	if (c->state == State_RequestWrite) {
		while (c->sent < c->req.len) {
			ssize_t n = send(c->fd, c->req.p + c->sent, c->req.len - c->sent, MSG_NOSIGNAL);
			if (n < 0) {
				if (errno == EAGAIN || errno == EWOULDBLOCK) return c->state;
				fail(c, mapErrno(errno)); return c->state;
			}
			c->sent += n;
		}
		c->state = State_ResponseRead;
	}
	if (c->state == State_ResponseRead) {
		char tmp[4096];
		for (;;) {
			ssize_t n = recv(c->fd, tmp, sizeof tmp, 0);
			if (n < 0) {
				if (errno != EAGAIN && errno != EWOULDBLOCK) { fail(c, mapErrno(errno)); return c->state; }
				int r = parse(c, 0);
				if (r > 0) break;
				if (r < 0) fail(c, Err_CORRUPTED);
				return c->state;
			}
			if (n == 0) {
				if (parse(c, 1) <= 0) { fail(c, Err_CORRUPTED); return c->state; }
				break;
			}
			put(&c->resp, tmp, n);
		}
		close(c->fd); c->fd = -1;
		c->state = State_Finish;
	}
	return c->state;
}
int HTTP_getState(void *ctx, int h) { Conn *c = get(ctx, h); return c ? c->state : State_Error; }
void HTTP_setState(void *ctx, int h, int state) { Conn *c = get(ctx, h); if (c) c->state = state; }
int HTTP_getLastError(void *ctx, int h) { Conn *c = get(ctx, h); return c ? c->error : Err_UNKNOWN; }
int HTTP_getStatus(void *ctx, int h) { Conn *c = get(ctx, h); return c ? c->status : 0; }
int HTTP_getResultSize(void *ctx, int h) { Conn *c = get(ctx, h); return (c && c->state == State_Finish) ? (int)c->bodyLen : 0; }
void HTTP_getResult(void *ctx, int h, int *httpStatus, int size, void *data) {
	Conn *c = get(ctx, h);
	if (!c || c->state != State_Finish) return;
	if (httpStatus) *httpStatus = c->status;
	if (data && size > 0) memcpy(data, c->body, (size_t)size < c->bodyLen ? (size_t)size : c->bodyLen);
}
static const char *wfield(Conn *c, int keyLength, const uint16_t *key, size_t *vl) {
	Buf k = {0};
	put16(&k, key, keyLength);
	const char *v = (c && c->state == State_Finish && k.p) ? field(c, k.p, k.len, vl) : NULL;
	bfree(&k);
	return v;
}
int HTTP_existField(void *ctx, int h, int keyLength, const uint16_t *key) {
	size_t vl;
	return wfield(get(ctx, h), keyLength, key, &vl) ? 1 : 0;
}
/* Copies the header value as UTF-16 (one unit per byte, the value is ASCII) into value; returns its length or -1. */
int HTTP_getField(void *ctx, int h, int keyLength, const uint16_t *key, int valueLength, uint16_t *value) {
	size_t vl;
	const char *v = wfield(get(ctx, h), keyLength, key, &vl);
	if (!v) return -1;
	int n = 0;
	for (; n < (int)vl && n + 1 < valueLength; ++n) value[n] = (unsigned char)v[n];
	if (valueLength > 0) value[n] = 0;
	return (int)vl;
}
void HTTP_getTLS_Version(int *major, int *minor, void *ctx, int h) { (void)ctx; (void)h; *major = 0; *minor = 0; }
uint64_t HTTP_getTotalAllocated(void) { return allocated_; }
uint64_t HTTP_getTotalFreed(void) { return freed_; }
