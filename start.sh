#!/bin/bash
# Starts AutoFrissito as a user would, against the PDA and update server stand-ins (stubs/).
# Usage: bash start.sh [folder holding DalnolioOnlinePDAInstall.CAB, default updates/]
set -e
cd "$(dirname "$0")"
mkdir -p "${1:-updates}"
folder=$(realpath "${1:-updates}")
port=${PORT:-8080}
dotnet build src -nologo -v q
dotnet build stubs/pdaupdate -nologo -v q
sh stubs/pda.sh
mono stubs/pdaupdate/bin/Debug/net48/pdaupdate.exe "$port" "$folder" &
trap "kill $!" EXIT
sleep 1
export MONO_IOMAP=all LD_LIBRARY_PATH="$PWD/stubs/bin" PDAUPDATE_URL="http://127.0.0.1:$port/pdaupdate.php?"
run='echo "AutoFrissito on DISPLAY=$DISPLAY XAUTHORITY=$XAUTHORITY"; mono src/bin/Debug/net48/AutoFrissito.exe'
if [ -n "$DISPLAY" ]; then sh -c "$run"; else xvfb-run -a sh -c "$run"; fi
