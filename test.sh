#!/usr/bin/env bash
# Builds the library and its tests and runs them: bash test.sh
set -euo pipefail
cd "$(dirname "$0")"
export DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1 DOTNET_SKIP_FIRST_TIME_EXPERIENCE=1
default_odbc='Driver={PostgreSQL Unicode};Server=localhost;Port=5432;Database=backend;Uid=backend;Pwd=backend'
export BACKEND_ODBC="${BACKEND_ODBC:-$default_odbc}"

bash setup.sh
dotnet build tests/C1.Data.Tests/C1.Data.Tests.csproj -nologo -v minimal </dev/null

# The console runner comes with the test project's packages, in the NuGet packages folder.
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: *//')
runner="${packages%/}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
xvfb-run -a mono "$runner" tests/C1.Data.Tests/bin/Debug/net48/C1.Data.Tests.dll </dev/null
