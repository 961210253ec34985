#!/bin/sh
# Starts FendaLix.exe under Mono with the Windows stand-ins of stubs/ (see README.md). It runs
# from out/run, which holds the folder c:/windows/system32 that the Recover Disk step changes
# to, and a folder X: for each simulated volume X. Given a command, runs that command the same
# way instead.
here=$(cd "$(dirname "$0")" && pwd)
mkdir -p "$here/out/run/c:/windows/system32"
export FENDALIX_MACHINE="${FENDALIX_MACHINE:-$here/stubs/machine.txt}"
export FENDALIX_VOLUMES="${FENDALIX_VOLUMES:-$here/out/run}"
export LD_LIBRARY_PATH="$here/out/stubs${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
# Mono's own configuration maps kernel32.dll into the process itself, so the kernel32 stand-in
# is preloaded into it.
export LD_PRELOAD="$here/out/stubs/libkernel32.so${LD_PRELOAD:+:$LD_PRELOAD}"
export PATH="$here/out/stubs:$PATH"
export MONO_IOMAP=all
cd "$here/out/run"
[ $# -gt 0 ] || set -- mono "$here/src/bin/Debug/net48/FendaLix.exe"
[ -n "$DISPLAY" ] || set -- xvfb-run -a "$@"
exec "$@"
