#!/bin/sh
# Stand-in for the device's serial cable on machines with no serial hardware: a virtual
# null-modem cable. socat links two pseudo-terminals; what is written to one link is read
# from the other. Builds the modem-line shim, starts socat, runs the given command with the
# shim preloaded and the link paths in NULL_MODEM_A and NULL_MODEM_B, and ends socat after.
# Usage: stubs/null_modem.sh command [args...]
set -e
here=$(cd "$(dirname "$0")" && pwd)
dir=$(mktemp -d)
gcc -shared -fPIC -o "$here/modem_lines_shim.so" "$here/modem_lines_shim.c" -ldl
socat pty,raw,echo=0,link="$dir/A" pty,raw,echo=0,link="$dir/B" &
socat_pid=$!
trap 'kill $socat_pid 2>/dev/null; rm -rf "$dir"' EXIT
while [ ! -e "$dir/A" ] || [ ! -e "$dir/B" ]; do sleep 0.1; done
echo "null modem: $dir/A <-> $dir/B" >&2
set +e
NULL_MODEM_A="$dir/A" NULL_MODEM_B="$dir/B" LD_PRELOAD="$here/modem_lines_shim.so" "$@"
