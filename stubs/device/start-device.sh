#!/bin/sh
# Stand-in for the device (not rebuilt): TigerVNC's Xvnc on 127.0.0.1 only, 800x480.
# Usage: start-device.sh DISPLAY_NUMBER PORT [PASSWORD]
#   Without a password the device asks for none (-SecurityTypes None); with one it asks for it
#   (VncAuth, password file made by vncpasswd -f). Runs in the foreground until killed.
set -e
display=$1 port=$2 password=$3
if [ -n "$password" ]; then
    passwdfile=$(mktemp)
    printf '%s\n' "$password" | vncpasswd -f > "$passwdfile"
    security="-SecurityTypes VncAuth -PasswordFile $passwdfile"
else
    security="-SecurityTypes None"
fi
exec Xvnc ":$display" -geometry 800x480 -depth 24 -rfbport "$port" -interface 127.0.0.1 \
    -nolisten tcp -AlwaysShared $security $XVNC_OPTIONS
