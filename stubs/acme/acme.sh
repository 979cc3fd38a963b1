#!/usr/bin/env bash
# Stand-in for the servers a certificate run talks to: Let's Encrypt is Pebble (Debian's pebble),
# the DNS is pebble-challtestsrv (it answers every name with 127.0.0.1, so any domain validates on
# this machine), and the product's web server is python3's http.server, serving the web root on
# Pebble's HTTP-01 port 5002. Pebble serves HTTPS for localhost with a certificate made here, which
# Mono trusts through the certificate store in <state folder>/config.
# Usage: stubs/acme/acme.sh start <state folder> <web root>   (prints what a run sets:
#          XDG_CONFIG_HOME=<state folder>/config ACME_DIRECTORY=https://localhost:14000/dir)
#        stubs/acme/acme.sh stop <state folder>
set -eu
[ $# -ge 2 ] || { echo "usage: $0 start <state folder> <web root> | stop <state folder>" >&2; exit 2; }
mkdir -p "$2"
state=$(cd "$2" && pwd)
if [ "$1" = stop ]; then
    for pid in "$state"/*.pid; do
        [ -e "$pid" ] && { kill "$(cat "$pid")" 2>/dev/null || true; rm -f "$pid"; }
    done
    exit 0
fi
[ "$1" = start ] && [ $# -eq 3 ] || { echo "usage: $0 start <state folder> <web root>" >&2; exit 2; }

openssl req -x509 -newkey ec -pkeyopt ec_paramgen_curve:P-256 -nodes -days 30 -subj /CN=localhost \
    -addext subjectAltName=DNS:localhost -keyout "$state/key.pem" -out "$state/cert.pem" 2>/dev/null
rm -rf "$state/config"
XDG_CONFIG_HOME="$state/config" cert-sync --quiet --user "$state/cert.pem" >/dev/null
cat > "$state/pebble.json" <<JSON
{"pebble": {"listenAddress": "127.0.0.1:14000", "managementListenAddress": "127.0.0.1:15000",
 "certificate": "$state/cert.pem", "privateKey": "$state/key.pem", "httpPort": 5002, "tlsPort": 5001}}
JSON

pebble-challtestsrv -defaultIPv6 "" -dns01 127.0.0.1:8053 -http01 "" -https01 "" -tlsalpn01 "" \
    -management 127.0.0.1:8055 > "$state/dns.log" 2>&1 &
echo $! > "$state/dns.pid"
PEBBLE_VA_NOSLEEP=1 PEBBLE_AUTHZREUSE=0 \
    pebble -config "$state/pebble.json" -dnsserver 127.0.0.1:8053 > "$state/pebble.log" 2>&1 &
echo $! > "$state/pebble.pid"
python3 -m http.server 5002 --bind 127.0.0.1 --directory "$3" > "$state/web.log" 2>&1 &
echo $! > "$state/web.pid"

for port in 8053 14000 5002; do
    for try in $(seq 50); do
        (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && continue 2
        sleep 0.2
    done
    echo "$0: nothing answers on port $port (see $state/*.log)" >&2
    "$0" stop "$state"
    exit 1
done
echo "XDG_CONFIG_HOME=$state/config ACME_DIRECTORY=https://localhost:14000/dir"
