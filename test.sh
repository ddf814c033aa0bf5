#!/usr/bin/env bash
# Builds everything (build.sh) and runs all tests under Mono, with a virtual display for Windows Forms.
set -euo pipefail
cd "$(dirname "$0")"
./build.sh
export MONO_IOMAP=all
cd Tests/bin/Release/net48
xvfb-run -a -s "-screen 0 1024x768x24" mono "$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" Tests.dll -parallel none "$@"
