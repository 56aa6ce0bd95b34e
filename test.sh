#!/usr/bin/env bash
# Builds every project and runs the xunit tests under Mono; prints "N passed, N failed".
# Run it under Xvfb (forms are created in tests): MONO_IOMAP=all xvfb-run -a ./test.sh
set -eo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build TALDAREN.slnx -nologo -v q
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
out=$(mktemp)
set +e
mono "$runner" tests/bin/Debug/net48/TALDAREN.Tests.dll -noshadow -parallel none 2>&1 | tee "$out"
rc=${PIPESTATUS[0]}
set -e
line=$(grep -E 'Total: [0-9]+' "$out" | tail -n 1)
total=$(sed -E 's/.*Total: ([0-9]+).*/\1/' <<<"$line")
failed=$(sed -E 's/.*Failed: ([0-9]+).*/\1/' <<<"$line")
errors=$(sed -E 's/.*Errors: ([0-9]+).*/\1/' <<<"$line")
skipped=$(sed -E 's/.*Skipped: ([0-9]+).*/\1/' <<<"$line")
echo "$((total - failed - skipped)) passed, $((failed + errors)) failed, ${skipped} skipped"
exit $rc
