#!/bin/bash
# Starts TrackMe under Mono with the stand-ins from stubs/: the GPS receiver on COM4 (sample route), the tracking
# server reached through http_proxy, sms.dll and coredll.dll, and IExplore on PATH. Their output goes to $WORK.
# Needs an X display (e.g. Xvfb :99 & export DISPLAY=:99).
set -u
cd "$(dirname "$0")/.."
ROOT=$PWD
WORK=${WORK:-/tmp/trackme}
mkdir -p "$WORK"
dotnet build TrackMe/TrackMe.csproj -nologo -v q >/dev/null || exit 1
bash stubs/native/build.sh || exit 1
python3 stubs/gps_receiver.py "$WORK/gps4" stubs/sample.nmea & RECEIVER=$!
python3 stubs/server.py 8399 "$WORK/server" 2>"$WORK/server.log" & SERVER=$!
sleep 1
export COM4="$WORK/gps4" MONO_IOMAP=all http_proxy=http://127.0.0.1:8399 no_proxy=127.0.0.1,localhost
export LD_LIBRARY_PATH="$ROOT/stubs/native/out" PATH="$ROOT/stubs:$PATH"
export SMS_OUTBOX="$WORK/sms_outbox.txt" COREDLL_LOG="$WORK/coredll.log" BROWSER_LOG="$WORK/iexplore.log"
mono TrackMe/bin/Debug/net48/TrackMe.exe
kill $RECEIVER $SERVER 2>/dev/null
