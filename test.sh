#!/bin/sh
# The one command: builds everything, then runs every test project under Mono, each test
# assembly beside its add-in's Resources, with the Win32 path preload and a virtual display.
set -e
cd "$(dirname "$0")"
dotnet build RevitAddins.slnx -v q -nologo
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
out=$(mktemp)
status=0
xvfb-run -a env LD_PRELOAD="$PWD/stubs/RevitHost/bin/libwinpath.so" \
  mono "$packages/xunit.runner.console/2.9.3/tools/net462/xunit.console.exe" tests/*/bin/*.Tests.dll -noshadow "$@" >"$out" 2>&1 || status=$?
cat "$out"
awk '/Total: *[0-9]+, Errors: *[0-9]+, Failed: *[0-9]+/ && !/GRAND/ { gsub(",", ""); for (i = 1; i <= NF; i++) { if ($i == "Total:") t += $(i+1); if ($i == "Failed:" || $i == "Errors:") f += $(i+1); if ($i == "Skipped:") s += $(i+1) } }
     END { print t - f - s " passed, " f " failed, " s " skipped" }' "$out"
rm -f "$out"
exit $status
