#!/usr/bin/env bash
# Builds the program and the tests, starts the broker and the stand-ins (stubs/start.sh) and runs the
# tests under Mono and Xvfb. The last line reads "N passed, N failed"; the exit code is non-zero on failure.
set -e
cd "$(dirname "$0")"
dotnet build -nologo -v q Tests.csproj
bash ../stubs/start.sh
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
cd bin/Debug/net48
rm -f results.xml
http_proxy=http://127.0.0.1:18080 MONO_IOMAP=all xvfb-run -a -s "-screen 0 1024x768x24" \
  mono "$runner" Tests.dll -noshadow -xml results.xml || true
passed=$(grep -o ' passed="[0-9]*"' results.xml | head -1 | grep -o "[0-9]*" || echo 0)
failed=$(grep -o ' failed="[0-9]*"' results.xml | head -1 | grep -o "[0-9]*" || echo 1)
echo "$passed passed, $failed failed"
[ "$failed" = 0 ] && [ "$passed" -gt 0 ]
