#!/usr/bin/env bash
# 构建（需要时）并启动网站：nginx 在 127.0.0.1:$PORT（默认 8080）上把请求交给 fastcgi-mono-server4。
# 按 Ctrl+C 停止。WEBROOT 可指向网站根目录的副本（test.sh 用），此时不再构建。
set -euo pipefail
cd "$(dirname "$0")"
PORT=${PORT:-8080}
FASTCGI_PORT=${FASTCGI_PORT:-$((PORT + 1000))}
if [ -z "${WEBROOT:-}" ]; then
    WEBROOT=$PWD/src/CaldaBex
    dotnet build src/CaldaBex/CaldaBex.csproj -nologo -v q
fi
mkdir -p "$WEBROOT/App_Data"

RUN=$(mktemp -d /tmp/caldabex-run.XXXXXX)
chmod 755 "$RUN"
mkdir -p "$RUN/tmp"
cat > "$RUN/nginx.conf" <<CONF
$( [ "$(id -u)" = 0 ] && echo "user root;" )
worker_processes 1;
daemon off;
pid $RUN/nginx.pid;
error_log $RUN/error.log;
events { worker_connections 256; }
http {
    access_log off;
    client_max_body_size 10m;
    client_body_temp_path $RUN/tmp/body;
    fastcgi_temp_path $RUN/tmp/fastcgi;
    proxy_temp_path $RUN/tmp/proxy;
    uwsgi_temp_path $RUN/tmp/uwsgi;
    scgi_temp_path $RUN/tmp/scgi;
    server {
        listen 127.0.0.1:$PORT;
        # 与 IIS 的默认规则一样，不对外提供数据库、程序集、源码和视图文件
        location ~* ^/(App_Data|bin|obj)/ { return 404; }
        location ~* \\.(cshtml|config|cs|csproj)\$ { return 404; }
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME $WEBROOT\$fastcgi_script_name;
            fastcgi_pass 127.0.0.1:$FASTCGI_PORT;
        }
    }
}
CONF

pids=()
stop() {
    trap - EXIT INT TERM
    kill "${pids[@]}" 2>/dev/null || true
    wait 2>/dev/null || true
    rm -rf "$RUN"
}
trap stop EXIT INT TERM

fastcgi-mono-server4 /applications=/:"$WEBROOT" /socket=tcp:127.0.0.1:"$FASTCGI_PORT" > "$RUN/mono.log" 2>&1 &
pids+=($!)
nginx -p "$RUN" -c "$RUN/nginx.conf" &
pids+=($!)
echo "CaldaBex: http://127.0.0.1:$PORT/ （首次使用请打开 /Install.aspx）"
wait -n
