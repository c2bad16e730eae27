#!/bin/sh
# Stand-in for the default browser: records each address the program opens in
# ${TMPDIR:-/tmp}/torrenex-browser.log, and hands it to xdg-open when one is installed.
echo "$1" >> "${TMPDIR:-/tmp}/torrenex-browser.log"
command -v xdg-open >/dev/null 2>&1 && xdg-open "$1" >/dev/null 2>&1 &
exit 0
