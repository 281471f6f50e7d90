#!/bin/bash
# Builds the stand-ins into src/bin/ and serves the site at http://127.0.0.1:8080/ until stopped.
set -e
cd "$(dirname "$0")"
mkdir -p src/bin src/App_Data
mcs -nowarn:618 -target:library -out:src/bin/Stubs.dll -r:System.Web -r:System.Configuration -r:System.Xml stubs/*.cs
fastcgi-mono-server4 /applications=/:src /socket=tcp:127.0.0.1:9000 &
nginx -p "$PWD" -c nginx.conf -e stderr &
trap 'kill $(jobs -p)' EXIT
wait
