#!/usr/bin/env bash
# Starts part 001 under the Android host stand-in (stubs/android), with the web API stand-in
# (stubs/api-server) reached through http_proxy. Commands come from standard input, one a line:
# tap N, type N TEXT, back, sleep, resume, quit.
#   APP_HOME=DIR  keeps the app's data.db in DIR (default: a new scratch folder)
#   API=off       starts no API stand-in, as when the service is down
#   API_PORT=N    the stand-in's port on 127.0.0.1 (default 18080)
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)
dotnet build "$root/001_BeldeZo/src/Droid/BeldeZo.Droid.csproj" -nologo -v q >&2
app_home=${APP_HOME:-$(mktemp -d)}
mkdir -p "$app_home"
port=${API_PORT:-18080}
if [ "${API:-on}" != off ]; then
  node "$root/stubs/api-server/server.js" "$port" > "$app_home/api.log" 2>&1 &
  api=$!
  trap 'kill $api 2>/dev/null || true' EXIT
  for _ in $(seq 50); do grep -q listening "$app_home/api.log" && break; sleep 0.1; done
fi
cd "$app_home"
HOME="$app_home" http_proxy="http://127.0.0.1:$port" no_proxy=127.0.0.1,localhost \
  dotnet "$root/stubs/android/bin/Debug/net10.0/AndroidHost.dll" "$root/001_BeldeZo/src/Droid/bin/Debug/net10.0/BeldeZo.Droid.dll"
