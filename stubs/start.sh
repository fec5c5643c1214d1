#!/usr/bin/env bash
# Starts the program on this machine: builds when needed, starts the server stand-in on loopback,
# points apiurl in the built program's .exe.config at it, and runs the program with Mono (under
# xvfb-run when there is no display). The server stops when the program ends.
# Usage: bash stubs/start.sh [DEVICE_FOLDER]    (no folder: one silent device of each kind)
set -euo pipefail
cd "$(dirname "$0")/.."
[ $# -gt 0 ] && export NAUDIO_DEVICES="$(realpath "$1")"
port="${PORT:-5080}"
app=src/DraviZa_for_Video/bin/Debug/net48

dotnet build -nologo -v q
dotnet stubs/VoicelogServer/bin/Debug/net10.0/VoicelogServer.dll --urls "http://127.0.0.1:$port" --data "${TMPDIR:-/tmp}/voicelog-data" &
server=$!
trap 'kill $server' EXIT
until (echo > "/dev/tcp/127.0.0.1/$port") 2> /dev/null; do sleep 0.2; done

sed -i "/name=\"apiurl\"/,/<\/value>/ s|<value>.*</value>|<value>http://127.0.0.1:$port/</value>|" "$app/DraviZa_for_Video.exe.config"
if [ -n "${DISPLAY:-}" ]; then
  mono "$app/DraviZa_for_Video.exe"
else
  xvfb-run -a mono "$app/DraviZa_for_Video.exe"
fi
