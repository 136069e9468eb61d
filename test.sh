#!/usr/bin/env bash
# Builds everything and runs all tests under Mono in a virtual X display (the installers' message
# boxes are real WinForms windows). Ends with the line "N passed, N failed" and fails when a test does.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build MelmeTra.sln
rm -f bin/TestResults.xml
status=0
xvfb-run -a env MONO_IOMAP=all mono bin/xunit.console.exe bin/MelmeTra.Tests.dll -noshadow -xml bin/TestResults.xml || status=$?
count() { grep -o " $1=\"[0-9]*\"" bin/TestResults.xml 2>/dev/null | head -n 1 | tr -dc 0-9 || true; }
passed=$(count passed); failed=$(count failed); errors=$(count errors)
failed=$(( ${failed:-0} + ${errors:-0} ))
[ -n "$passed" ] || { passed=0; failed=$(( failed + 1 )); }
echo "$passed passed, $failed failed"
[ "$status" -eq 0 ] && [ "$failed" -eq 0 ]
