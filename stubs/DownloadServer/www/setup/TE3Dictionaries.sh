#!/bin/sh
# Stand-in for the vendor's dictionary setup (a Windows installer run silently as "setup /S /D=<folder>" by the
# dictionary installer). Installs the hunspell dictionaries de_DE and en_US (Debian's hunspell-de-de, hunspell-en-us)
# with their version into <folder>/spellcheck and leaves that path in te_spellcheckinstallpath.dccte in the temp
# folder, where the program reads it back.
dest=
while [ $# -gt 0 ]; do case "$1" in /D=*) dest="${*#/D=}"; break;; esac; shift; done
[ -n "$dest" ] || { echo "usage: $0 /S /D=<folder>" >&2; exit 1; }
dest="$dest/spellcheck"
mkdir -p "$dest" || exit 1
for d in de_DE en_US; do
  cp /usr/share/hunspell/$d.dic /usr/share/hunspell/$d.aff "$dest/" || exit 1
done
echo 1.1.0.0 > "$dest/version.txt"
echo "$dest" > "${TMPDIR:-/tmp}/te_spellcheckinstallpath.dccte"
