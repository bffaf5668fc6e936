#!/usr/bin/env bash
# Starts the app on this machine: the health server stand-in (stubs/ApiServer) on a free loopback
# port, then the phone stand-in (stubs/Host) pointed at it, reading commands from stdin. The
# server stops when the host ends. TORRIVAN_HOST_DATA names the phone's storage folder.
set -euo pipefail
cd "$(dirname "$0")/.."
for p in stubs/ApiServer stubs/Host; do
  out=$(dotnet build "$p" -nologo -v q 2>&1) || { echo "$out"; exit 1; }
done
while port=$((RANDOM % 20000 + 30000)); (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; do :; done
coproc SERVER { exec dotnet stubs/ApiServer/bin/Debug/net10.0/ApiServer.dll "$port"; }
server=$SERVER_PID
trap 'kill "$server" 2>/dev/null; wait "$server" 2>/dev/null || true' EXIT
read -r url <&"${SERVER[0]}"
echo "server stand-in: $url"
export TORRIVAN_API_URL="http://127.0.0.1:$port/health/servlet/AjaxAdapter"
dotnet stubs/Host/bin/Debug/net10.0/Host.dll
