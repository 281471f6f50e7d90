#!/bin/bash
# Builds, starts the site with an empty src/App_Data/, runs the tests and stops the site.
cd "$(dirname "$0")"
rm -rf src/App_Data
./start.sh & site=$!
for i in $(seq 60); do curl -sf -o /dev/null http://127.0.0.1:8080/ && break; sleep 1; done
dotnet test tests; status=$?
kill $site; wait $site
exit $status
