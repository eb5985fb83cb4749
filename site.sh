#!/usr/bin/env bash
# ./site.sh start | stop | test — serves src/Web on http://127.0.0.1:8080 (see README.md).
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)
cd "$root"
url=http://127.0.0.1:8080/Preferences/listNewProductGroupPrice.aspx

start() {
    mkdir -p .run
    service mariadb status >/dev/null 2>&1 || { service mariadb start >/dev/null; touch .run/mariadb-started; }
    mysql -e "CREATE DATABASE IF NOT EXISTS pos CHARACTER SET utf8mb4;
              CREATE USER IF NOT EXISTS 'pos'@'127.0.0.1' IDENTIFIED BY 'pos';
              GRANT ALL ON pos.* TO 'pos'@'127.0.0.1';"
    mysql pos < db/schema.sql
    dotnet build src/POSMySQL -nologo -v q
    fastcgi-mono-server4 /applications=/:"$root/src/Web" /socket=tcp:127.0.0.1:9000 > .run/mono.log 2>&1 &
    echo $! > .run/mono.pid
    nginx -p "$root/" -c conf/nginx.conf > /dev/null &
    for _ in $(seq 120); do
        curl -sf -o /dev/null "$url" && { echo "$url"; return; }
        sleep 1
    done
    echo "the page did not answer; see .run/" >&2
    return 1
}

stop() {
    [ -f .run/nginx.pid ] && kill "$(cat .run/nginx.pid)" 2>/dev/null || true
    [ -f .run/mono.pid ] && kill "$(cat .run/mono.pid)" 2>/dev/null || true
    [ -f .run/mariadb-started ] && service mariadb stop >/dev/null && rm .run/mariadb-started || true
}

case "${1:-}" in
    start) start ;;
    stop) stop ;;
    test) trap stop EXIT; start; dotnet test tests ;;
    *) echo "usage: $0 start|stop|test" >&2; exit 2 ;;
esac
