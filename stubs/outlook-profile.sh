#!/usr/bin/env bash
# Stand-in for Outlook setting a profile up: creates the profile's key in Mono's registry store for the
# current $HOME (one folder a key, names lowercased), where outlook_ads.exe PROFILE looks for it.
# Usage: bash stubs/outlook-profile.sh PROFILE
set -e
key="software/microsoft/windows nt/currentversion/windows messaging subsystem/profiles/$1/9375cff0413111d3b88a00104b2a6676/00000002"
mkdir -p "$HOME/.mono/registry/CurrentUser/${key,,}"
