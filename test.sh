#!/usr/bin/env bash
# Builds every project and runs the xunit tests under Mono; prints "N passed, N failed".
# Run it under Xvfb (forms are created in tests): MONO_IOMAP=all xvfb-run -a ./test.sh
# Each test class runs in its own Mono process: the programs keep one-per-process state
# (config.xml read once, the main window, IxdeTec's window thread), as they do when started.
set -eo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
# Mono's file dialog opens in the Desktop folder and refuses a typed path while that folder is missing
mkdir -p "$(xdg-user-dir DESKTOP 2>/dev/null || echo "$HOME/Desktop")"
dotnet build TALDAREN.slnx -nologo -v q
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
# the tests read the programs' neutral (Chinese) texts: a system language such as en_US would pick their English resources
export LC_ALL=C.UTF-8
passed=0; failed=0; skipped=0
for f in tests/*Tests.cs; do
  class=TALDAREN.Tests.$(basename "$f" .cs)
  out=$(mktemp)
  set +e
  timeout 300 mono "$runner" tests/bin/Debug/net48/TALDAREN.Tests.dll -noshadow -parallel none -class "$class" 2>&1 | tee "$out"
  rc=${PIPESTATUS[0]}
  set -e
  line=$(grep -E 'Total: [0-9]+' "$out" | tail -n 1 || true)
  if [ -z "$line" ]; then
    echo "$class: no result (exit $rc)"; failed=$((failed + 1)); continue
  fi
  total=$(sed -E 's/.*Total: ([0-9]+).*/\1/' <<<"$line")
  f_=$(sed -E 's/.*Failed: ([0-9]+).*/\1/' <<<"$line")
  e_=$(sed -E 's/.*Errors: ([0-9]+).*/\1/' <<<"$line")
  s_=$(sed -E 's/.*Skipped: ([0-9]+).*/\1/' <<<"$line")
  passed=$((passed + total - f_ - s_)); failed=$((failed + f_ + e_)); skipped=$((skipped + s_))
  [ "$rc" -eq 0 ] || [ "$f_" -gt 0 ] || failed=$((failed + 1))
done
echo "$passed passed, $failed failed, $skipped skipped"
[ "$failed" -eq 0 ]
