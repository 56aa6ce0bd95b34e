/* Stand-in for the Windows kernel32 calls the code P/Invokes, for Mono on Linux:
 * GetPrivateProfileString / WritePrivateProfileString (INI files; FileUtility declares them with
 * the default charset, which Mono marshals as UTF-8 char*) and LoadLibrary (IxdeTec's start check,
 * CharSet.Unicode: a UTF-16 path). Windows paths: '\' is read as '/'. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>
#include <errno.h>
#include <sys/stat.h>
#include <stdint.h>

static char *fixpath(const char *p) {
  char *s = strdup(p ? p : ""), *c;
  for (c = s; *c; c++) if (*c == '\\') *c = '/';
  return s;
}

static char *trim(char *s) {
  char *e;
  while (isspace((unsigned char)*s)) s++;
  e = s + strlen(s);
  while (e > s && isspace((unsigned char)e[-1])) *--e = 0;
  return s;
}

/* The file's lines, each kept as written; n lines. */
static char **readlines(const char *path, int *n) {
  char *p = fixpath(path), buf[4096], **l = NULL;
  FILE *f = fopen(p, "r");
  free(p); *n = 0;
  if (!f) return NULL;
  while (fgets(buf, sizeof buf, f)) {
    buf[strcspn(buf, "\r\n")] = 0;
    l = realloc(l, sizeof(char *) * (*n + 1));
    l[(*n)++] = strdup(buf);
  }
  fclose(f);
  return l;
}

/* "[name]" -> name (in place), else NULL. */
static char *section_of(char *line) {
  char *t = trim(line), *e;
  if (*t != '[' || !(e = strchr(t, ']'))) return NULL;
  *e = 0;
  return trim(t + 1);
}

/* "key=value" -> key (in place), *val = value, else NULL. */
static char *key_of(char *line, char **val) {
  char *t = trim(line), *eq = strchr(t, '=');
  if (*t == ';' || *t == '[' || !eq) return NULL;
  *eq = 0;
  *val = trim(eq + 1);
  return trim(t);
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *out, int size, const char *file) {
  int n = 0, i, len, in = 0;
  char **l = readlines(file, &n), *s, *k, *v, *res = NULL;
  for (i = 0; i < n; i++) {
    char *copy = strdup(l[i]);
    if ((s = section_of(copy))) in = strcasecmp(s, section) == 0;
    else if (in && !res && (k = key_of(copy, &v)) && strcasecmp(k, key) == 0) res = strdup(v);
    free(copy);
  }
  for (i = 0; i < n; i++) free(l[i]);
  free(l);
  if (!res) res = strdup(def ? def : "");
  len = (int)strlen(res);
  if (len > size - 1) len = size - 1;
  memcpy(out, res, len);
  out[len] = 0;
  free(res);
  return len;
}

/* Sets the key in the section, or adds it (and the section). */
int WritePrivateProfileString(const char *section, const char *key, const char *val, const char *file) {
  int n = 0, i, in = 0, seen = 0, done = 0;
  char **l = readlines(file, &n), *p, *s, *k, *v;
  FILE *f;
  p = fixpath(file);
  f = fopen(p, "w");
  free(p);
  if (!f) return 0;
  for (i = 0; i < n; i++) {
    char *copy = strdup(l[i]);
    int drop = 0;
    if ((s = section_of(copy))) {
      if (in && !done) { fprintf(f, "%s=%s\n", key, val); done = 1; }
      in = strcasecmp(s, section) == 0;
      seen |= in;
    } else if (in && (k = key_of(copy, &v)) && strcasecmp(k, key) == 0) {
      drop = 1;
      if (!done) { fprintf(f, "%s=%s\n", key, val); done = 1; }
    }
    if (!drop) fprintf(f, "%s\n", l[i]);
    free(copy);
    free(l[i]);
  }
  free(l);
  if (!done) {
    if (!seen) fprintf(f, "[%s]\n", section);
    fprintf(f, "%s=%s\n", key, val);
  }
  fclose(f);
  return 1;
}

/* A handle for a file that exists (the loader is not run here); NULL and errno otherwise. */
void *LoadLibrary(const uint16_t *path) {
  char buf[4096];
  int o = 0;
  struct stat st;
  for (; path && *path && o < (int)sizeof buf - 4; path++) {
    uint32_t c = *path;
    if (c >= 0xD800 && c < 0xDC00 && path[1] >= 0xDC00 && path[1] < 0xE000) c = 0x10000 + ((c - 0xD800) << 10) + (*++path - 0xDC00);
    if (c == '\\') c = '/';
    if (c < 0x80) buf[o++] = (char)c;
    else if (c < 0x800) { buf[o++] = 0xC0 | c >> 6; buf[o++] = 0x80 | (c & 63); }
    else if (c < 0x10000) { buf[o++] = 0xE0 | c >> 12; buf[o++] = 0x80 | (c >> 6 & 63); buf[o++] = 0x80 | (c & 63); }
    else { buf[o++] = 0xF0 | c >> 18; buf[o++] = 0x80 | (c >> 12 & 63); buf[o++] = 0x80 | (c >> 6 & 63); buf[o++] = 0x80 | (c & 63); }
  }
  buf[o] = 0;
  if (stat(buf, &st) != 0) return NULL;
  if (!S_ISREG(st.st_mode)) { errno = ENOENT; return NULL; }
  return (void *)(uintptr_t)(st.st_ino | 1);
}
