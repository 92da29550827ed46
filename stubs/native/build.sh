#!/bin/sh
# Builds the native stand-ins for the phone's DLLs (sms.dll, coredll.dll) into out/,
# named as Mono looks for them through LD_LIBRARY_PATH: libsms.dll.so, libcoredll.dll.so.
set -e
cd "$(dirname "$0")"
mkdir -p out
gcc -shared -fPIC -O2 -Wall -o out/libsms.dll.so sms.c
gcc -shared -fPIC -O2 -Wall -o out/libcoredll.dll.so coredll.c
