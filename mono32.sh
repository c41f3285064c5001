#!/bin/bash
# mono32.sh - run a .NET program under Debian's 32-bit Mono (armhf on arm64, i386 on amd64).
# Installs only what is missing: the foreign architecture, mono-devel (class libraries in
# /usr/lib/mono), the 32-bit C libraries, and a 32-bit mono-sgen unpacked into ./.mono32/.
# Usage: ./mono32.sh program.exe [args...]   (exit code of the program is passed through)
#        ./mono32.sh --install                (install only)
set -euo pipefail
export DEBIAN_FRONTEND=noninteractive
HERE=$(cd "$(dirname "$0")" && pwd)
DIR=$HERE/.mono32
case $(dpkg --print-architecture) in
  arm64) A=armhf ;;
  amd64) A=i386 ;;
  *) echo "mono32.sh: unsupported architecture $(dpkg --print-architecture)" >&2; exit 1 ;;
esac
UPDATED=
apt_update() { [ -n "$UPDATED" ] || apt-get update -qq >&2 </dev/null; UPDATED=1; }
# run an apt command; if it fails (e.g. stale/empty package lists), update once and retry
apt_try() { "$@" >&2 </dev/null || { apt_update; "$@" >&2 </dev/null; }; }

if ! dpkg --print-foreign-architectures | grep -qx "$A"; then
  dpkg --add-architecture "$A"; UPDATED=; apt_update
fi
MISSING=()
for p in mono-devel libc6:$A libgcc-s1:$A zlib1g:$A libgssapi-krb5-2:$A; do
  dpkg-query -W -f='${Status}' "$p" 2>/dev/null | grep -q 'ok installed' || MISSING+=("$p")
done
[ ${#MISSING[@]} -eq 0 ] || apt_try apt-get install -y -qq --no-install-recommends "${MISSING[@]}"

if [ ! -x "$DIR/usr/bin/mono-sgen" ]; then
  TMP=$(mktemp -d); chown _apt "$TMP" 2>/dev/null || true; trap 'rm -rf "$TMP"' EXIT
  (cd "$TMP" && apt_try apt-get download -qq mono-runtime-sgen:$A mono-runtime-common:$A)
  for deb in "$TMP"/*.deb; do dpkg -x "$deb" "$TMP/root"; done
  sed -i "s|\$mono_libdir|$DIR/usr/lib|g" "$TMP/root/etc/mono/config"
  rm -rf "$DIR"; mv "$TMP/root" "$DIR"; rm -rf "$TMP"
fi
grep -qxF .mono32/ "$HERE/.gitignore" 2>/dev/null || echo .mono32/ >> "$HERE/.gitignore"

[ "${1:-}" = --install ] && exit 0
[ $# -gt 0 ] || { echo "usage: $0 program.exe [args...] | --install" >&2; exit 2; }
MONO_CFG_DIR=$DIR/etc exec "$DIR/usr/bin/mono-sgen" "$@"
