#!/usr/bin/env bash
# Starts the Deployment Center from bin/Debug: with no arguments the window, with a script and its
# parameters that script alone. Without a display it runs under Xvfb.
set -euo pipefail
cd "$(dirname "$0")/bin/Debug"
bash ../../stubs/Microsoft.Web.Administration/seed-inetstp.sh "$PWD/wwwroot"
bash ../../stubs/SqlServer/start.sh >/dev/null
export MONO_IOMAP=all
if [ -z "${DISPLAY:-}" ]; then
    exec xvfb-run -a mono MelmeRen.exe "$@"
fi
exec mono MelmeRen.exe "$@"
