#!/usr/bin/env bash
# Starts the web part (built by setup.sh) on http://127.0.0.1:8080: fastcgi-mono-server4 hosting
# EInvoice/src, behind nginx.
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p /tmp/einvoice
pkill -f "fastcgi-mono-server4.exe /applications=/:" || true
[ -f /tmp/einvoice/nginx.pid ] && nginx -c "$PWD/nginx.conf" -s stop 2>/dev/null && sleep 1 || true
nohup fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9000 >/tmp/einvoice/web.log 2>&1 &
nginx -c "$PWD/nginx.conf"
# Ready once ASP.NET answers through nginx (404: the site has no page at /).
for i in $(seq 60); do
    [ "$(curl -s -o /dev/null -w '%{http_code}' http://127.0.0.1:8080/)" = 404 ] && break
    sleep 1
done
