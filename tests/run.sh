#!/usr/bin/env bash
# Builds the whole solution and runs the xunit tests under Mono (WinForms tests under Xvfb).
# Usage: bash tests/run.sh   (from the repository root; README.md names the services the tests need)
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build WelroRex.sln -nologo -v:q
RUNNER="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
XVFB=()
if [ -z "${DISPLAY:-}" ]; then XVFB=(xvfb-run -a -s "-screen 0 1280x1024x24"); fi
"${XVFB[@]}" mono "$RUNNER" tests/WelroRex.Tests/bin/Debug/WelroRex.Tests.dll -noshadow -parallel none "$@"
