#!/usr/bin/env bash
# Kapı kontrol programı KapiKontrolTerminali (başka bir ürün) stand-in'i: yalnız süreci. ralrovo ve karekod onun
# çalıştığına süreç adıyla bakar; bu betik adı tam KapiKontrolTerminali olan bir süreç (sleep'in kopyası) başlatır
# ya da kendi başlattığını durdurur.   bash kapi.sh baslat|durdur
set -u
K=/tmp/ralrovo-kapi; PIDD=$K/pid
case "${1:-}" in
  baslat)
    mkdir -p $K; [ -x $K/KapiKontrolTerminali ] || cp /bin/sleep $K/KapiKontrolTerminali
    [ -f $PIDD ] && kill -0 "$(cat $PIDD)" 2>/dev/null && exit 0
    setsid $K/KapiKontrolTerminali infinity < /dev/null > /dev/null 2>&1 &
    echo $! > $PIDD ;;
  durdur)
    [ -f $PIDD ] && kill "$(cat $PIDD)" 2>/dev/null; rm -f $PIDD ;;
  *) echo "kullanım: $0 baslat|durdur"; exit 2 ;;
esac
