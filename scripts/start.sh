#!/usr/bin/env bash
# Builds and starts the program with its stand-ins: SQL Server (stubs/sqlserver) on port 1433 and
# the tag reader (stubs/rf4000) on /dev/ttyUSB-rf4000, each only when it is not running yet, and
# Xvfb when there is no DISPLAY. Their files stay in $PELVOTO_DATA (by default ~/.pelvoto).
set -e
cd "$(dirname "$0")/.."
top=$PWD
bash scripts/setup.sh
data=${PELVOTO_DATA:-$HOME/.pelvoto}
mkdir -p "$data"
if ! (exec 3<>/dev/tcp/127.0.0.1/1433) 2>/dev/null; then
  nohup python3 stubs/sqlserver/sqlserver.py "$data/sqlserver" >"$data/sqlserver.log" 2>&1 &
  sleep 1
fi
if [ ! -e /dev/ttyUSB-rf4000 ]; then
  touch "$data/live.txt"
  [ -f "$data/readings.txt" ] || cp stubs/rf4000/readings.txt "$data/readings.txt"
  nohup python3 stubs/rf4000/rf4000.py --readings "$data/readings.txt" \
    < <(tail -n 0 -f "$data/live.txt") >"$data/rf4000.log" 2>&1 &
  sleep 1
fi
if [ -z "${DISPLAY:-}" ]; then
  Xvfb :99 -screen 0 1024x768x24 >/dev/null 2>&1 &
  export DISPLAY=:99
  sleep 1
fi
cd src/bin/Debug/net48
MONO_IOMAP=all LD_PRELOAD="$top/stubs/rf4000/libmodemctl.so" exec mono PELVOTO.exe
