#!/usr/bin/env bash
# Builds the native stand-ins (stubs/native) and every project.
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p stubs/bin
gcc -shared -fPIC -O2 -Wall -o stubs/bin/libwinapi.so stubs/native/winapi.c -ldl
dotnet build Tests/Tests.csproj -c Release -nologo -v q
