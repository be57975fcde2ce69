#!/usr/bin/env bash
# Builds the program, the stand-ins and the tests; starts Xvfb and the stand-in server (a second
# one on 5081 offers a newer version for the update test); runs the tests under Mono with the
# program's files in a temporary folder.
set -eo pipefail
cd "$(dirname "$0")"
dotnet build tests/GTClientNew.Tests/GTClientNew.Tests.csproj -nologo -v q
dotnet build stubs/Server/StubServer.csproj -nologo -v q

work=$(mktemp -d)
pids=()
trap 'kill "${pids[@]}" 2>/dev/null; rm -rf "$work"' EXIT
export XDG_CONFIG_HOME=$work/config XDG_DATA_HOME=$work/data

Xvfb :97 -screen 0 1280x1024x24 -nolisten tcp > "$work/xvfb.log" 2>&1 &
pids+=($!)
export DISPLAY=:97
server=stubs/Server/bin/Debug/net10.0/StubServer.dll
dotnet $server --urls http://127.0.0.1:5080 > "$work/server.log" 2>&1 &
pids+=($!)
dotnet $server --urls http://127.0.0.1:5081 --latest-version 9.9.9 > "$work/server-new.log" 2>&1 &
pids+=($!)
for port in 5080 5081; do
  for _ in $(seq 100); do (echo > /dev/tcp/127.0.0.1/$port) 2>/dev/null && break; sleep 0.2; done
done

runner=$(find ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472 -name xunit.console.exe)
status=0
mono "$runner" tests/GTClientNew.Tests/bin/Debug/net48/GTClientNew.Tests.dll -parallel none -noshadow "$@" \
  | tee "$work/results.txt" || status=$?
# The runner's summary, restated as the plain closing line that CI reads.
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' "$work/results.txt" |
  { read -r total errors failed skipped && echo "$((total - errors - failed - skipped)) passed, $((errors + failed)) failed, $skipped skipped"; }
exit $status
