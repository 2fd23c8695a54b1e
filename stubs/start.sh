#!/usr/bin/env bash
# Starts the app on this machine with its stand-ins: the outside services (stubs/Servers) on
# 127.0.0.1, keeping their state in state.json beside their build output, the settings that point
# the app at them, and the host stand-in (stubs/Host), which shows each page as text and reads
# commands from standard input. The app runs in the host's output folder, where its data, its drive
# folder and the bucket folders appear.
set -e
cd "$(dirname "$0")"
port=${PORT:-5080}
dotnet build Host/Host.csproj -v q -nologo > /dev/null
dotnet build Servers/Servers.csproj -v q -nologo > /dev/null
dotnet Servers/bin/Debug/net10.0/Servers.dll --urls "http://127.0.0.1:$port" --state Servers/bin/Debug/net10.0/state.json > /dev/null &
trap 'kill $!' EXIT
until (exec 3<> "/dev/tcp/127.0.0.1/$port") 2> /dev/null; do sleep 0.2; done
export HOSTBILL_URL="http://127.0.0.1:$port/s3api.php" SWARM_URL="http://127.0.0.1:$port" COUNTRIES_URL="http://127.0.0.1:$port/api/v0.1"
cd Host/bin/Debug/net10.0
dotnet Host.dll
