#!/usr/bin/env bash
# Throwaway PostgreSQL cluster on 127.0.0.1 for tests and local runs.
#   scripts/postgres.sh start|stop|status
# Port: SYVIRA_PG_PORT (default 55432). Data: SYVIRA_PG_DATA (default /tmp/syvira-pg-<port>, removed on stop).
# PostgreSQL refuses to run as root, so the cluster runs as the "postgres" system user when we are root.
set -euo pipefail
port=${SYVIRA_PG_PORT:-55432}
data=${SYVIRA_PG_DATA:-/tmp/syvira-pg-$port}
bin=$(ls -d /usr/lib/postgresql/*/bin 2>/dev/null | sort -V | tail -n 1)
[ -x "$bin/pg_ctl" ] || { echo "PostgreSQL server binaries not found (apt-get install postgresql)" >&2; exit 1; }
as_pg() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }
running() { [ -f "$data/postmaster.pid" ] && as_pg "$bin/pg_ctl" -D "$data" status >/dev/null 2>&1; }
case "${1:-}" in
  start)
    running && exit 0
    rm -rf "$data"; mkdir -p "$data"
    [ "$(id -u)" = 0 ] && chown postgres "$data"
    as_pg "$bin/initdb" -D "$data" -U syvira --auth=trust -E UTF8 --no-locale >/dev/null
    as_pg "$bin/pg_ctl" -D "$data" -w -l "$data/server.log" \
      -o "-h 127.0.0.1 -p $port -k /tmp -c fsync=off -c max_connections=300" start >/dev/null
    echo "PostgreSQL on 127.0.0.1:$port (user syvira)";;
  stop)
    running && as_pg "$bin/pg_ctl" -D "$data" -m fast stop >/dev/null 2>&1 || true
    rm -rf "$data";;
  status) running;;
  *) echo "usage: $0 start|stop|status" >&2; exit 2;;
esac
