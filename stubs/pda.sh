#!/bin/sh
# Lays out the PDA stand-in: builds libcoredll.so and libiphlpapi.so into stubs/bin/ and makes the
# PDA's folders at the machine root, where MONO_IOMAP=all sends the code's paths
# (\Application, \Windows\Desktop, and \windows holding wceload.exe; Mono does not fold case).
set -e
here=$(cd "$(dirname "$0")" && pwd)
mkdir -p "$here/bin" /Application /Windows/Desktop /windows
gcc -shared -fPIC -O2 -o "$here/bin/libcoredll.so" "$here/coredll.c"
gcc -shared -fPIC -O2 -o "$here/bin/libiphlpapi.so" "$here/iphlpapi.c"
cp "$here/wceload.exe" /windows/wceload.exe
