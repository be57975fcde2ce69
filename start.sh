#!/usr/bin/env bash
# Builds GTClientNew and the stand-in server, starts the server on 127.0.0.1:5080 (the address in
# src/App.config), then the program under Mono on the user's DISPLAY. Arguments go to the server,
# for instance --latest-version 1.1.0 to be offered an update.
set -e
cd "$(dirname "$0")"
dotnet build src/GTClientNew.csproj -nologo -v q
dotnet build stubs/Server/StubServer.csproj -nologo -v q
dotnet build stubs/Installer/Installer.csproj -nologo -v q
dotnet stubs/Server/bin/Debug/net10.0/StubServer.dll --urls http://127.0.0.1:5080 "$@" > stubs/Server/server.log 2>&1 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
for _ in $(seq 100); do (echo > /dev/tcp/127.0.0.1/5080) 2>/dev/null && break; sleep 0.2; done
mono src/bin/Debug/net48/GTClientNew.exe
