#!/usr/bin/env bash
# Builds the solution and runs every test under Mono, inside a network namespace that it makes and
# deletes, so no test reaches the machine's network: there multicast stays on lo, lo also holds
# 10.9.0.1 (a peer display for the election test), a veth pair gives the display its adapters, and
# chronyd serves NTP on 127.0.0.1. HOME is a fresh temp folder holding the registry and InstallPath.
# Arguments go to xunit (e.g. -class BelnoRix.Tests.ConfigTests). The last line is "P passed, F failed".
set -u
cd "$(dirname "$0")"
dotnet build BelnoRix.sln -nologo -v q || exit 1
runner=${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe

tmp=$(mktemp -d)
ns=belnorix-test-$$
cleanup() {
  [ -f "$tmp/chronyd.pid" ] && kill "$(cat "$tmp/chronyd.pid")" 2>/dev/null
  ip netns del "$ns" 2>/dev/null
  rm -rf "$tmp"
}
trap cleanup EXIT

mkdir -p "$tmp/home/ads/ad" "$tmp/home/ads/logs" "$tmp/home/.mono/registry/CurrentUser/software/zalnodor"
cat > "$tmp/home/.mono/registry/CurrentUser/software/zalnodor/values.xml" <<XML
<values>
<value name="InstallPath" type="string">$tmp/home/ads/</value>
</values>
XML

ip netns add "$ns" || exit 1
in_ns() { ip netns exec "$ns" "$@"; }
in_ns ip link set lo up
in_ns ip route add 224.0.0.0/4 dev lo src 127.0.0.1
in_ns ip addr add 10.9.0.1/32 dev lo
in_ns ip link add zd-veth0 type veth peer name zd-veth1
in_ns ip link set zd-veth0 up
in_ns ip link set zd-veth1 up

cp stubs/chrony.conf "$tmp/chrony.conf"
printf 'pidfile %s/chronyd.pid\ndriftfile %s/chrony.drift\n' "$tmp" "$tmp" >> "$tmp/chrony.conf"
in_ns chronyd -x -u root -f "$tmp/chrony.conf" || exit 1

in_ns env HOME="$tmp/home" MONO_IOMAP=all mono "$runner" tests/BelnoRix.Tests/bin/Debug/net48/BelnoRix.Tests.dll \
  -parallel none -noshadow "$@" > "$tmp/xunit.log" 2>&1
# The library's own time-stamped log lines are left out.
grep -v '^\[20[0-9][0-9]-' "$tmp/xunit.log"

summary=$(grep -o 'Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*, Skipped: [0-9]*' "$tmp/xunit.log" | tail -n 1)
read -r total errors failed skipped <<< "$(echo "$summary" | tr -dc '0-9 ' | tr -s ' ')"
total=${total:-0}; errors=${errors:-0}; failed=${failed:-0}; skipped=${skipped:-0}
echo "$((total - failed - errors - skipped)) passed, $((failed + errors)) failed"
[ "$total" -gt 0 ] && [ "$failed" -eq 0 ] && [ "$errors" -eq 0 ]
