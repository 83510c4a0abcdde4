#!/usr/bin/env bash
# Starts the app in the host program (which plays the Android phone) together with the cloud
# stand-in on loopback; commands are read from standard input. The server stops with the host.
set -euo pipefail
cd "$(dirname "$0")/../.."
dotnet build stubs/AndroidHost/AndroidHost.csproj -v q -nologo >&2
dotnet build stubs/OversightServer/OversightServer.csproj -v q -nologo >&2
port=${OVERSIGHT_PORT:-5080}
reads=${OVERSIGHT_READS:-${XDG_DATA_HOME:-$HOME/.local/share}/oversight-reads}
ready=$(mktemp)
dotnet stubs/OversightServer/bin/Debug/net10.0/OversightServer.dll --url "http://127.0.0.1:$port/api/" --reads "$reads" > "$ready" &
server=$!
trap 'kill $server 2>/dev/null; rm -f "$ready"' EXIT
until grep -q "listening" "$ready"; do kill -0 $server || exit 1; sleep 0.2; done
OVERSIGHT_API_URL="http://127.0.0.1:$port/api/" dotnet stubs/AndroidHost/bin/Debug/net10.0/AndroidHost.dll "$@"
