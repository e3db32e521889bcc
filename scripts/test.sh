#!/usr/bin/env bash
# Builds the whole solution and runs every test project, with a throwaway PostgreSQL on 127.0.0.1.
set -euo pipefail
cd "$(dirname "$0")/.."
started=0
if ! { [ -f .run/pgdata/postmaster.pid ] && [ -n "$(ls .run/pgdata 2>/dev/null)" ]; }; then
  scripts/postgres.sh start
  started=1
fi
[ "$started" = 1 ] && trap 'scripts/postgres.sh stop' EXIT
export SYVIRA_TEST_POSTGRES="${SYVIRA_TEST_POSTGRES:-Host=127.0.0.1;Port=${SYVIRA_PG_PORT:-55432};Username=syvira;Password=syvira}"
dotnet build SyviRa.slnx -nologo -v minimal
dotnet test SyviRa.slnx --no-build -nologo -v minimal
