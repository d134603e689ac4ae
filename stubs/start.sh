#!/usr/bin/env bash
# Starts the plug-in the way the platform does: builds, starts the brokerage stand-in with the sample
# seed on a loopback port in the background, and the host stand-in in the foreground with
# NORBEFEN_BASE_URI pointed at it. The brokerage stand-in stops when the host ends.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build Norbefen.ESignal.Plugin.sln -nologo -v q >&2
port=${NORBEFEN_PORT:-8089}
mono stubs/Brokerage/bin/Debug/net48/Brokerage.exe "http://127.0.0.1:$port/" stubs/Brokerage/seed.xml >&2 &
broker=$!
trap 'kill $broker 2>/dev/null' EXIT
for _ in $(seq 50); do (echo > "/dev/tcp/127.0.0.1/$port") 2>/dev/null && break; sleep 0.2; done
NORBEFEN_BASE_URI="http://127.0.0.1:$port/" mono stubs/Host/bin/Debug/net48/Host.exe
