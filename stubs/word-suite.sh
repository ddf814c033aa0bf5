#!/usr/bin/env bash
# Lays out a sample installation of the suite for the Word add-in, the way its installer would:
# the folder DIR (setup32.inf, the dictionaries) and the registry under HKLM\SOFTWARE\Renrilix\Obrizo
# (in Mono's registry at $MONO_REGISTRY_PATH). LANGID=1049 gives the Russian interface.
#   word-suite.sh DIR
set -euo pipefail
dir=$(mkdir -p "$1" && cd "$1" && pwd)
here=$(cd "$(dirname "$0")" && pwd)
: "${MONO_REGISTRY_PATH:?set MONO_REGISTRY_PATH}"
rm -rf "$MONO_REGISTRY_PATH/LocalMachine/software/renrilix/obrizo"
printf '[SETUP]\r\n[INTERFACE LANGUAGE]\r\n%s\r\n' "${LANGID:-1033}" > "$dir/setup32.inf"
# The dictionaries (stubs/dictionaries: one lexeme a line, see stubs/native/morphology.c), in the
# code page of their language; the user dictionaries start empty.
for f in "$here"/dictionaries/*.lex; do
    case "$(basename "$f")" in en*) cp=CP1252 ;; *) cp=CP1251 ;; esac
    iconv -f UTF-8 -t "$cp" "$f" > "$dir/$(basename "$f")"
done
for l in ru uk en; do : > "$dir/user_$l.voc"; done
csharp -e "
var lm = Microsoft.Win32.Registry.LocalMachine;
string v = \"SOFTWARE\\\\Renrilix\\\\Obrizo\\\\2016\\\\\", d = \"$dir/\";
lm.CreateSubKey(v + \"Options\").SetValue(\"Obrizo startup dir\", \"$dir\");
foreach (var l in new[] { new[] { \"1049\", \"ru\" }, new[] { \"1058\", \"uk\" }, new[] { \"1033\", \"en\" } })
{
    var o = lm.CreateSubKey(v + \"Options\\\\\" + l[0]);
    o.SetValue(\"Dictionary\", d + l[1] + \".lex\");
    o.SetValue(\"Active\", \"User \" + l[1]);
    lm.CreateSubKey(v + \"User Dictionaries\\\\User \" + l[1]).SetValue(\"Dictionary\", d + \"user_\" + l[1] + \".voc\");
    lm.CreateSubKey(v + \"Products\\\\ORFOEDITOR\\\\2016\\\\Spelling\\\\\" + l[0]).SetValue(\"Supplement dictionaries\", l[1] == \"ru\" ? \"Normal, Med\" : \"Normal\");
}
lm.CreateSubKey(v + \"Proofing Tools\\\\Spelling\\\\1049\\\\Med\").SetValue(\"Dictionary\", d + \"ru_med.lex\");
"
