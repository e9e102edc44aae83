#!/usr/bin/env bash
# Kurulum: bu makinede derlemek, test etmek ve çalıştırmak için gereken her şeyi kurar ve başlatır.
# Yeni bir makinede root olarak da, daha önce çalıştığı makinede de çalışır.
#   bash kur.sh          kur, derle, veritabanlarını ve stand-in'leri başlat
#   bash kur.sh test     aynısı, ardından bütün testleri çalıştır
set -euo pipefail
KOK="$(cd "$(dirname "$0")" && pwd)"
cd "$KOK"

PAKETLER="mono-complete mariadb-server xvfb opencv-data libgtk-3-0 gcc make
  gstreamer1.0-tools gstreamer1.0-plugins-base gstreamer1.0-plugins-good gstreamer1.0-plugins-ugly
  gstreamer1.0-plugins-bad gstreamer1.0-libav gstreamer1.0-rtsp gir1.2-gst-rtsp-server-1.0 python3-gi
  g++ libopencv-videoio-dev"
EKSIK=""
for P in $PAKETLER; do dpkg -s "$P" >/dev/null 2>&1 || EKSIK="$EKSIK $P"; done
if [ -n "$EKSIK" ]; then
  apt-get update -q
  DEBIAN_FRONTEND=noninteractive apt-get install -y -q $EKSIK
fi

# MariaDB: yerel veritabanı (vtkapi) ve sunucu stand-in'inin merkez veritabanı
if ! mysqladmin ping >/dev/null 2>&1; then
  mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
  (service mariadb start || service mysql start) >/dev/null
  for i in $(seq 1 30); do mysqladmin ping >/dev/null 2>&1 && break; sleep 1; done
fi
mysql -u root <<'SQL'
CREATE DATABASE IF NOT EXISTS vtkapi CHARACTER SET utf8mb4 COLLATE utf8mb4_turkish_ci;
CREATE DATABASE IF NOT EXISTS merkez CHARACTER SET utf8mb4 COLLATE utf8mb4_turkish_ci;
CREATE USER IF NOT EXISTS 'ralrovo'@'localhost' IDENTIFIED BY 'ralrovo';
CREATE USER IF NOT EXISTS 'ralrovo'@'127.0.0.1' IDENTIFIED BY 'ralrovo';
GRANT ALL PRIVILEGES ON vtkapi.* TO 'ralrovo'@'localhost';
GRANT ALL PRIVILEGES ON vtkapi.* TO 'ralrovo'@'127.0.0.1';
GRANT ALL PRIVILEGES ON merkez.* TO 'ralrovo'@'localhost';
GRANT ALL PRIVILEGES ON merkez.* TO 'ralrovo'@'127.0.0.1';
FLUSH PRIVILEGES;
SQL
[ -f Torteto/sql/vtkapi.sql ] && mysql -u root vtkapi < Torteto/sql/vtkapi.sql
for S in stubs/*/merkez.sql; do [ -f "$S" ] && mysql -u root merkez < "$S"; done

# Xvfb: karekod.exe'nin penceresi için
export DISPLAY="${DISPLAY:-:99}"
if ! xdpyinfo -display "$DISPLAY" >/dev/null 2>&1 && ! pgrep -f "Xvfb $DISPLAY" >/dev/null; then
  (Xvfb "$DISPLAY" -screen 0 1280x1024x24 >/dev/null 2>&1 &)
  sleep 1
fi

dotnet build ralrovo.slnx -nologo -v q

# Stand-in'ler: her birinin baslat.sh'i kendini (yeniden) başlatır
for B in stubs/*/baslat.sh; do [ -f "$B" ] && bash "$B"; done

if [ "${1:-}" = "test" ]; then
  export MONO_IOMAP=all
  dotnet test ralrovo.slnx --no-build -nologo
fi
