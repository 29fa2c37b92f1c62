#!/bin/sh
# Stand-in for the vendor's program setup (a Windows installer run silently as "setup /S /D=<folder>", /D last
# and unquoted, so it may hold blanks). Installs its files into the folder: here a note of the version installed.
dest=
while [ $# -gt 0 ]; do case "$1" in /D=*) dest="${*#/D=}"; break;; esac; shift; done
[ -n "$dest" ] || { echo "usage: $0 /S /D=<folder>" >&2; exit 1; }
mkdir -p "$dest" && echo "Translation Editor 3 9.0.0.0 installed $(date -u +%FT%TZ)" > "$dest/TE3Update.txt"
