#!/usr/bin/env bash
# Builds the stand-in setup (a 32-bit Windows program) with Debian's MinGW cross compiler
# (apt-get install -y gcc-mingw-w64-i686) where the update host serves it:
# downloads/product/product_setup.exe.
set -e
cd "$(dirname "$0")"
mkdir -p downloads/product
i686-w64-mingw32-gcc -O2 -Wall -mwindows -static-libgcc -o downloads/product/product_setup.exe product_setup.c
if ! i686-w64-mingw32-objdump -f downloads/product/product_setup.exe | grep -q 'pei-i386'; then
    echo "product_setup.exe is not a 32-bit Windows program" >&2
    exit 1
fi
echo "built: downloads/product/product_setup.exe"
