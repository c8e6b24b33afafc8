/* Build helper of the flxdrv.dll stand-in (flxdrv.c): renames its exports NAME_N to NAME@N, the
 * stdcall names of the vendor driver (e.g. _flxConnectVB@4), which GNU ld cannot write itself,
 * and rebuilds the SysV symbol hash table for the new names. Usage: atnames libflxdrv.so
 * (linked with -Wl,--hash-style=sysv). */
#include <ctype.h>
#include <elf.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

static unsigned long elf_hash(const unsigned char *name)
{
    unsigned long h = 0, g;
    while (*name) {
        h = (h << 4) + *name++;
        if ((g = h & 0xf0000000))
            h ^= g >> 24;
        h &= ~g;
    }
    return h;
}

int main(int argc, char **argv)
{
    FILE *f = argc == 2 ? fopen(argv[1], "r+b") : NULL;
    Elf64_Shdr *sh, *dynsym = NULL, *hash = NULL;
    Elf64_Sym *sym;
    char *buf, *str, *p;
    Elf32_Word *h, *bucket, *chain, i, n;
    long size;
    int k;
    if (f == NULL || fseek(f, 0, SEEK_END) != 0 || (size = ftell(f)) <= 0)
        return 1;
    buf = malloc((size_t)size);
    rewind(f);
    if (fread(buf, 1, (size_t)size, f) != (size_t)size)
        return 1;
    sh = (Elf64_Shdr *)(buf + ((Elf64_Ehdr *)buf)->e_shoff);
    for (k = 0; k < ((Elf64_Ehdr *)buf)->e_shnum; k++) {
        if (sh[k].sh_type == SHT_DYNSYM)
            dynsym = &sh[k];
        if (sh[k].sh_type == SHT_HASH)
            hash = &sh[k];
    }
    if (dynsym == NULL || hash == NULL)
        return 1;
    sym = (Elf64_Sym *)(buf + dynsym->sh_offset);
    str = buf + sh[dynsym->sh_link].sh_offset;
    n = (Elf32_Word)(dynsym->sh_size / sizeof *sym);
    for (i = 1; i < n; i++) {
        p = strrchr(str + sym[i].st_name, '_');
        if (strncmp(str + sym[i].st_name, "_flx", 4) == 0 && p != NULL && isdigit((unsigned char)p[1]))
            *p = '@';
    }
    h = (Elf32_Word *)(buf + hash->sh_offset);
    bucket = h + 2;
    chain = bucket + h[0];
    memset(bucket, 0, sizeof *h * (h[0] + h[1]));
    for (i = 1; i < h[1]; i++) {
        unsigned long b = elf_hash((unsigned char *)str + sym[i].st_name) % h[0];
        chain[i] = bucket[b];
        bucket[b] = i;
    }
    rewind(f);
    return fwrite(buf, 1, (size_t)size, f) == (size_t)size && fclose(f) == 0 ? 0 : 1;
}
