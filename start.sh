#!/usr/bin/env bash
# Starts the game: the game server stand-in on 127.0.0.1, then the Player with http_proxy pointing
# the game's requests at it. Type commands on standard input (see README.md).
set -euo pipefail
cd "$(dirname "$0")"
port=${GAME_SERVER_PORT:-8780}
for p in stubs/Player stubs/GameServer; do dotnet build -v q -nologo "$p" >&2; done
dotnet stubs/GameServer/bin/Debug/net10.0/GameServer.dll "$port" >&2 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
for _ in $(seq 50); do (echo > /dev/tcp/127.0.0.1/"$port") 2>/dev/null && break; sleep 0.1; done
http_proxy=http://127.0.0.1:$port dotnet stubs/Player/bin/Debug/net10.0/Player.dll
