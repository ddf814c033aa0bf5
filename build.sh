#!/usr/bin/env bash
# Builds the native stand-ins (stubs/native) and every project.
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p stubs/bin
gcc -shared -fPIC -O2 -Wall -o stubs/bin/libwinapi.so stubs/native/winapi.c -ldl
gcc -shared -fPIC -O2 -Wall -o stubs/bin/libInWF32ML.so stubs/native/morphology.c
gcc -shared -fPIC -O2 -Wall -o stubs/bin/libInte32ML.so stubs/native/teaching.c
dotnet build Tests/Tests.csproj -c Release -nologo -v q
