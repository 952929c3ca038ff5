#!/usr/bin/env bash
# The one start command: `bash run.sh` builds the program and starts it from bin/Debug against the
# stand-ins in stubs/ (the water system's portal and device console, the serial line, Chromium as an
# unprivileged user, Xvfb when there is no display); `bash run.sh test` runs the tests against them.
# It ends what it started, by pid, when the program (or the test run) ends.
set -u
cd "$(dirname "$0")"
root=$(pwd)
export PORTAL_PORT=${PORTAL_PORT:-8080} CONSOLE_PORT=${CONSOLE_PORT:-9751} DAQ_PORT=${DAQ_PORT:-9750}
# two buffers never pass within the program's 20-second polling; tests use the shortest such period
[ "${1:-}" = test ] && export BUFFER_SECONDS=${BUFFER_SECONDS:-30}
export PORTAL_USER=${PORTAL_USER:-tester@water.test} PORTAL_PASSWORD=${PORTAL_PASSWORD:-water}
pids=()
cleanup() {
    for pid in "${pids[@]}"; do kill "$pid" 2>/dev/null; done
    wait 2>/dev/null
    rm -f bin/Debug/COM4
}
trap cleanup EXIT

dotnet build AutomationProject.csproj -nologo -v q || exit 1
dotnet build stubs/WaterSystem/WaterSystem.csproj -nologo -v q || exit 1
gcc -shared -fPIC -O2 -o bin/Debug/serial_shim.so stubs/serial_shim.c -ldl || exit 1

if [ -z "${DISPLAY:-}" ]; then
    Xvfb :77 -screen 0 1600x1200x24 -nolisten tcp >/dev/null 2>&1 & pids+=($!)
    export DISPLAY=:77
    sleep 1
    # the program maximizes Chromium's window, which needs a window manager
    openbox >/dev/null 2>&1 & pids+=($!)
fi

mono stubs/WaterSystem/bin/WaterSystem.exe & pids+=($!)
for _ in $(seq 100); do (exec 3<>"/dev/tcp/127.0.0.1/$PORTAL_PORT") 2>/dev/null && break; sleep 0.2; done

rm -f bin/Debug/COM4
socat pty,link="$root/bin/Debug/COM4",raw,echo=0 "tcp:127.0.0.1:$CONSOLE_PORT" & pids+=($!)
for _ in $(seq 50); do [ -e bin/Debug/COM4 ] && break; sleep 0.1; done

# Chromium refuses to run as root without --no-sandbox, which the program does not pass
mkdir -p data/chromedriver /tmp/chromium-nobody && chmod 1777 /tmp/chromium-nobody
cat > data/chromedriver/chromedriver <<'LAUNCHER'
#!/bin/sh
exec runuser -u nobody -- env -u LD_PRELOAD HOME=/tmp/chromium-nobody /usr/bin/chromedriver "$@"
LAUNCHER
chmod +x data/chromedriver/chromedriver

export LD_PRELOAD="$root/bin/Debug/serial_shim.so"
if [ "${1:-}" = test ]; then
    dotnet test tests/AutomationProject.Tests.csproj -nologo "${@:2}"
else
    echo "In the login form, Water System Link: http://127.0.0.1:$PORTAL_PORT/water_systems/1"
    echo "User Name: $PORTAL_USER   Password: $PORTAL_PASSWORD   Tester Name: any"
    (cd bin/Debug && mono AutomationProject.exe)
fi
