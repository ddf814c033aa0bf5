#!/usr/bin/env bash
# Start of DrameNia on Linux. Lays out a sample installation of the suite in run/suite the way its
# installer would (DrameNia and its build output, setup32.inf, proxy.xml, addfiles.xml naming one
# file outside the folder, a versioned .dll, .lex dictionaries, the serial in Mono's registry),
# starts the update server stand-in (stubs/update_server.py) with a catalogue, then starts
# DrameNia.exe there with the given arguments (under xvfb-run when there is no display).
#   SCENARIO=dict       (default) newer dictionaries only
#   SCENARIO=unsigned   a newer, unsigned orfogr32.dll and a dictionary
#   SCENARIO=signed     a newer orfogr32.dll signed by "Renrilix Ltd", whose root Mono's store trusts
#   SCENARIO=tampered   the same, with a byte of the file altered after signing
#   SCENARIO=none       nothing newer
#   SCENARIO=newrelease a new major version of orfogr32.dll
#   SCENARIO=message    no catalogue for the platform: the server sends its message
#   LANGID=1049         Russian texts;  X64=1  a 64-bit suite (trial_obrizo.dll loads as x64)
#   HOLD=1              a process ("tail") holds the outside dictionary open
#   PORT=8931           the server's port on 127.0.0.1
set -euo pipefail
top=$(cd "$(dirname "$0")/.." && pwd)
run="${RUN:-$top/run}"
suite="$run/suite" ext="$run/external" cat="$run/catalogue" port="${PORT:-8931}"
rm -rf "$suite" "$ext" "$cat" "$run/registry" "$run/config" "$run/sign"
mkdir -p "$suite" "$ext" "$cat"
cp -r "$top/DrameNia/bin/Release/net48/." "$suite/"

dll() {  # dll OUT VERSION [PLATFORM]
    local src; src=$(mktemp --suffix=.cs)
    echo "[assembly: System.Reflection.AssemblyFileVersion(\"$2\")] public class C {}" > "$src"
    mcs -nologo -target:library -platform:"${3:-anycpu}" -out:"$1" "$src"; rm -f "$src"
}
signed() {  # signed OUT: signs OUT with a certificate of "Renrilix Ltd" that Mono's store trusts
    local k="$run/sign"
    if [ ! -f "$k/cert.spc" ]; then
        mkdir -p "$k"
        makecert -n "CN=Renrilix Ltd" -r -sv "$k/key.pvk" "$k/cert.cer" > /dev/null
        cert2spc "$k/cert.cer" "$k/cert.spc" > /dev/null
        XDG_CONFIG_HOME="$run/config" certmgr -add -c Trust "$k/cert.cer" > /dev/null
    fi
    signcode -spc "$k/cert.spc" -v "$k/key.pvk" "$1" > /dev/null; rm -f "$1.bak"
}
lex() {  # lex OUT WORDS...
    local out=$1; shift; printf '%s\r\n' "$@" > "$out"
}

printf '[SETUP]\r\n[INTERFACE LANGUAGE]\r\n%s\r\n' "${LANGID:-1033}" > "$suite/setup32.inf"
printf '<proxy><url>127.0.0.1</url><port>%s</port></proxy>\r\n' "$port" > "$suite/proxy.xml"
printf '<files><file name="spru.lex" fullpath="%s/spru.lex"/></files>\r\n' "$ext" > "$suite/addfiles.xml"
dll "$suite/orfogr32.dll" 1.0.0.0
lex "$suite/spru.lex" дом сад
lex "$suite/grrunorm.lex" дом
cp "$suite/spru.lex" "$ext/spru.lex"
[ "${X64:-0}" = 1 ] && dll "$suite/trial_obrizo.dll" 1.0.0.0 x64

export MONO_REGISTRY_PATH="$run/registry"
csharp -e 'foreach (var k in new[] { "SOFTWARE\\Renrilix\\User\\Obrizo", "SOFTWARE\\Wow6432Node\\Renrilix\\User\\Obrizo" }) Microsoft.Win32.Registry.LocalMachine.CreateSubKey(k).SetValue("SN", "SAMPLE-0000-0001");'

for p in x86 x64; do
    d="$cat/$p"; mkdir -p "$d"
    case "${SCENARIO:-dict}" in
        dict)       lex "$d/spru.lex" дом сад лес $(seq 1000 1999); lex "$d/grrunorm.lex" дом сад $(seq 1000 1499) ;;
        unsigned)   dll "$d/orfogr32.dll" 1.1.0.0; lex "$d/spru.lex" дом сад лес ;;
        signed)     dll "$d/orfogr32.dll" 1.1.0.0; signed "$d/orfogr32.dll" ;;
        tampered)   dll "$d/orfogr32.dll" 1.1.0.0; signed "$d/orfogr32.dll"
                    printf 'X' | dd of="$d/orfogr32.dll" bs=1 seek=1024 conv=notrunc status=none ;;
        none)       cp "$suite/orfogr32.dll" "$suite/spru.lex" "$suite/grrunorm.lex" "$d/" ;;
        newrelease) dll "$d/orfogr32.dll" 2.0.0.0 ;;
        message)    rm -rf "$d" ;;
    esac
done

python3 "$top/stubs/update_server.py" --port "$port" --catalogue "$cat" > "$run/server.log" 2>&1 &
server=$!
holder=
if [ "${HOLD:-0}" = 1 ]; then tail -n 0 -f "$ext/spru.lex" & holder=$!; fi
# The Restart Manager stand-in may have restarted the holder under another pid.
trap 'kill $server $holder 2>/dev/null; pkill -f "tail -n 0 -f $ext/spru.lex" || true' EXIT
sleep 0.5

cd "$suite"
export MONO_IOMAP=all XDG_CONFIG_HOME="$run/config"
if [ -z "${DISPLAY:-}" ]; then xvfb-run -a -s "-screen 0 1024x768x24" mono DrameNia.exe "$@"; else mono DrameNia.exe "$@"; fi
