#!/usr/bin/env bash
# Sunucu stand-in'ini (yeniden) arka planda başlatır: 127.0.0.1:8765 (http) ve 8766 (ws); kayıt sunucu.log'da.
set -eu
cd "$(dirname "$0")"
if [ -f sunucu.pid ] && grep -qs sunucu.exe "/proc/$(cat sunucu.pid)/cmdline"; then
  kill "$(cat sunucu.pid)"
  for i in $(seq 1 20); do [ -d "/proc/$(cat sunucu.pid)" ] || break; sleep 0.25; done
fi
if curl -s -o /dev/null http://127.0.0.1:8765/; then
  echo "127.0.0.1:8765 başka bir süreçte; sunucu stand-in başlatılmadı" >&2
  exit 1
fi
setsid nohup mono bin/Debug/sunucu.exe dosyalar >> sunucu.log 2>&1 < /dev/null &
echo $! > sunucu.pid
for i in $(seq 1 40); do
  curl -sf -o /dev/null http://127.0.0.1:8765/ogrenciresimleri/0000/0000.i2l && exit 0
  sleep 0.25
done
echo "sunucu stand-in başlamadı, bkz. stubs/sunucu/sunucu.log" >&2
exit 1
