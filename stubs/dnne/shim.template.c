/* stubs/dnne: the native shim template, a stand-in for DNNE (not served). DnneGen.exe
 * writes a C file that includes it and adds one C export per [UnmanagedCallersOnly] public static
 * method; gcc builds that into <AssemblyName>NE.dll beside the assembly. The shim hosts Mono: it
 * attaches to the process's Mono if there is one, else it loads libmonosgen-2.0.so.1; it opens the
 * assembly from its own folder and calls each method through mono_method_get_unmanaged_thunk.
 * On a failure or a managed exception an export prints it to stderr and returns 0 / NULL. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <libgen.h>
#include <limits.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

static const char dnne_assembly[] = DNNE_ASSEMBLY;  /* defined by the generated file that includes this one */

static void *(*get_root_domain)(void), *(*domain_get)(void), *(*jit_init_version)(const char *, const char *);
static void (*config_parse)(const char *), (*domain_set_config)(void *, const char *, const char *);
static void *(*thread_attach)(void *), *(*domain_assembly_open)(void *, const char *), *(*assembly_get_image)(void *);
static void *(*class_from_name)(void *, const char *, const char *), *(*class_get_method_from_name)(void *, const char *, int);
static void *(*method_get_unmanaged_thunk)(void *), *(*object_to_string)(void *, void **);
static char *(*string_to_utf8)(void *);
static void *(*enter_gc_unsafe)(void **), (*exit_gc_unsafe)(void *, void **);
static void (*mono_free_)(void *);

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static void *domain, *image;

static int resolve(void *lib)
{
#define R(f, name) if (!(*(void **)&f = dlsym(lib, name))) return 0
    R(get_root_domain, "mono_get_root_domain"); R(domain_get, "mono_domain_get");
    R(jit_init_version, "mono_jit_init_version"); R(config_parse, "mono_config_parse");
    R(domain_set_config, "mono_domain_set_config"); R(thread_attach, "mono_thread_attach");
    R(domain_assembly_open, "mono_domain_assembly_open"); R(assembly_get_image, "mono_assembly_get_image");
    R(class_from_name, "mono_class_from_name"); R(class_get_method_from_name, "mono_class_get_method_from_name");
    R(method_get_unmanaged_thunk, "mono_method_get_unmanaged_thunk"); R(object_to_string, "mono_object_to_string");
    R(string_to_utf8, "mono_string_to_utf8"); R(mono_free_, "mono_free");
    R(enter_gc_unsafe, "mono_threads_enter_gc_unsafe_region"); R(exit_gc_unsafe, "mono_threads_exit_gc_unsafe_region");
    return 1;
#undef R
}

/* Finds or starts the runtime (a given domain first) and opens the assembly; 0 on failure. */
static int load(void *use)
{
    pthread_mutex_lock(&lock);
    Dl_info self;
    char dir[PATH_MAX], path[PATH_MAX + sizeof dnne_assembly];
    if ((use || !domain) && dladdr((void *)load, &self) && realpath(self.dli_fname, dir)) {
        snprintf(path, sizeof path, "%s/%s", dirname(dir), dnne_assembly);
        if (resolve(RTLD_DEFAULT))
            domain = use ? use : get_root_domain();
        else if (resolve(dlopen("libmonosgen-2.0.so.1", RTLD_NOW | RTLD_GLOBAL))) {
            config_parse(NULL);
            domain = jit_init_version(dnne_assembly, "v4.0.30319");
            domain_set_config(domain, dir, "");
        }
        image = NULL;
        if (domain) {
            void *stack, *cookie = enter_gc_unsafe(&stack), *assembly = NULL;
            if (thread_attach(domain)) assembly = domain_assembly_open(domain, path);
            image = assembly ? assembly_get_image(assembly) : NULL;
            exit_gc_unsafe(cookie, &stack);
        }
    }
    if (!image) fprintf(stderr, "dnne: cannot load Mono (libmonosgen-2.0.so.1) or %s\n", dnne_assembly);
    pthread_mutex_unlock(&lock);
    return image != NULL;
}

typedef struct { void *thunk, *domain; } dnne_slot;

/* The thunk of ns.type::name with argc parameters, cached in slot; attaches the calling thread.
 * A managed caller (DllImport) arrives GC-safe: the runtime is called from a GC-unsafe region, as
 * Mono's hybrid suspend requires (else a contended runtime lock aborts the process). */
static void *dnne_thunk(dnne_slot *slot, const char *ns, const char *type, const char *name, int argc)
{
    if (!load(NULL)) return NULL;
    void *stack, *cookie = enter_gc_unsafe(&stack);
    thread_attach(domain);
    if (slot->domain != domain) {
        void *klass = class_from_name(image, ns, type);
        void *method = klass ? class_get_method_from_name(klass, name, argc) : NULL;
        if (method) slot->thunk = method_get_unmanaged_thunk(method), slot->domain = domain;
        else fprintf(stderr, "dnne: no method %s.%s::%s\n", ns, type, name);
    }
    exit_gc_unsafe(cookie, &stack);
    return slot->domain == domain ? slot->thunk : NULL;
}

/* 1 when no exception was thrown; else prints it (ToString runs managed code: the thread leaves
 * its GC-safe native state for that, as Mono's hybrid suspend requires). */
static int dnne_ok(void *exception)
{
    if (!exception) return 1;
    void *stack, *cookie = enter_gc_unsafe(&stack);
    char *text = string_to_utf8(object_to_string(exception, NULL));
    exit_gc_unsafe(cookie, &stack);
    fprintf(stderr, "dnne: %s\n", text);
    mono_free_(text);
    return 0;
}

/* Loads the runtime and the assembly now instead of at the first call. */
void preload_runtime(void) { load(NULL); }

/* Uses the given Mono domain of this process (null: the calling thread's current one). */
void reuse_runtime(void *use)
{
    if (resolve(RTLD_DEFAULT)) load(use ? use : domain_get() ? domain_get() : get_root_domain());
}
