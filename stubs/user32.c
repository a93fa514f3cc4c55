/*
 * Stand-in for the Windows user32.dll under Mono, which has none. Mono finds this libuser32.so
 * beside the calling assembly. Each function hands its call to User32Stub.dll, loaded from the
 * folder of this library into the running Mono domain, which answers from the Mono control that
 * the handle names.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <libgen.h>
#include <limits.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <mono/jit/jit.h>
#include <mono/metadata/assembly.h>
#include <mono/metadata/debug-helpers.h>

static MonoMethod *send_message, *get_scroll_pos, *get_window_rect;

static MonoMethod *find(MonoImage *image, const char *name)
{
    MonoMethodDesc *desc = mono_method_desc_new(name, 1);
    MonoMethod *method = mono_method_desc_search_in_image(desc, image);
    mono_method_desc_free(desc);
    return method;
}

static int load(void)
{
    if (send_message)
        return 1;
    Dl_info info;
    char path[PATH_MAX];
    if (!dladdr((void *)load, &info))
        return 0;
    snprintf(path, sizeof path, "%s", info.dli_fname);
    char assembly[PATH_MAX];
    snprintf(assembly, sizeof assembly, "%s/User32Stub.dll", dirname(path));
    MonoAssembly *a = mono_domain_assembly_open(mono_domain_get(), assembly);
    if (!a)
        return 0;
    MonoImage *image = mono_assembly_get_image(a);
    get_scroll_pos = find(image, "User32Stub.User32:GetScrollPos(intptr,int)");
    get_window_rect = find(image, "User32Stub.User32:GetWindowRect(intptr,intptr)");
    send_message = find(image, "User32Stub.User32:SendMessage(intptr,int,intptr,intptr)");
    return send_message != NULL;
}

static MonoObject *call(MonoMethod *method, void **args)
{
    MonoObject *exc = NULL;
    MonoObject *result = mono_runtime_invoke(method, NULL, args, &exc);
    return exc ? NULL : result;
}

/* wParam and lParam take the whole register: callers pass them as int or as IntPtr. */
intptr_t SendMessage(intptr_t hwnd, int msg, intptr_t wparam, intptr_t lparam)
{
    if (!load())
        return 0;
    void *args[] = { &hwnd, &msg, &wparam, &lparam };
    MonoObject *r = call(send_message, args);
    return r ? *(intptr_t *)mono_object_unbox(r) : 0;
}

int GetScrollPos(intptr_t hwnd, int bar)
{
    if (!load())
        return 0;
    void *args[] = { &hwnd, &bar };
    MonoObject *r = call(get_scroll_pos, args);
    return r ? *(int *)mono_object_unbox(r) : 0;
}

int GetWindowRect(intptr_t hwnd, void *rect)
{
    if (!load())
        return 0;
    intptr_t p = (intptr_t)rect;
    void *args[] = { &hwnd, &p };
    MonoObject *r = call(get_window_rect, args);
    return r ? *(int *)mono_object_unbox(r) : 0;
}
