#!/bin/sh
# Builds the native stand-ins in stubs/ (gcc).
set -e
cd "$(dirname "$0")"
gcc -shared -fPIC -O2 -Wl,-soname,libkernel32.so -o kernel32/libkernel32.so kernel32/kernel32.c -ldl
gcc -shared -fPIC -O2 -s -Wl,--hash-style=sysv -o flxdrv/libflxdrv.so flxdrv/flxdrv.c
gcc -O2 -o flxdrv/atnames.tmp flxdrv/atnames.c && ./flxdrv/atnames.tmp flxdrv/libflxdrv.so && rm flxdrv/atnames.tmp
