#!/usr/bin/env bash
# Stand-in for SQL Server: starts or stops a private PostgreSQL cluster and the TDS stand-in on 127.0.0.1:1433.
#   bash stubs/SqlServer/run.sh start   # init + start PostgreSQL, build + start the stand-in, load db/*.sql
#   bash stubs/SqlServer/run.sh stop
#   bash stubs/SqlServer/run.sh status
# Settings (environment): SQLSTANDIN_DIR (state; default /tmp/eshop5-sqlserver), SQLSTANDIN_PORT (1433),
# SQLSTANDIN_PGPORT (55432).
set -euo pipefail

HERE="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
REPO="$(cd "$HERE/../.." && pwd)"
DIR="${SQLSTANDIN_DIR:-/tmp/eshop5-sqlserver}"
PORT="${SQLSTANDIN_PORT:-1433}"
PGPORT="${SQLSTANDIN_PGPORT:-55432}"
PGBIN="${PGBIN:-$(ls -d /usr/lib/postgresql/*/bin 2>/dev/null | sort -V | tail -1)}"
PGDATA="$DIR/pgdata"
PIDFILE="$DIR/standin.pid"
LOG="$DIR/standin.log"

# PostgreSQL refuses to run as root: run its tools as the 'postgres' user then
as_pg() {
  if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi
}

port_open() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

pg_start() {
  [ -x "$PGBIN/pg_ctl" ] || { echo "PostgreSQL not found (apt-get install postgresql)"; exit 1; }
  mkdir -p "$DIR"
  if [ "$(id -u)" = 0 ]; then chown postgres "$DIR"; chmod 755 "$DIR"; fi
  if [ ! -s "$PGDATA/PG_VERSION" ]; then
    as_pg "$PGBIN/initdb" -D "$PGDATA" -U postgres --auth=trust -E UTF8 --locale=C.UTF-8 >"$DIR/initdb.log" 2>&1 \
      || { cat "$DIR/initdb.log"; exit 1; }
  fi
  if ! as_pg "$PGBIN/pg_ctl" -D "$PGDATA" status >/dev/null 2>&1; then
    as_pg "$PGBIN/pg_ctl" -D "$PGDATA" -w -t 60 -l "$DIR/postgres.log" \
      -o "-p $PGPORT -c listen_addresses=127.0.0.1 -k $DIR -c fsync=off -c synchronous_commit=off -c full_page_writes=off -c jit=off -c max_connections=300" start >/dev/null \
      || { tail -20 "$DIR/postgres.log"; exit 1; }
  fi
}

standin_running() { [ -s "$PIDFILE" ] && kill -0 "$(cat "$PIDFILE")" 2>/dev/null; }

start() {
  if standin_running && port_open "$PORT"; then echo "SQL Server stand-in already running on 127.0.0.1:$PORT"; return 0; fi
  pg_start
  dotnet build "$HERE/SqlServer.csproj" -c Release -o "$DIR/bin" -nologo -v q -clp:ErrorsOnly >"$DIR/build.log" 2>&1 \
    || { cat "$DIR/build.log"; exit 1; }
  local files=()
  if [ -d "$REPO/db" ]; then
    while IFS= read -r f; do files+=("$f"); done < <(find "$REPO/db" -maxdepth 1 -name '*.sql' | LC_ALL=C sort)
  fi
  local args=(--port "$PORT" --pg "Host=127.0.0.1;Port=$PGPORT;Username=postgres;Database=eshop5")
  [ ${#files[@]} -gt 0 ] && args+=(--load "${files[@]}")
  nohup dotnet "$DIR/bin/SqlServerStandIn.dll" "${args[@]}" >"$LOG" 2>&1 </dev/null &
  echo $! >"$PIDFILE"
  for _ in $(seq 1 600); do
    if port_open "$PORT"; then echo "SQL Server stand-in listening on 127.0.0.1:$PORT (log: $LOG)"; return 0; fi
    if ! standin_running; then echo "SQL Server stand-in failed to start:"; tail -30 "$LOG"; exit 1; fi
    sleep 0.5
  done
  echo "SQL Server stand-in did not open port $PORT in time"; tail -30 "$LOG"; exit 1
}

stop() {
  if standin_running; then
    kill "$(cat "$PIDFILE")" 2>/dev/null || true
    for _ in $(seq 1 20); do standin_running || break; sleep 0.25; done
  fi
  rm -f "$PIDFILE"
  if [ -s "$PGDATA/PG_VERSION" ] && as_pg "$PGBIN/pg_ctl" -D "$PGDATA" status >/dev/null 2>&1; then
    as_pg "$PGBIN/pg_ctl" -D "$PGDATA" -m fast -w stop >/dev/null
  fi
  echo "SQL Server stand-in stopped"
}

case "${1:-start}" in
  start) start ;;
  stop) stop ;;
  restart) stop; start ;;
  status) if standin_running && port_open "$PORT"; then echo running; else echo stopped; exit 1; fi ;;
  *) echo "usage: $0 start|stop|restart|status"; exit 2 ;;
esac
