#!/usr/bin/env bash
# Starts the stand-in web and presence servers (stubs/PresenceServer), then the program under Mono
# from its output folder (so that res/ is found), with http_proxy pointing at the stand-in web
# server and the encoder stand-in's devices and profiles set. Type the stand-in's commands here.
set -e
cd "$(dirname "$0")/.."
dotnet build FenviVoGrabber/FenviVoGrabber.csproj -nologo -v q
dotnet build stubs/PresenceServer/PresenceServer.csproj -nologo -v q
export MONO_IOMAP=all
(cd stubs && exec mono PresenceServer/bin/Debug/net48/PresenceServer.exe www presence_server.xml) <&0 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
sleep 2
cd FenviVoGrabber/bin/Debug/net48
export http_proxy=http://127.0.0.1:18080
export WMENC_DEVICES="${WMENC_DEVICES-Camera 1;Camera 2}"
export WMENC_PROFILES="${WMENC_PROFILES-Windows Media Video 8 for Dial-up Modems (56 Kbps);Windows Media Video 8 for LAN (100 Kbps);Windows Media Video 8 for Broadband (150 Kbps);Windows Media Audio 8 (32 Kbps)}"
mono FenviVoGrabber.exe
