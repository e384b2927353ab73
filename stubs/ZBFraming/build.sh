#!/usr/bin/env bash
# Builds the ZBFraming stand-in (libZBFraming.so) next to this script; 009's project copies it to its output.
set -euo pipefail
cd "$(dirname "$0")"
gcc -std=c99 -O2 -Wall -Wextra -Wno-unused-parameter -shared -fPIC -o libZBFraming.so ZBFraming.c
