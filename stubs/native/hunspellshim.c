/*
 * Stand-in for libhunspell.dll, the Windows build of Hunspell with its old C wrapper
 * (hunspell_* export names), as Telvinia.Data.SpellCheck calls it. Each export hands on
 * to Debian's libhunspell (Hunspell_* C API). Mono reaches this library through the dllmap
 * for libhunspell.dll in the exe's config. Words pass through as the dictionary's bytes.
 */
#include <hunspell/hunspell.h>

void *hunspell_initialize(const char *afffile, const char *dictfile)
{
    return Hunspell_create(afffile, dictfile);
}

void hunspell_uninitialize(void *context)
{
    if (context)
        Hunspell_destroy((Hunhandle *)context);
}

int hunspell_spell(void *context, const char *word)
{
    return Hunspell_spell((Hunhandle *)context, word) != 0;
}

int hunspell_suggest(void *context, const char *word, char ***suggs)
{
    *suggs = 0;
    return Hunspell_suggest((Hunhandle *)context, suggs, word);
}

int hunspell_analyze(void *context, const char *word, char ***suggs)
{
    *suggs = 0;
    return Hunspell_analyze((Hunhandle *)context, suggs, word);
}

int hunspell_stem(void *context, const char *word, char ***suggs)
{
    *suggs = 0;
    return Hunspell_stem((Hunhandle *)context, suggs, word);
}

void hunspell_suggest_free(void *context, char **suggs, int len)
{
    if (suggs)
        Hunspell_free_list((Hunhandle *)context, &suggs, len);
}

int hunspell_add(void *context, const char *word)
{
    return Hunspell_add((Hunhandle *)context, word);
}

char *hunspell_get_dic_encoding(void *context)
{
    return Hunspell_get_dic_encoding((Hunhandle *)context);
}
