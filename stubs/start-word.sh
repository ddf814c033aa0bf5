#!/usr/bin/env bash
# Start of the Word add-in on Linux: lays out a sample installation of the suite in run/word
# (stubs/word-suite.sh), then starts the Word stand-in (stubs/Word) on the document, with the add-in
# loaded; when its window is closed it prints the document's text.
#   stubs/start-word.sh [document.txt]     (default: a sample Russian document)
#   LANGID=1049   the suite's Russian interface;  WORDLANG=1049  Word's language (default 1033)
set -euo pipefail
top=$(cd "$(dirname "$0")/.." && pwd)
run="${RUN:-$top/run}/word"
export MONO_REGISTRY_PATH="$run/registry" MONO_IOMAP=all
"$top/stubs/word-suite.sh" "$run/suite"
doc="${1:-$run/document.txt}"
[ $# -ge 1 ] || printf 'Дом стоит. У дома сад. Домом гордимся.\n' > "$doc"
cd "$top/TryAddin/bin/Release/net48"
if [ -z "${DISPLAY:-}" ]; then xvfb-run -a -s "-screen 0 1024x768x24" mono Word.exe "$doc" "${WORDLANG:-1033}"
else mono Word.exe "$doc" "${WORDLANG:-1033}"; fi
