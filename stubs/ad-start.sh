#!/usr/bin/env bash
# Active Directory stand-in: loads ad-users.ldif into a fresh folder and starts OpenLDAP's slapd with
# ad.conf on ldap://127.0.0.1:389/ (port 389 needs root), stopping one that this script started before.
set -e
cd "$(dirname "$0")"
dir=/tmp/outlook_ads-ad
if [ -f $dir/slapd.pid ] && pkill -F $dir/slapd.pid slapd; then
  while pgrep -F $dir/slapd.pid slapd >/dev/null 2>&1; do sleep 0.1; done
fi
rm -rf $dir
mkdir -p $dir
slapadd -f ad.conf -l ad-users.ldif
slapd -f ad.conf -h ldap://127.0.0.1:389/
