#!/usr/bin/env bash
# Stand-in for the Windows programs the product bundles: openssl.exe (in UserDesktop\files) and
# Java's java.exe and keytool.exe (in Java\bin). stubs/install/install.sh copies it under those
# names; it hands its arguments on to Debian's program of the same name (openssl, the JDK's java
# and keytool), which does the work, with the Windows path separators turned into slashes.
args=()
for arg in "$@"; do
    args+=("${arg//\\//}")
done
exec "$(basename "$0" .exe)" "${args[@]}"
