#!/bin/bash
# The start: builds, runs the server stand-in in the background, then the game's host (Ctrl+C stops both).
# Arguments go to the host, e.g. ./start.sh --frames 300
set -e
cd "$(dirname "$0")"
dotnet build -v q -nologo -clp:ErrorsOnly stubs/Server/Server.csproj
dotnet build -v q -nologo -clp:ErrorsOnly host/Host.csproj
dotnet stubs/Server/bin/Debug/net10.0/Server.dll &
server=$!
trap 'kill $server 2>/dev/null' EXIT
until (exec 3<>/dev/tcp/127.0.0.1/8089) 2>/dev/null; do sleep 0.2; done
dotnet host/bin/Debug/net10.0/Host.dll "$@"
