#!/usr/bin/env bash
# Runs the local controller sign-in test inside a network namespace of its own; the test calls it
# through `unshare --net --uts --mount`, from its output folder. Nothing here reaches past the
# namespace: lo, and a veth pair on 10.77.0.0/24 with this host's name resolving to 10.77.0.1 and
# the gate service stand-in serving as the local controller on https://10.77.0.2/api/.
set -euo pipefail
here=$(pwd)
tmp=$(mktemp -d)
trap 'kill $(jobs -p) 2>/dev/null || true; rm -rf "$tmp"' EXIT

ip link set lo up
ip link add veth0 type veth peer name veth1
ip addr add 10.77.0.1/24 dev veth0
ip addr add 10.77.0.2/24 dev veth1
ip link set veth0 up
ip link set veth1 up
hostname belvimex-hh
echo "127.0.0.1 localhost" > "$tmp/hosts"
echo "10.77.0.1 belvimex-hh" >> "$tmp/hosts"
mount --bind "$tmp/hosts" /etc/hosts

# A self-signed certificate, where Mono's HttpListener looks for the one of port 443.
mkdir -p "$tmp/.mono/httplistener"
openssl req -x509 -newkey rsa:2048 -nodes -keyout "$tmp/key.pem" -out "$tmp/cert.pem" -subj /CN=10.77.0.2 -days 1 2>/dev/null
openssl x509 -in "$tmp/cert.pem" -outform DER -out "$tmp/.mono/httplistener/443.cer"
openssl rsa -in "$tmp/key.pem" -outform PVK -pvk-none -out "$tmp/.mono/httplistener/443.pvk" 2>/dev/null

# The test runs from a copy of the output folder, so its database and settings stay its own.
cp -r "$here" "$tmp/app"
cd "$tmp/app"
rm -f GateService.state.xml
XDG_CONFIG_HOME="$tmp" mono GateService.exe 8085 --local > "$tmp/controller.log" &
for i in $(seq 100); do grep -q listening "$tmp/controller.log" && break; sleep 0.2; done

BELVIMEX_NETNS=1 DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1 \
  dotnet test "$tmp/app/BelviMex.Tests.dll" --filter "FullyQualifiedName~LocalSignIn"
