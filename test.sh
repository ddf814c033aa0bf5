#!/usr/bin/env bash
# Builds everything (build.sh) and runs all tests under Mono, with a virtual display for Windows Forms.
set -euo pipefail
cd "$(dirname "$0")"
./build.sh
export MONO_IOMAP=all MONO_REGISTRY_PATH="$PWD/run/test/registry"
cd Tests/bin/Release/net48
# The runner sits beside the tests, so that Application.StartupPath is this folder.
cp -n "$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/"* .
xvfb-run -a -s "-screen 0 1024x768x24" mono xunit.console.exe Tests.dll -parallel none -noshadow "$@"
