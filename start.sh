#!/bin/bash
# Builds the launcher and the stand-in main program, puts them side by side and runs the launcher
# with the given arguments, against the .NET 4 registry data in stubs/registry.
set -e
root=$(cd "$(dirname "$0")" && pwd)
out=$root/ConsoleApplication1/bin/Debug/net48
dotnet build -v q "$root/ConsoleApplication1" >/dev/null
dotnet build -v q "$root/stubs/MainProgram" >/dev/null
cp "$root/stubs/MainProgram/bin/Debug/net48/MainProgram.exe" "$out/"
[ -f "$out/launch.cfg" ] || echo "Startfile=MainProgram.exe" > "$out/launch.cfg"
MONO_IOMAP=all MONO_REGISTRY_PATH="$root/stubs/registry" xvfb-run -a mono "$out/ConsoleApplication1.exe" "$@"
