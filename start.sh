#!/usr/bin/env bash
# Starts the example display: builds, lays its settings (src/ZalnoDorAdClient/values.xml) in a fresh
# HOME with InstallPath's ad/ and logs/ folders, starts the content server stand-in on a folder of
# files and the example with those files' names. Ctrl+C stops both.
#   ./start.sh [folder]                      folder of files to serve (default: two sample files)
#   PORT=8089 SYNC=127.0.0.1 ./start.sh ...  a second display that takes its files from the first's
#                                            file service and its time from chronyd on 127.0.0.1
set -eu
cd "$(dirname "$0")"
PORT=${PORT:-8088}
SYNC=${SYNC:-master}
export MONO_IOMAP=all

dotnet build BelnoRix.sln -nologo -v q

export HOME=$(mktemp -d)
pids=()
trap 'kill ${pids[@]+"${pids[@]}"} 2>/dev/null; exit' INT TERM EXIT

folder=${1:-$HOME/files}
if [ -z "${1:-}" ]; then
  mkdir -p "$folder"
  echo "Welcome to BelnoRix" > "$folder/welcome.txt"
  head -c 300000 /dev/urandom > "$folder/clip.bin"
fi

install=$HOME/ads/
mkdir -p "$install/ad" "$install/logs" "$HOME/.mono/registry/CurrentUser/software/zalnodor"
sed -e "s|@PORT@|$PORT|" -e "s|@INSTALLPATH@|$install|" -e "s|@SYNC@|$SYNC|" src/ZalnoDorAdClient/values.xml \
  > "$HOME/.mono/registry/CurrentUser/software/zalnodor/values.xml"

if [ "$SYNC" != master ]; then
  cp stubs/chrony.conf "$HOME/chrony.conf"
  printf 'pidfile %s/chronyd.pid\ndriftfile %s/chrony.drift\n' "$HOME" "$HOME" >> "$HOME/chrony.conf"
  chronyd -x -u root -f "$HOME/chrony.conf"
  sleep 1
  pids+=("$(cat "$HOME/chronyd.pid")")
fi

mono stubs/ContentServer/bin/Debug/net48/ContentServer.exe "$PORT" "$folder" &
pids+=($!)
sleep 1

names=()
for f in "$folder"/*; do
  names+=("$(basename "$f"):$(stat -c %s "$f"):$(md5sum < "$f" | cut -d' ' -f1)")
done
echo "InstallPath: $install"
mono src/ZalnoDorAdClient/bin/Debug/net48/ZalnoDorAdClient.exe "${names[@]}"
