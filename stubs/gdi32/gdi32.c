/*
 * Stand-in for Windows GDI (gdi32.dll, user32.dll), which these machines lack. Mono's dllmap
 * (Welvanix.DisplayLink.Graphics.Templates.dll.config) sends both DLLs here. It lets the
 * templates' native text path run: it keeps the objects it made (fonts with their face name,
 * memory DCs, DIB sections, regions), measures text in a fixed cell per font and ignores handles
 * it did not make. It is not a renderer: nothing is drawn.
 */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

enum { K_FONT, K_DC, K_BITMAP, K_REGION, K_FOREIGN_DC };

typedef struct obj {
    struct obj *next;
    int kind;
    void *key;          /* a foreign DC's handle; the object itself otherwise */
    int cell_w, cell_h; /* fonts */
    void *bits;         /* DIB sections */
    struct obj *font;   /* DCs: selected font and bitmap */
    struct obj *bitmap;
} obj;

typedef struct { int32_t left, top, right, bottom; } RECT;

#define DT_CALCRECT 0x400

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static obj *objects;
static obj stock_font = { NULL, K_FONT, &stock_font, 8, 16, NULL, NULL, NULL };
static obj stock_bitmap = { NULL, K_BITMAP, &stock_bitmap, 0, 0, NULL, NULL, NULL };

static obj *find(void *h)
{
    if (h == &stock_font || h == &stock_bitmap)
        return h;
    for (obj *o = objects; o; o = o->next)
        if (o->key == h)
            return o;
    return NULL;
}

static obj *add(int kind, void *key)
{
    obj *o = calloc(1, sizeof(obj));
    o->kind = kind;
    o->key = key ? key : o;
    o->font = &stock_font;
    o->bitmap = &stock_bitmap;
    o->next = objects;
    objects = o;
    return o;
}

/* Unlinks and frees o, and puts the stock objects back wherever it was selected. */
static void drop(obj *o)
{
    for (obj **p = &objects; *p; p = &(*p)->next)
        if (*p == o) {
            *p = o->next;
            break;
        }
    for (obj *d = objects; d; d = d->next) {
        if (d->font == o)
            d->font = &stock_font;
        if (d->bitmap == o)
            d->bitmap = &stock_bitmap;
    }
    free(o->bits);
    free(o);
}

void *CreateFont(int height, int width, int escapement, int orientation, int weight, uint32_t italic,
                 uint32_t underline, uint32_t strikeout, uint32_t charset, uint32_t out_precision,
                 uint32_t clip_precision, uint32_t quality, uint32_t pitch_and_family, const char *face)
{
    int w = 0, h = 0;
    pthread_mutex_lock(&lock);
    obj *o = add(K_FONT, NULL);
    o->cell_w = stock_font.cell_w;
    o->cell_h = stock_font.cell_h;
    /* A face such as "DisplayLink 5x7" names its glyph size: the cell is one pixel more each way. */
    for (const char *s = face; s && *s; s++)
        if (sscanf(s, "%dx%d", &w, &h) == 2 && w > 0 && h > 0) {
            o->cell_w = w + 1;
            o->cell_h = h + 1;
            break;
        }
    pthread_mutex_unlock(&lock);
    return o;
}

void *CreateCompatibleDC(void *hdc)
{
    pthread_mutex_lock(&lock);
    obj *o = add(K_DC, NULL);
    pthread_mutex_unlock(&lock);
    return o;
}

void *CreateRectRgn(int left, int top, int right, int bottom)
{
    pthread_mutex_lock(&lock);
    obj *o = add(K_REGION, NULL);
    pthread_mutex_unlock(&lock);
    return o;
}

void *CreateDIBSection(void *hdc, const int32_t *info, uint32_t usage, void **bits, void *section, uint32_t offset)
{
    /* info points at a BITMAPINFOHEADER: biSize, biWidth, biHeight. */
    int64_t size = (int64_t)info[1] * llabs(info[2]) * 4;
    pthread_mutex_lock(&lock);
    obj *o = add(K_BITMAP, NULL);
    o->bits = calloc(size > 0 ? size : 1, 1);
    *bits = o->bits;
    pthread_mutex_unlock(&lock);
    return o;
}

/* Selecting a font or bitmap returns the one of that kind selected before. A DC this file did not
 * make (Mono's) gets a record of its own, so that DrawText can measure with its font. */
void *SelectObject(void *hdc, void *h)
{
    void *old = NULL;
    pthread_mutex_lock(&lock);
    obj *o = find(h), *dc = find(hdc);
    if (o && (o->kind == K_FONT || o->kind == K_BITMAP)) {
        if (!dc)
            dc = add(K_FOREIGN_DC, hdc);
        if (o->kind == K_FONT) {
            old = dc->font;
            dc->font = o;
        } else {
            old = dc->bitmap;
            dc->bitmap = o;
        }
    }
    pthread_mutex_unlock(&lock);
    return old;
}

int DeleteObject(void *h)
{
    pthread_mutex_lock(&lock);
    obj *o = find(h);
    if (o && o->kind != K_DC && o->kind != K_FOREIGN_DC && o != &stock_font && o != &stock_bitmap)
        drop(o);
    pthread_mutex_unlock(&lock);
    return 1;
}

int DeleteDC(void *hdc)
{
    pthread_mutex_lock(&lock);
    obj *o = find(hdc);
    if (o && o->kind == K_DC)
        drop(o);
    pthread_mutex_unlock(&lock);
    return 1;
}

/* Measures one line of count UTF-16 characters (-1: up to the terminating zero) in the selected
 * font's cell; with DT_CALCRECT the rect's right and bottom are set. Returns the text height. */
int DrawText(void *hdc, const uint16_t *text, int count, RECT *rect, uint32_t format)
{
    int n = 0;
    pthread_mutex_lock(&lock);
    obj *dc = find(hdc);
    obj *font = dc ? dc->font : &stock_font;
    while (text && (count < 0 ? text[n] != 0 : n < count))
        n++;
    if (format & DT_CALCRECT) {
        rect->right = rect->left + n * font->cell_w;
        rect->bottom = rect->top + font->cell_h;
    }
    pthread_mutex_unlock(&lock);
    return font->cell_h;
}

int SetGraphicsMode(void *hdc, int mode) { return 1; }
int GetMapMode(void *hdc) { return 1; /* MM_TEXT */ }
int SetMapMode(void *hdc, int mode) { return 1; }
int SelectClipRgn(void *hdc, void *region) { return 1; }
uint32_t SetTextColor(void *hdc, int color) { return 0; }
uint32_t SetBkColor(void *hdc, int color) { return 0; }
int SetBkMode(void *hdc, int mode) { return 1; }

int GdiAlphaBlend(void *dest, int x, int y, int w, int h, void *src, int sx, int sy, int sw, int sh, uint32_t blend)
{
    return 1;
}

int BitBlt(void *dest, int x, int y, int w, int h, void *src, int sx, int sy, uint32_t rop)
{
    return 1;
}
