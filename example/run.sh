#!/usr/bin/env bash
# Builds the example into example/bin/SIDE beside that side's settings and runs it from there.
# Usage: example/run.sh outside|inside APP-ID CORE-FOLDER
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
side=$1
shift
dotnet build "$here/Example.csproj" -o "$here/bin/$side" -v q -nologo >/dev/null
cp "$here/$side/Norneno.Settings.Json" "$here/bin/$side/"
cd "$here/bin/$side"
exec mono Example.exe "$@"
