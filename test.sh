#!/usr/bin/env bash
# Builds every project and runs the tests under Mono; the last line is "N passed, N failed".
set -uo pipefail
cd "$(dirname "$0")"
dotnet build Zaltavex.slnx -c Debug -nologo -v q || exit 1
runner="$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
out=$(mktemp)
# a fresh home for each run: Mono keeps the current user's registry (and so the add-in's trial licence) there
home=$(mktemp -d)
(cd tests/DeployOutlookAddIn.Tests/bin/Debug/net48 &&
    HOME="$home" xvfb-run -a mono "$runner" DeployOutlookAddIn.Tests.dll -noappdomain -parallel none) 2>&1 | tee "$out"
rc=${PIPESTATUS[0]}
summary=$(grep -E "Total: [0-9]+" "$out" | tail -1)
rm -rf "$out" "$home"
total=$(sed -E 's/.*Total: ([0-9]+).*/\1/' <<<"$summary")
bad=$(( $(sed -E 's/.*Errors: ([0-9]+).*/\1/' <<<"$summary") + $(sed -E 's/.*Failed: ([0-9]+).*/\1/' <<<"$summary") ))
skipped=$(sed -E 's/.*Skipped: ([0-9]+).*/\1/' <<<"$summary")
echo "$(( total - bad - skipped )) passed, $bad failed"
[ -n "$summary" ] && [ "$rc" -eq 0 ] && [ "$bad" -eq 0 ]
