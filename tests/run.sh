#!/bin/bash
# Builds the program and the tests, then runs the tests with xunit under Mono inside Xvfb.
# Prints the runner's output and a last line "N passed, N failed".
set -o pipefail
cd "$(dirname "$0")/.."
[ -f tests/pg-setup.sh ] && bash tests/pg-setup.sh
dotnet build tests/Tests.csproj -c Release -nologo > /tmp/te3-build.log 2>&1 || { grep -E "error" /tmp/te3-build.log | sort -u; echo "0 passed, 1 failed"; exit 1; }
out=tests/bin/Release/net48
cd $out
for try in 1 2; do
  # a run that hangs (a dialog nobody answers keeps the window thread) is ended, well within the CI's time
  MONO_IOMAP=all xvfb-run -a -s "-screen 0 1280x1024x24" timeout -k 10 900 mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe Tests.dll -noshadow -nologo 2>&1 | tee /tmp/xunit.out
  rc=${PIPESTATUS[0]}
  # libgdiplus now and then aborts in fontconfig (a double free in GdipDeleteFont on the finalizer thread):
  # a run that died so, without its summary, is run once more
  grep -q "Native Crash Reporting" /tmp/xunit.out && ! grep -q "TEST EXECUTION SUMMARY" /tmp/xunit.out && grep -q GdipDeleteFont /tmp/xunit.out || break
  echo "the test runner died in libgdiplus; running the tests again"
done
line=$(grep -E "Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+" /tmp/xunit.out | tail -1)
total=$(echo "$line" | sed -E 's/.*Total: ([0-9]+).*/\1/'); failed=$(echo "$line" | sed -E 's/.*Failed: ([0-9]+).*/\1/')
errors=$(echo "$line" | sed -E 's/.*Errors: ([0-9]+).*/\1/'); skipped=$(echo "$line" | sed -E 's/.*Skipped: ([0-9]+).*/\1/')
[ -n "$line" ] || { echo "0 passed, 1 failed"; exit 1; }
echo "$((total - failed - skipped)) passed, $((failed + errors)) failed"
exit $rc
