#!/bin/sh
# Builds the Win32 stand-ins into OUTDIR: libkernel32.so, libuser32.so and libwinpath.so (the LD_PRELOAD path mapper).
set -e
out=${1:?usage: build.sh OUTDIR}
src=$(dirname "$0")
mkdir -p "$out"
gcc -shared -fPIC -O2 -Wall -o "$out/libkernel32.so" "$src/kernel32.c"
gcc -shared -fPIC -O2 -Wall -o "$out/libuser32.so" "$src/user32.c"
ln -sf libuser32.so "$out/libUSER32.DLL.so"  # Mono strips only a lower-case ".dll" when probing
gcc -shared -fPIC -O2 -Wall -o "$out/libwinpath.so" "$src/winpath.c" -ldl
