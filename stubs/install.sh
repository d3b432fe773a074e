#!/bin/sh
# Stand-in for the launcher's installer, which is not part of this project: lays out an install
# folder (Application/ holding the launcher build with its settings.json, Updater/ holding the
# updater build) and sets HKCU\Software\MIVIZA Team\InstallPath to it in Mono's registry
# ($HOME/.mono/registry). Usage: stubs/install.sh <install folder> [configuration, default Release]
set -e
root=$(cd "$(dirname "$0")/.." && pwd)
configuration=${2:-Release}
mkdir -p "$1/Application" "$1/Updater"
install=$(cd "$1" && pwd)
cp -r "$root/xrLauncher/bin/$configuration/net48/." "$install/Application/"
cp -r "$root/xrLauncherUpdater/bin/$configuration/net48/." "$install/Updater/"
csharp -e "Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@\"Software\MIVIZA Team\").SetValue(\"InstallPath\", @\"$install\");"
echo "Installed into $install"
