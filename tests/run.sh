#!/bin/bash
# Builds the library, its example, the program and the tests, starts the stand-ins that the tests need
# (Xvfb, the tracking server, the native sms.dll/coredll.dll, IExplore on PATH) and runs the tests under Mono.
# Ends with the line "N passed, N failed".
set -u
cd "$(dirname "$0")/.."
ROOT=$PWD
dotnet build tests/Tests.csproj -nologo -v q || exit 1
dotnet build GPS/example/GPSExample.csproj -nologo -v q || exit 1
bash stubs/native/build.sh || exit 1

WORK=$(mktemp -d)
PIDS=""
if [ -z "${DISPLAY:-}" ]; then
    Xvfb :97 -screen 0 1024x768x24 >/dev/null 2>&1 & PIDS="$PIDS $!"
    export DISPLAY=:97
fi
PORT=${TRACKME_TEST_PORT:-8399}
python3 stubs/server.py $PORT "$WORK/server" >"$WORK/server.log" 2>&1 & PIDS="$PIDS $!"
sleep 1

export http_proxy=http://127.0.0.1:$PORT no_proxy=127.0.0.1,localhost MONO_IOMAP=all
export LD_LIBRARY_PATH="$ROOT/stubs/native/out" PATH="$ROOT/stubs:$PATH"
export SMS_OUTBOX="$WORK/sms_outbox.txt" COREDLL_LOG="$WORK/coredll.log" BROWSER_LOG="$WORK/iexplore.log"
export TRACKME_SERVER_DATA="$WORK/server"

RUNNER="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
# No test AppDomain: unloading one under Mono can hang after the last test. The timeout keeps a hang from stalling CI.
timeout -k 10 900 mono "$RUNNER" tests/bin/Debug/net48/Tests.dll -noshadow -appdomains denied "$@" 2>&1 | tee "$WORK/out.txt"
RC=${PIPESTATUS[0]}
kill $PIDS 2>/dev/null

LINE=$(grep -o "Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*, Skipped: [0-9]*" "$WORK/out.txt" | tail -1)
if [ -z "$LINE" ]; then
    echo "0 passed, 1 failed"
    exit 1
fi
set -- $(echo "$LINE" | tr -dc '0-9 ')
echo "$(( $1 - $2 - $3 - $4 )) passed, $(( $2 + $3 )) failed"
exit $RC
