#!/usr/bin/env bash
# Windows ana makinesinin stand-in'i: libwindows.so derlemede exe'nin yanına konur (ralrovo.csproj);
# burada yalnız cmd betiği PATH'e kurulur.
set -e
install -m 755 "$(dirname "$0")/cmd" /usr/local/bin/cmd
