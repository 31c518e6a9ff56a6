/*
 * Stand-in for WinINet's cookie store (wininet.dll), which can't be had off Windows: the two calls
 * Jalsalix.Utility.CookieManager makes, InternetGetCookieEx and InternetSetCookieEx, over the cookies of
 * this process (WinINet's session store; the browser that shares the store puts its cookies here with
 * InternetSetCookieEx). Mono loads it for "wininet.dll" as libwininet.so beside the calling assembly.
 * Cookies match by host (or the domain attribute and its subdomains) and path prefix; a past expiry
 * date removes the cookie; the port plays no part, as in WinINet.
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>
#include <pthread.h>

#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_NO_MORE_ITEMS 259
#define ERROR_INVALID_PARAMETER 87
#define COOKIE_STATE_UNKNOWN 0
#define COOKIE_STATE_ACCEPT 1

typedef struct cookie
{
    char *domain;      /* lower case, no leading dot */
    int host_only;     /* no domain attribute: this host alone */
    char *path;
    char *name;
    char *value;
    time_t expires;    /* 0: until the process ends */
    struct cookie *next;
} cookie;

static cookie *cookies;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

/* Host (lower case) and path of "scheme://host[:port]/path[?query][#fragment]"; 0 if it is no URL. */
static int split_url(const char *url, char *host, size_t hostSize, char *path, size_t pathSize)
{
    const char *start = url ? strstr(url, "://") : NULL;
    if (start == NULL)
        return 0;
    start += 3;
    size_t hostLength = strcspn(start, ":/?#");
    if (hostLength == 0 || hostLength >= hostSize)
        return 0;
    for (size_t i = 0; i < hostLength; i++)
        host[i] = (char)tolower((unsigned char)start[i]);
    host[hostLength] = '\0';
    const char *rest = start + hostLength + strcspn(start + hostLength, "/?#");
    size_t pathLength = *rest == '/' ? strcspn(rest, "?#") : 0;
    if (pathLength == 0)
    {
        rest = "/";
        pathLength = 1;
    }
    if (pathLength >= pathSize)
        pathLength = pathSize - 1;
    memcpy(path, rest, pathLength);
    path[pathLength] = '\0';
    return 1;
}

static int domain_matches(const cookie *c, const char *host)
{
    if (strcmp(c->domain, host) == 0)
        return 1;
    size_t hostLength = strlen(host), domainLength = strlen(c->domain);
    return !c->host_only && hostLength > domainLength && host[hostLength - domainLength - 1] == '.'
        && strcmp(host + hostLength - domainLength, c->domain) == 0;
}

static int path_matches(const cookie *c, const char *path)
{
    size_t length = strlen(c->path);
    return strncmp(c->path, path, length) == 0
        && (path[length] == '\0' || c->path[length - 1] == '/' || path[length] == '/');
}

static void free_cookie(cookie *c)
{
    free(c->domain);
    free(c->path);
    free(c->name);
    free(c->value);
    free(c);
}

static char *trim(char *s)
{
    while (*s == ' ' || *s == '\t')
        s++;
    char *end = s + strlen(s);
    while (end > s && (end[-1] == ' ' || end[-1] == '\t'))
        *--end = '\0';
    return s;
}

/* "Fri, 31 Dec 1999 23:59:59 GMT" */
static time_t parse_date(const char *text)
{
    struct tm tm;
    memset(&tm, 0, sizeof tm);
    const char *comma = strchr(text, ',');
    if (strptime(comma ? comma + 1 : text, " %d %b %Y %H:%M:%S", &tm) == NULL)
        return 0;
    return timegm(&tm);
}

int InternetGetCookieEx(const char *url, const char *cookieName, char *cookieData, int *size, int flags, void *reserved)
{
    char host[256], path[2048];
    if (size == NULL || !split_url(url, host, sizeof host, path, sizeof path))
    {
        errno = ERROR_INVALID_PARAMETER;
        return 0;
    }

    pthread_mutex_lock(&lock);
    time_t now = time(NULL);
    size_t length = 0;
    char *text = NULL;
    for (cookie *c = cookies; c != NULL; c = c->next)
    {
        if ((c->expires != 0 && c->expires <= now) || !domain_matches(c, host) || !path_matches(c, path)
            || (cookieName != NULL && strcmp(cookieName, c->name) != 0))
            continue;
        size_t add = strlen(c->name) + 1 + strlen(c->value) + (length ? 2 : 0);
        text = realloc(text, length + add + 1);
        length += sprintf(text + length, "%s%s=%s", length ? "; " : "", c->name, c->value);
    }
    pthread_mutex_unlock(&lock);

    if (length == 0)
    {
        free(text);
        errno = ERROR_NO_MORE_ITEMS;
        return 0;
    }
    int needed = (int)length + 1;
    if (cookieData == NULL || *size < needed)
    {
        int asked = cookieData != NULL;
        *size = needed;
        free(text);
        if (asked)
        {
            errno = ERROR_INSUFFICIENT_BUFFER;
            return 0;
        }
        return 1;
    }
    memcpy(cookieData, text, (size_t)needed);
    *size = (int)length;
    free(text);
    return 1;
}

int InternetSetCookieEx(const char *url, const char *cookieName, const char *cookieData, int flags, int reserved)
{
    char host[256], path[2048];
    if (cookieData == NULL || !split_url(url, host, sizeof host, path, sizeof path))
        return COOKIE_STATE_UNKNOWN;

    /* "name=value; expires=...; path=...; domain=..." or, with a name given, "value; attributes". */
    char *data = strdup(cookieData);
    char *saveptr = NULL;
    char *pair = strtok_r(data, ";", &saveptr);
    char *name, *value;
    if (cookieName != NULL)
    {
        name = (char *)cookieName;
        value = pair ? trim(pair) : "";
    }
    else
    {
        char *equals = pair ? strchr(pair, '=') : NULL;
        if (equals == NULL)
        {
            free(data);
            return COOKIE_STATE_UNKNOWN;
        }
        *equals = '\0';
        name = trim(pair);
        value = trim(equals + 1);
    }

    cookie *c = calloc(1, sizeof *c);
    c->name = strdup(name);
    c->value = strdup(value);
    c->host_only = 1;
    /* The default path is the URL's path up to its last slash. */
    char *slash = strrchr(path, '/');
    slash[slash == path ? 1 : 0] = '\0';
    c->path = strdup(path);
    for (char *attribute = strtok_r(NULL, ";", &saveptr); attribute; attribute = strtok_r(NULL, ";", &saveptr))
    {
        char *key = trim(attribute);
        char *equals = strchr(key, '=');
        char *text = equals ? trim(equals + 1) : "";
        if (equals)
            *equals = '\0';
        key = trim(key);
        if (strcasecmp(key, "expires") == 0)
            c->expires = parse_date(text);
        else if (strcasecmp(key, "path") == 0 && *text == '/')
        {
            free(c->path);
            c->path = strdup(text);
        }
        else if (strcasecmp(key, "domain") == 0 && *text)
        {
            while (*text == '.')
                text++;
            for (char *p = text; *p; p++)
                *p = (char)tolower((unsigned char)*p);
            c->domain = strdup(text);
            c->host_only = 0;
        }
    }
    free(data);
    if (c->domain == NULL)
        c->domain = strdup(host);
    else if (!domain_matches(c, host))
    {
        free_cookie(c);
        return COOKIE_STATE_UNKNOWN;
    }

    /* A cookie of the same name, domain and path is replaced; an expired one is only removed. */
    pthread_mutex_lock(&lock);
    for (cookie **link = &cookies; *link != NULL; link = &(*link)->next)
    {
        cookie *old = *link;
        if (strcmp(old->name, c->name) == 0 && strcmp(old->domain, c->domain) == 0 && strcmp(old->path, c->path) == 0)
        {
            *link = old->next;
            free_cookie(old);
            break;
        }
    }
    if (c->expires != 0 && c->expires <= time(NULL))
        free_cookie(c);
    else
    {
        c->next = cookies;
        cookies = c;
    }
    pthread_mutex_unlock(&lock);
    return COOKIE_STATE_ACCEPT;
}
