#!/usr/bin/env bash
# 构建网站，在回环端口上用全新数据库启动它的副本（以及本机 SMTP 服务器），运行 tests/ 的测试，然后停止。
set -uo pipefail
cd "$(dirname "$0")"
dotnet build src/CaldaBex/CaldaBex.csproj -nologo -v q || exit 1

PORT=${TEST_PORT:-18080}
SMTP_PORT=${TEST_SMTP_PORT:-18025}
WORK=$(mktemp -d /tmp/caldabex-test.XXXXXX)
SITE=$WORK/site
mkdir -p "$SITE"
cp -a src/CaldaBex/. "$SITE/"
rm -rf "$SITE/obj" "$SITE/App_Data" "$SITE/Content/Uploads" "$SITE/Content/Faces"

pids=()
cleanup() {
    kill "${pids[@]}" 2>/dev/null
    wait 2>/dev/null
    rm -rf "$WORK"
}
trap cleanup EXIT

/usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:"$SMTP_PORT" -c aiosmtpd.handlers.Mailbox "$WORK/mail" &
pids+=($!)
WEBROOT=$SITE PORT=$PORT ./start.sh > "$WORK/site.log" 2>&1 &
pids+=($!)
for i in $(seq 1 120); do
    curl -s -o /dev/null -m 5 "http://127.0.0.1:$PORT/Install.aspx" && break
    sleep 1
done

CALDABEX_URL=http://127.0.0.1:$PORT CALDABEX_SITE=$SITE CALDABEX_MAIL=$WORK/mail CALDABEX_SMTP_PORT=$SMTP_PORT \
    dotnet test tests/CaldaBex.Tests -nologo
status=$?
[ $status -eq 0 ] || tail -n 40 "$WORK/site.log"
exit $status
