#!/usr/bin/env bash
# Starts the preview server stand-in (stubs/preview-server) on a folder of XAML and the SDK's
# example (examples/Preview) under the Android host stand-in. Commands come from standard input,
# one a line (an empty line prints the screen again): tap N, type N TEXT, back, sleep, resume, quit.
#   ./start-preview.sh FOLDER               the example connects to the server on 127.0.0.1
#   DISCOVERY=NAME ./start-preview.sh FOLDER  the server (named NAME) and the example run in two
#                                           network namespaces (scripts/netns.sh, root), and the
#                                           example finds the server by discovery
#   PORT=N (default 9014), PREVIEW_LOG=Error|Info|Verbose (the SDK's log on standard error)
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)
folder=$(cd "${1:?usage: $0 FOLDER}" && pwd)
port=${PORT:-9014}
(cd "$root/stubs/preview-server" && [ -d node_modules ] || npm ci --no-audit --no-fund >&2)
dotnet build "$root/examples/Preview/Preview.csproj" -nologo -v q >&2
log=$(mktemp)
host=("dotnet" "$root/stubs/android/bin/Debug/net10.0/AndroidHost.dll" "$root/examples/Preview/bin/Debug/net10.0/Preview.dll")
if [ -n "${DISCOVERY:-}" ]; then
  "$root/scripts/netns.sh" up
  trap '"$root/scripts/netns.sh" down; kill $server 2>/dev/null || true' EXIT
  ip netns exec pv-server node "$root/stubs/preview-server/server.js" "$folder" --port "$port" --name "$DISCOVERY" > "$log" 2>&1 &
  server=$!
  sleep 1
  ip netns exec pv-player env PREVIEW_SERVER_NAME="$DISCOVERY" "${host[@]}"
else
  node "$root/stubs/preview-server/server.js" "$folder" --port "$port" > "$log" 2>&1 &
  server=$!
  trap 'kill $server 2>/dev/null || true' EXIT
  sleep 1
  PREVIEW_SERVER="http://127.0.0.1:$port" "${host[@]}"
fi
echo "--- preview server output:" >&2
cat "$log" >&2
