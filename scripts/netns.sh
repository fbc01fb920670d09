#!/usr/bin/env bash
# Makes (up) or removes (down) two network namespaces joined by a veth pair, for discovery runs:
# pv-server (10.231.0.1) and pv-player (10.231.0.2). Broadcasts from one reach only the other.
# Needs root.
set -e
case "$1" in
  up)
    ip netns add pv-server
    ip netns add pv-player
    ip link add pv-veth-s type veth peer name pv-veth-p
    ip link set pv-veth-s netns pv-server
    ip link set pv-veth-p netns pv-player
    ip -n pv-server addr add 10.231.0.1/24 dev pv-veth-s
    ip -n pv-player addr add 10.231.0.2/24 dev pv-veth-p
    for ns in pv-server pv-player; do ip -n $ns link set lo up; done
    ip -n pv-server link set pv-veth-s up
    ip -n pv-player link set pv-veth-p up
    ip -n pv-server route add default dev pv-veth-s
    ip -n pv-player route add default dev pv-veth-p
    ;;
  down)
    ip netns del pv-server 2>/dev/null || true
    ip netns del pv-player 2>/dev/null || true
    ;;
  *)
    echo "usage: $0 up|down" >&2
    exit 2
    ;;
esac
