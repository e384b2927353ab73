#!/usr/bin/env bash
# Builds the kernel32 stand-in (libKernel32.so) next to this script; 004's project copies it to its output.
set -euo pipefail
cd "$(dirname "$0")"
gcc -std=c99 -O2 -Wall -Wextra -Wno-unused-parameter -shared -fPIC -o libKernel32.so Kernel32.c
