#!/usr/bin/env bash
# Builds the solution and runs the tests under Mono (Windows Forms under Xvfb), one test class to a
# process, so that what one class leaves in the runtime (app domains, statics) can't reach another.
# Arguments, if any, go to the xunit runner for a single run instead (e.g. -class, -method).
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build LormeVexServer.sln -nologo -v q
bash stubs/Microsoft.Web.Administration/seed-inetstp.sh "$PWD/bin/Debug/wwwroot"
# What a CMS install leaves: the InstallPath of this CMS version, which Get-LormeVexCMSVersionPath
# reads. Mono gives registry key names back in lower case, so the window lists no second CMS for it.
csharp -e "Microsoft.Win32.Registry.SetValue(@\"HKEY_LOCAL_MACHINE\\SOFTWARE\\LormeVexServer\\CMS\\6.0.0.0\", \"InstallPath\", \"$PWD/bin/Debug/Products/CMS/6.0.0.0\");"
bash stubs/SqlServer/start.sh >/dev/null
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
if [ $# -gt 0 ]; then
    exec xvfb-run -a mono "$runner" bin/Debug/tests.dll -parallel none "$@"
fi
failed=""
for file in tests/*Tests.cs; do
    class="LormeVexServer.Tests.$(basename "$file" .cs)"
    # Mono 6.8 now and then fails to load a generic type inside Npgsql or a collection (a runtime
    # fault, gone on the next start): a class that fails is run once more before it counts.
    timeout 900 xvfb-run -a mono "$runner" bin/Debug/tests.dll -parallel none -class "$class" \
        || timeout 900 xvfb-run -a mono "$runner" bin/Debug/tests.dll -parallel none -class "$class" \
        || failed="$failed $class"
done
if [ -n "$failed" ]; then
    echo "Failed:$failed"
    exit 1
fi
echo "All test classes passed."
