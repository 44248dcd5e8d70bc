#!/usr/bin/env bash
# Builds the stand-in HIDInterface.dll (32-bit Windows) with Debian's MinGW cross compiler
# (apt-get install -y gcc-mingw-w64-i686), then checks that its export table holds the ten
# entry points of HIDInterfaceWrapper.cs.
set -e
cd "$(dirname "$0")"
i686-w64-mingw32-gcc -shared -O2 -Wall -static-libgcc -o HIDInterface.dll HIDInterface.c HIDInterface.def
exports=$(i686-w64-mingw32-objdump -p HIDInterface.dll)
for name in $(grep -o 'EntryPoint = "[^"]*"' ../../CalnoRel/HIDInterfaceWrapper.cs | cut -d'"' -f2); do
    if ! grep -qF -- "$name" <<<"$exports"; then
        echo "HIDInterface.dll does not export $name" >&2
        exit 1
    fi
    echo "exported: $name"
done
count=$(sed -n '/Ordinal\/Name Pointer/,/^$/p' <<<"$exports" | grep -cE '^\s+\[')
if [ "$count" != 10 ]; then
    echo "HIDInterface.dll exports $count names, not the ten" >&2
    exit 1
fi
