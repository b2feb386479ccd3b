#!/usr/bin/env bash
# Runs one pass of the collector with its stand-ins: builds the program into out/slcp and the
# stand-ins (the native telemetry library and the HTTP server) into out/stubs, starts the server
# on localhost:8377 (the shipped settings' servers) saving under out/server, runs one pass with
# the given bitness (64 when none is given), prints its exit code and stops the server.
set -eu
cd "$(dirname "$0")/.."
dotnet build src/Slcp.csproj -o out/slcp -v q -nologo
dotnet build stubs/Stubs.csproj -o out/stubs -v q -nologo
dotnet out/stubs/Stubs.dll 8377 out/server &
server=$!
trap 'kill $server' EXIT
for _ in $(seq 50); do
  (exec 3<>/dev/tcp/localhost/8377) 2>/dev/null && break
  sleep 0.2
done
set +e
LD_LIBRARY_PATH=out/stubs dotnet out/slcp/NationalInstruments.UDC.Slcp.dll "${1:-64}"
echo "exit code: $?"
