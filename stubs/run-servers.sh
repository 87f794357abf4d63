#!/usr/bin/env bash
# Starts or stops the stand-ins for the outside servers (stubs/Servers): licence server on
# 127.0.0.1:15150, SMS gateways on :18091, WeChat micro-store API on :18092.
#   bash stubs/run-servers.sh start|stop
set -euo pipefail
dir="$(cd "$(dirname "$0")/Servers" && pwd)"
out="$dir/bin/run"
pidfile="$out/servers.pid"
case "${1:-}" in
  start)
    if [ -f "$pidfile" ] && kill -0 "$(cat "$pidfile")" 2>/dev/null; then echo "already running"; exit 0; fi
    if ! log=$(dotnet build "$dir/Servers.csproj" -c Release -o "$out" -nologo -v q 2>&1); then echo "$log"; exit 1; fi
    # --des-key: the program's DesKey setting (web/Web.config, tests/App.config), which EvmetorDES.TEncrypt uses for UpdateAwardVipNum.
    nohup dotnet "$out/OutsideServers.dll" --des-key YOUR_DES_KEY >"$out/servers.log" 2>&1 &
    echo $! >"$pidfile"
    for _ in $(seq 1 50); do
      [ "$(grep -c '^listening' "$out/servers.log" || true)" -ge 3 ] && { cat "$out/servers.log"; exit 0; }
      kill -0 "$(cat "$pidfile")" 2>/dev/null || { cat "$out/servers.log"; exit 1; }
      sleep 0.2
    done
    echo "servers did not start"; cat "$out/servers.log"; exit 1 ;;
  stop)
    [ -f "$pidfile" ] && kill "$(cat "$pidfile")" 2>/dev/null || true
    rm -f "$pidfile" ;;
  *) echo "usage: $0 start|stop"; exit 2 ;;
esac
