/*
 * Stand-in for the Objective-C runtime (libobjc.A.dylib) on a machine without one.
 * sel_registerName interns selector names; objc_msgSend records the argument sent to each
 * receiver and selector instead of dispatching it, and objc_stub_lookup reads it back.
 * One signature receives both a BOOL (integer register) and a float (floating-point register)
 * argument on x86-64 and arm64.
 */
#include <stdlib.h>
#include <string.h>
#include <pthread.h>

typedef struct selector { struct selector *next; char name[]; } selector;
typedef struct record { struct record *next; void *self; void *sel; long intArg; float floatArg; } record;

static selector *selectors;
static record *records;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

void *sel_registerName(const char *name)
{
    pthread_mutex_lock(&lock);
    selector *s = selectors;
    while (s && strcmp(s->name, name) != 0)
        s = s->next;
    if (!s) {
        s = malloc(sizeof(selector) + strlen(name) + 1);
        strcpy(s->name, name);
        s->next = selectors;
        selectors = s;
    }
    pthread_mutex_unlock(&lock);
    return s;
}

static record *find(void *self, void *sel)
{
    record *r = records;
    while (r && (r->self != self || r->sel != sel))
        r = r->next;
    return r;
}

void objc_msgSend(void *self, void *sel, long intArg, float floatArg)
{
    pthread_mutex_lock(&lock);
    record *r = find(self, sel);
    if (!r) {
        r = calloc(1, sizeof(record));
        r->self = self;
        r->sel = sel;
        r->next = records;
        records = r;
    }
    r->intArg = intArg;
    r->floatArg = floatArg;
    pthread_mutex_unlock(&lock);
}

/* Returns 1 and the last arguments sent to self with sel, or 0 when nothing was sent. */
int objc_stub_lookup(void *self, void *sel, long *intArg, float *floatArg)
{
    pthread_mutex_lock(&lock);
    record *r = find(self, sel);
    if (r) {
        *intArg = r->intArg;
        *floatArg = r->floatArg;
    }
    pthread_mutex_unlock(&lock);
    return r != NULL;
}
