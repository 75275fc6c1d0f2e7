#!/usr/bin/env bash
# Stand-in for the base units (BaseUnit.cs): builds it and plays the units given, in the network
# namespace "baseunits" joined to this machine by a veth pair (this side 10.30.30.1, the units'
# side 10.30.30.2, where the program's BroadcastAddress points), after removing what an earlier
# run left. Needs root, mono-devel and iproute2.
# Usage: stubs/baseunit.sh HOSTNAME,MAC,IPV4,FLAGS ...   or   stubs/baseunit.sh stop
set -eu
here=$(cd "$(dirname "$0")" && pwd)
ns=baseunits
ip netns pids $ns 2>/dev/null | xargs -r kill
ip netns delete $ns 2>/dev/null || true
ip link delete baseunits0 2>/dev/null || true
[ "${1:-}" = stop ] && exit 0
mkdir -p "$here/bin"
mcs -out:"$here/bin/BaseUnit.exe" "$here/BaseUnit.cs"
ip netns add $ns
ip link add baseunits0 type veth peer name baseunits1 netns $ns
ip addr add 10.30.30.1/24 dev baseunits0
ip link set baseunits0 up
ip -n $ns addr add 10.30.30.2/24 dev baseunits1
ip -n $ns link set baseunits1 up
ip netns exec $ns mono "$here/bin/BaseUnit.exe" "$@" > "$here/bin/BaseUnit.log" 2>&1 < /dev/null &
for try in $(seq 50); do
    ip -n $ns -o link show baseunits1 | grep -q LOWER_UP && ip netns exec $ns ss -Hlun 'sport = 30303' | grep -q . && exit 0
    sleep 0.2
done
echo "baseunit.sh: the stand-in did not start; see $here/bin/BaseUnit.log" >&2
exit 1
