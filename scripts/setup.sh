#!/usr/bin/env bash
# Installs what is missing (Mono, Xvfb, gcc, python3 from Debian), builds the native stand-ins
# (stubs/winmm, stubs/rf4000) and the program.
set -e
cd "$(dirname "$0")/.."
missing=""
command -v mono >/dev/null || missing="$missing mono-complete"
command -v Xvfb >/dev/null || missing="$missing xvfb"
command -v gcc >/dev/null || missing="$missing gcc"
command -v python3 >/dev/null || missing="$missing python3"
if [ -n "$missing" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null
fi
gcc -shared -fPIC -o stubs/winmm/libwinmm.so stubs/winmm/winmm.c
gcc -shared -fPIC -o stubs/rf4000/libmodemctl.so stubs/rf4000/modemctl.c -ldl
dotnet build src/PELVOTO.csproj -nologo -v q
