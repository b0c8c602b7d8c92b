#!/usr/bin/env bash
# Starts the marketing service stand-in on 127.0.0.1:5080 and the app on the stand-in device,
# which reaches the service through http_proxy. Device commands come from standard input.
set -e
cd "$(dirname "$0")"
dotnet build stubs/Device -nologo -v q >&2
dotnet build stubs/SystemService -nologo -v q >&2
dotnet stubs/SystemService/bin/Debug/net10.0/SystemService.dll --urls http://127.0.0.1:5080 >/dev/null &
trap 'kill $!' EXIT
until (exec 3<>/dev/tcp/127.0.0.1/5080) 2>/dev/null; do sleep 0.2; done
http_proxy=http://127.0.0.1:5080 dotnet stubs/Device/bin/Debug/net10.0/Device.dll "$@"
