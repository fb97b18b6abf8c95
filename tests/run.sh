#!/bin/bash
# Builds the solution, then runs every test under Mono inside a fresh network namespace
# (loopback up, multicast routed to lo), so that no test can send a packet off this machine.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build DORREZO.slnx -c Release -nologo -v q
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
log=$(mktemp)
status=0
unshare -n bash -c '
    ip link set lo up
    ip link set lo multicast on
    ip route add 224.0.0.0/4 dev lo
    exec mono "$0" tests/RenbeNia.Tests/bin/Release/net48/RenbeNia.Tests.dll -noshadow' "$runner" 2>&1 | tee "$log" || status=$?
summary=$(grep -o 'Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*, Skipped: [0-9]*' "$log" | tail -1)
total=$(echo "$summary" | sed -E 's/Total: ([0-9]+).*/\1/')
failed=$(echo "$summary" | sed -E 's/.*Errors: ([0-9]+), Failed: ([0-9]+).*/\1 + \2/')
skipped=$(echo "$summary" | sed -E 's/.*Skipped: ([0-9]+)/\1/')
failed=$((failed))
echo "tests: $((total - failed - skipped)) passed, $failed failed, $skipped skipped"
exit $status
