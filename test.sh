#!/usr/bin/env bash
# Starts the local mail servers, builds everything and runs the tests.
set -e
cd "$(dirname "$0")"
bash stubs/mail/servers.sh
set -a; . "${MAIL_STATE:-/tmp/amemail-mail}/env"; set +a
dotnet build example
dotnet test tests
