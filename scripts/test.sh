#!/usr/bin/env bash
# Builds everything, starts Xvfb and the SQL Server stand-in (port 14330) on a fresh folder, runs
# all tests under Mono, then stops what it started.
set -u
cd "$(dirname "$0")/.."
top=$PWD
bash scripts/setup.sh || exit 1
work=$(mktemp -d)
Xvfb :97 -screen 0 1024x768x24 >"$work/xvfb.log" 2>&1 &
xvfb=$!
python3 stubs/sqlserver/sqlserver.py "$work/sqlserver" --port 14330 >"$work/sqlserver.log" 2>&1 &
sql=$!
sleep 1
DISPLAY=:97 SQLSERVER=localhost,14330 MONO_IOMAP=all LD_PRELOAD="$top/stubs/rf4000/libmodemctl.so" \
  dotnet test tests/PELVOTO.Tests.csproj -nologo 2>&1 | tee "$work/test.log"
status=${PIPESTATUS[0]}
kill "$sql" "$xvfb"
exit "$status"
