#!/usr/bin/env bash
# STAND-IN start: makes a self-signed certificate for localhost, adds it to this machine's trust
# store (Debian's ca-certificates-mono hands it on to Mono; needs root), then runs the management
# server stand-in.   start.sh PORT PROFILEID PKEY COMMANDS_DIR
set -e
dir=${WLC_CERT_DIR:-/tmp/wlc-stub-cert}
mkdir -p "$dir" "$4"
if [ ! -f "$dir/localhost.crt" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 365 -subj /CN=localhost \
    -addext subjectAltName=DNS:localhost -keyout "$dir/localhost.key" -out "$dir/localhost.crt" 2>/dev/null
  cp "$dir/localhost.crt" /usr/local/share/ca-certificates/wlc-stub-localhost.crt
  update-ca-certificates >/dev/null
fi
exec python3 "$(dirname "$0")/wlc_server.py" "$1" "$2" "$3" "$4" "$dir/localhost.crt" "$dir/localhost.key"
