#!/usr/bin/env bash
# The start: host and certificate setup, the build, the API server stand-in in the background (its log in
# .certs/server.log), then the app on the device stand-in, reading commands on standard input.
set -e
cd "$(dirname "$0")/.."
bash stubs/setup.sh
dotnet build Zalvitra.sln -v q -nologo >/dev/null
dotnet stubs/Server/bin/Debug/net10.0/Server.dll stubs/Server/data .certs > .certs/server.log 2>&1 &
server=$!
trap 'kill $server' EXIT
for i in $(seq 150); do (exec 3<>/dev/tcp/127.0.0.1/443) 2>/dev/null && break; sleep 0.2; done
SSL_CERT_FILE=$PWD/.certs/bundle.pem dotnet stubs/Device/bin/Debug/net10.0/Device.dll
