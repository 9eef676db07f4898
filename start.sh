#!/usr/bin/env bash
# Starts the Deployment Center from bin/Debug: with no arguments the window, with a script and its
# parameters that script alone. Without a display it runs under Xvfb.
set -euo pipefail
cd "$(dirname "$0")/bin/Debug"
bash ../../stubs/Microsoft.Web.Administration/seed-inetstp.sh "$PWD/wwwroot"
# What a CMS install leaves: the InstallPath of this CMS version, which Get-LormeVexCMSVersionPath
# reads. Mono gives registry key names back in lower case, so the window lists no second CMS for it.
csharp -e "Microsoft.Win32.Registry.SetValue(@\"HKEY_LOCAL_MACHINE\\SOFTWARE\\LormeVexServer\\CMS\\6.0.0.0\", \"InstallPath\", \"$PWD/Products/CMS/6.0.0.0\");"
bash ../../stubs/SqlServer/start.sh >/dev/null
export MONO_IOMAP=all
if [ -z "${DISPLAY:-}" ]; then
    exec xvfb-run -a mono MelmeRen.exe "$@"
fi
exec mono MelmeRen.exe "$@"
