#!/usr/bin/env bash
# Stand-in for the product's installer (a Windows host part): lays out an install folder and
# points the registry's installpath at it. Mono keeps the registry as files; MONO_REGISTRY_PATH
# moves the local-machine store, so every run using this install sets
#   MONO_REGISTRY_PATH=<folder>/registry
# Usage: stubs/install/install.sh <folder> [web root, by default <folder>/Clients/www]
set -eu
[ $# -eq 1 ] || [ $# -eq 2 ] || { echo "usage: $0 <folder> [web root]" >&2; exit 2; }
mkdir -p "$1"
install=$(cd "$1" && pwd)
mkdir -p "$install/UserDesktop/files" "$install/Clients/webserver/twofa" "$install/Clients/www/cgi-bin"
webroot=${2:-$install/Clients/www}

# The programs the product bundles (stubs/bundled) and, in Windows/System32, the Windows host's
# certutil.exe and wmic.exe (stubs/windows): runs put <folder>/Windows/System32 on PATH. Mono's
# system folder is empty, so the code's <system>\wbem, where wmic.exe runs, is a wbem folder
# beside the program in UserDesktop\files.
stubs=$(cd "$(dirname "$0")/.." && pwd)
mkdir -p "$install/Java/bin" "$install/Windows/System32" "$install/UserDesktop/files/wbem"
cp "$stubs/bundled/hand-on.sh" "$install/UserDesktop/files/openssl.exe"
cp "$stubs/bundled/hand-on.sh" "$install/Java/bin/java.exe"
cp "$stubs/bundled/hand-on.sh" "$install/Java/bin/keytool.exe"
cp "$stubs/windows/certutil.exe" "$stubs/windows/wmic.exe" "$install/Windows/System32/"

# The English language file and AppControl.ini choosing it (UTF-16 LE with its byte-order mark,
# as the product writes it).
cp "$stubs/../003_TwoFactorCommon/languk.ini" "$install/UserDesktop/files/"
{ printf '\xff\xfe'; printf '[localisation]\r\nlang=languk.ini\r\n' | iconv -t UTF-16LE; } > "$install/UserDesktop/files/AppControl.ini"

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
    values "software/$vendor/jwts" webrootpath "$webroot"
done
echo "MONO_REGISTRY_PATH=$install/registry"
