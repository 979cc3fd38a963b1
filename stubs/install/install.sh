#!/usr/bin/env bash
# Stand-in for the product's installer (a Windows host part): lays out an install folder and
# points the registry's installpath at it. Mono keeps the registry as files; MONO_REGISTRY_PATH
# moves the local-machine store, so every run using this install sets
#   MONO_REGISTRY_PATH=<folder>/registry
# Usage: stubs/install/install.sh <folder>
set -eu
[ $# -eq 1 ] || { echo "usage: $0 <folder>" >&2; exit 2; }
mkdir -p "$1"
install=$(cd "$1" && pwd)
mkdir -p "$install/UserDesktop/files" "$install/Clients/webserver/twofa" "$install/Clients/www/cgi-bin"

# value <registry key below LocalMachine, lowercase> <name> <value>...: one values.xml a key
values() {
    local key="$install/registry/LocalMachine/$1"; shift
    mkdir -p "$key"
    {
        echo "<values>"
        while [ $# -gt 0 ]; do
            printf '<value name="%s"\ntype="string">%s</value>\n' "$1" "$2"
            shift 2
        done
        echo "</values>"
    } > "$key/values.xml"
}
for vendor in ralleto "digital river"; do
    values "software/$vendor" installpath "$install"
    values "software/$vendor/jwts" webrootpath "$install/Clients/www"
done
echo "MONO_REGISTRY_PATH=$install/registry"
