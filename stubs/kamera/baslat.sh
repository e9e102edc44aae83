#!/usr/bin/env bash
# IP kamera stand-in'ini (kamera.py) arka planda yeniden başlatır: rtsp://admin:kamera123@127.0.0.1:8554/h264
# Debian'ın python3'ü (GStreamer RTSP sunucusu için python3-gi onunla gelir). Günlük: /tmp/ralrovo-kamera.log
set -u
D="$(cd "$(dirname "$0")" && pwd)"; PIDD=/tmp/ralrovo-kamera.pid; LOG=/tmp/ralrovo-kamera.log
if [ -f "$PIDD" ] && grep -q kamera.py "/proc/$(cat "$PIDD")/cmdline" 2>/dev/null; then
  kill "$(cat "$PIDD")"; sleep 0.5
fi
setsid /usr/bin/python3 "$D/kamera.py" "$@" > "$LOG" 2>&1 < /dev/null &
echo $! > "$PIDD"
for i in $(seq 1 50); do grep -q "^kamera:" "$LOG" && { cat "$LOG"; exit 0; }; sleep 0.1; done
cat "$LOG"; exit 1
