#!/bin/bash
# Runs one example against the data access service: bash examples/run.sh ConsoleClient | WinFormsClient [-auto]
# Starts PostgreSQL (the SQL Server stand-in, setup.sh needs root), builds the service and the example, starts the
# service in the background, waits for its port, runs the example and stops the service again (Enter on its input).
set -e
cd "$(dirname "$0")/.."
example=${1:?ConsoleClient or WinFormsClient}; shift
bash stubs/PostgreSqlServer/setup.sh
dotnet build Jaltalia.DataAccessService/Jaltalia.DataAccessService.csproj -clp:ErrorsOnly -nologo -v q
dotnet build "examples/$example/$example.csproj" -clp:ErrorsOnly -nologo -v q
log=$(mktemp --suffix=.log); fifo=$(mktemp -u); mkfifo "$fifo"; exec 3<>"$fifo"; rm "$fifo"
(cd Jaltalia.DataAccessService/bin/Debug/net48 && exec mono Jaltalia.DataAccessService.exe -executeDirect <&3 >"$log" 2>&1) &
server=$!
trap 'echo >&3; wait $server; echo "service stopped (log: $log)"' EXIT
for i in $(seq 60); do (exec 5<>/dev/tcp/127.0.0.1/8800) 2>/dev/null && break; kill -0 $server; sleep 1; done
echo "service is running (pid $server)"
cd "examples/$example/bin/Debug/net48"
if [ -z "$DISPLAY" ] && [ "$example" = WinFormsClient ]; then run="xvfb-run -a"; fi
$run mono "$example.exe" "$@"
