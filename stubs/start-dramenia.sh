#!/usr/bin/env bash
# Start of DrameNia on Linux: lays out a sample installation of the suite in run/suite (DrameNia and
# its build output, setup32.inf) and starts DrameNia.exe there with the given arguments.
# LANGID=1049 gives the Russian texts. Without a display it runs under xvfb-run.
set -euo pipefail
top=$(cd "$(dirname "$0")/.." && pwd)
suite="${SUITE:-$top/run/suite}"
mkdir -p "$suite"
cp -r "$top/001_DrameNia/bin/Release/net48/." "$suite/"
printf '[SETUP]\r\n[INTERFACE LANGUAGE]\r\n%s\r\n' "${LANGID:-1033}" > "$suite/setup32.inf"
cd "$suite"
export MONO_IOMAP=all
if [ -z "${DISPLAY:-}" ]; then exec xvfb-run -a -s "-screen 0 1024x768x24" mono DrameNia.exe "$@"; fi
exec mono DrameNia.exe "$@"
