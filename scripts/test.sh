#!/usr/bin/env bash
# Builds the whole solution and runs every test project, with a throwaway PostgreSQL on 127.0.0.1.
set -euo pipefail
cd "$(dirname "$0")/.."
# A cluster already running on the port is used and left running; one started here is stopped at the end.
if ! scripts/postgres.sh status; then
  scripts/postgres.sh start
  trap 'scripts/postgres.sh stop' EXIT
fi
export SYVIRA_TEST_POSTGRES="${SYVIRA_TEST_POSTGRES:-Host=127.0.0.1;Port=${SYVIRA_PG_PORT:-55432};Username=syvira;Password=syvira}"
dotnet build SyviRa.slnx -nologo -v minimal
dotnet test SyviRa.slnx --no-build -nologo -v minimal
