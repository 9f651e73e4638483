#!/usr/bin/env bash
# Starts the API server and the site stand-in on this machine, then the app on the device stand-in,
# with the settings pointing the app and Comic.Modols at the server. PORT picks the port (default 5000).
set -e
cd "$(dirname "$0")"
dotnet build ComicViewer.slnx -nologo -v q >&2
port=${PORT:-5000}
export COMIC_API_URL=http://127.0.0.1:$port WUXIAWORLDCO_URL=http://127.0.0.1:$port WUXIAWORLDCO_MOBILE_URL=http://127.0.0.1:$port
dotnet stubs/Server/bin/Debug/net10.0/Server.dll --urls "$COMIC_API_URL" > /tmp/novellator-server.log 2>&1 &
trap 'kill $!' EXIT
until (echo > /dev/tcp/127.0.0.1/$port) 2>/dev/null; do sleep 0.5; done
dotnet stubs/Device/bin/Debug/net10.0/Device.dll
