#!/usr/bin/env bash
# Stand-in for what an IIS 7 install leaves in the registry: the key SOFTWARE\Microsoft\InetSTP
# with MajorVersion 7 and PathWWWRoot, written into Mono's registry so that the program finds a
# web server. Usage: seed-inetstp.sh <wwwroot folder>
set -euo pipefail
wwwroot="${1:?wwwroot folder}"
mkdir -p "$wwwroot"
csharp -e "var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@\"SOFTWARE\\Microsoft\\InetSTP\");
key.SetValue(\"MajorVersion\", 7, Microsoft.Win32.RegistryValueKind.DWord);
key.SetValue(\"PathWWWRoot\", \"$wwwroot\");
key.Close();"
