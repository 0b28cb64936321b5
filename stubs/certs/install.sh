#!/usr/bin/env bash
# Set-up for the user who runs the code and the tests: Mono trusts the test CA (the services stand-in's TLS
# certificate), and the A1 test certificate (with its private key) is in the CurrentUser personal store.
# Mono's store folders are case-sensitive: certmgr writes "My" (StoreName.My), the code also opens "MY".
set -euo pipefail
cd "$(dirname "$0")"
cert-sync --user ca.crt >/dev/null
certmgr -add -c -p 1234 My a1.pfx >/dev/null
certmgr -importKey -p 1234 My a1.pfx >/dev/null
store="${XDG_CONFIG_HOME:-$HOME/.config}/.mono/certs"
[ -e "$store/MY" ] || ln -s My "$store/MY"
