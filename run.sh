#!/usr/bin/env bash
# Builds the site and starts it on 127.0.0.1 with its stand-ins: SQL Server (stubs/SqlServer) on a fresh
# database made from db/schema.sql and db/data.sql, and the sign-in page (stubs/login.aspx).
# ./run.sh        starts the site and prints the page's address; Ctrl-C stops it.
# ./run.sh test   starts it, runs the tests against it, and stops it.
set -e
cd "$(dirname "$0")"
here=$PWD
run=$here/.run
dotnet build -nologo -v q src/drainscanals.csproj
dotnet build -nologo -v q stubs/SqlServer/SqlServer.csproj
rm -rf "$run" && mkdir -p "$run"
sqlite3 "$run/drainscanals.db" < db/schema.sql
sqlite3 "$run/drainscanals.db" < db/data.sql
cp stubs/login.aspx src/login.aspx
cat > "$run/nginx.conf" <<CONF
daemon off;
pid $run/nginx.pid;
error_log $run/nginx.log;
events {}
http {
    access_log off;
    client_body_temp_path $run;
    server {
        listen 127.0.0.1:8088;
        root $here/src;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
            fastcgi_pass 127.0.0.1:9009;
        }
    }
}
CONF
trap 'kill $(jobs -p) 2>/dev/null; wait' EXIT
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll 14330 "$run/drainscanals.db" &
fastcgi-mono-server4 /applications=/:"$here/src" /socket=tcp:127.0.0.1:9009 > "$run/mono.log" 2>&1 &
nginx -c "$run/nginx.conf" &
for i in $(seq 60); do curl -sf -o /dev/null http://127.0.0.1:8088/login.aspx && break; sleep 1; done
page=http://127.0.0.1:8088/dataentryeditcanalmaster.aspx
if [ "$1" = test ]; then
    SITE=$page DATABASE=$run/drainscanals.db dotnet test tests/drainscanals.Tests.csproj
else
    echo "$page"
    wait
fi
