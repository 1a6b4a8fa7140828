#!/usr/bin/env bash
# Starts the example (examples/MasterDetail): prepares the database, (re)creates its demo tables,
# builds it and runs it. Arguments go to the program (--screenshot file.png, --selftest).
set -euo pipefail
cd "$(dirname "$0")"
export DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1 DOTNET_SKIP_FIRST_TIME_EXPERIENCE=1
default_odbc='Driver={PostgreSQL Unicode};Server=localhost;Port=5432;Database=backend;Uid=backend;Pwd=backend'
export BACKEND_ODBC="${BACKEND_ODBC:-$default_odbc}"

bash setup.sh
PGPASSWORD=backend psql -h localhost -U backend -d backend -v ON_ERROR_STOP=1 -q -f examples/MasterDetail/demo.sql </dev/null
dotnet build examples/MasterDetail/MasterDetail.csproj -nologo -v minimal </dev/null

exe=examples/MasterDetail/bin/Debug/net48/MasterDetail.exe
if [ -n "${DISPLAY:-}" ]; then
  mono "$exe" "$@"
else
  xvfb-run -a -s "-screen 0 1024x768x24" mono "$exe" "$@"
fi
