#!/usr/bin/env bash
# Builds the solution and runs the tests under Mono (Windows Forms under Xvfb).
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build LormeVexServer.sln -nologo -v q
bash stubs/Microsoft.Web.Administration/seed-inetstp.sh "$PWD/bin/Debug/wwwroot"
bash stubs/SqlServer/start.sh >/dev/null
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
xvfb-run -a mono "$runner" bin/Debug/tests.dll -parallel none "$@"
