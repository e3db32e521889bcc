#!/usr/bin/env bash
# Builds the whole solution and runs every test project, with a throwaway PostgreSQL on 127.0.0.1.
set -euo pipefail
cd "$(dirname "$0")/.."
# The test mail server's STARTTLS certificate (localhost, 127.0.0.1), made here and trusted by the test run
# through SSL_CERT_FILE, as .NET on Linux trusts certificates; removed at the end.
tls=$(mktemp -d)
trap 'rm -rf "$tls"' EXIT
openssl req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=localhost \
  -addext subjectAltName=DNS:localhost,IP:127.0.0.1 -keyout "$tls/key.pem" -out "$tls/cert.pem" 2>/dev/null
# A cluster already running on the port is used and left running; one started here is stopped at the end.
if ! scripts/postgres.sh status; then
  scripts/postgres.sh start
  trap 'rm -rf "$tls"; scripts/postgres.sh stop' EXIT
fi
export SYVIRA_TEST_POSTGRES="${SYVIRA_TEST_POSTGRES:-Host=127.0.0.1;Port=${SYVIRA_PG_PORT:-55432};Username=syvira;Password=syvira}"
dotnet build SyviRa.slnx -nologo -v minimal
SSL_CERT_FILE="$tls/cert.pem" SYVIRA_TEST_SMTP_TLS="$tls" dotnet test SyviRa.slnx --no-build -nologo -v minimal
