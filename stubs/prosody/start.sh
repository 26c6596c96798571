#!/usr/bin/env bash
# Starts the project's prosody (stubs/prosody/prosody.cfg.lua) in the background and creates users.
# Usage: start.sh DATA_DIR [PORT] [USER[:PASSWORD] ...]
#   DATA_DIR  folder for prosody's data, pid and log (created if missing)
#   PORT      client port on 127.0.0.1; 0 or missing picks a free one
#   USER      account to create on lantavo.test; the password defaults to the user name (as the client logs in)
# Prints the port. Stop with: kill "$(cat DATA_DIR/prosody.pid)"
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
data="$1"; port="${2:-0}"; shift $(( $# < 2 ? $# : 2 ))
mkdir -p "$data"
data="$(cd "$data" && pwd)"
if [ "$port" = 0 ]; then
  port="$(python3 -c 'import socket; s=socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')"
fi
export LANTAVO_XMPP_DATA="$data" LANTAVO_XMPP_PORT="$port"
cfg="$here/prosody.cfg.lua"

running() { [ -f "$data/prosody.pid" ] && kill -0 "$(cat "$data/prosody.pid")" 2>/dev/null; }
if ! running; then
  prosody --config "$cfg" -D >>"$data/prosody.out" 2>&1
  for _ in $(seq 100); do
    if running && (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; then break; fi
    sleep 0.1
  done
  running || { cat "$data/prosody.out" "$data/prosody.log" >&2 2>/dev/null; echo "prosody did not start" >&2; exit 1; }
fi
for u in "$@"; do
  prosodyctl --config "$cfg" register "${u%%:*}" lantavo.test "$( [[ "$u" == *:* ]] && echo "${u#*:}" || echo "${u}" )" >/dev/null
done
echo "$port"
