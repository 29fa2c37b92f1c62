#!/bin/bash
# Starts the stand-in for the vendor's download server (serve.py) in the foreground, serving the folder given
# (default: www beside this script) on http port 80 and https port 443 of this machine. Needs root, python3,
# openssl and Mono. Safe to run again: every step checks first.
#   server names : updates.example and download.example, as the program's addresses name them, mapped to this
#                  machine by an /etc/hosts line (set TE_DL_HOSTS to other names)
#   https        : a self-signed certificate for those names, made once in $TE_DL_STATE and added to Mono's
#                  machine trust store (/usr/share/.mono/new-certs/Trust, read by all users)
# Stop it with Ctrl-C, or kill the pid it prints.
set -e
DIR="$(cd "$(dirname "$0")" && pwd)"
ROOT="$(cd "${1:-$DIR/www}" && pwd)"
HOSTS=${TE_DL_HOSTS:-"updates.example download.example"}
STATE=${TE_DL_STATE:-${TMPDIR:-/tmp}/te3-download-server}

for h in $HOSTS; do
  grep -qE "^127\.0\.0\.1[[:space:]](.*[[:space:]])?$h([[:space:]]|\$)" /etc/hosts ||
    echo "127.0.0.1 $h" >> /etc/hosts || echo "start.sh: could not add $h to /etc/hosts" >&2
done

mkdir -p "$STATE"
if [ ! -f "$STATE/server.pem" ]; then
  san=$(for h in $HOSTS; do printf 'DNS:%s,' "$h"; done)
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=${HOSTS%% *}" -addext "subjectAltName=${san%,}" \
    -addext "basicConstraints=critical,CA:TRUE" -keyout "$STATE/key.pem" -out "$STATE/cert.pem" 2>/dev/null
  cat "$STATE/cert.pem" "$STATE/key.pem" > "$STATE/server.pem"
fi
store=/usr/share/.mono/new-certs/Trust
h=$(openssl x509 -noout -subject_hash -in "$STATE/cert.pem"); n=0
while [ -e "$store/$h.$n" ] && ! cmp -s "$store/$h.$n" "$STATE/cert.pem"; do n=$((n+1)); done
install -D -m 644 "$STATE/cert.pem" "$store/$h.$n"

echo "pid $$"
exec python3 "$DIR/serve.py" --root "$ROOT" --cert "$STATE/server.pem"
