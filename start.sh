#!/usr/bin/env bash
# Starts Electroid: PostgreSQL, mono-fastcgi-server4 and nginx, all on 127.0.0.1.
# Settings: ELECTROID_PORT (web, default 8080), ELECTROID_FCGI_PORT (default 9123),
# ELECTROID_RUN (state folder, default /tmp/electroid), FRESH_DB=1 for an empty database.
# The database port (55432) is the one in src/Web.config's connection string.
set -e
cd "$(dirname "$0")"
ROOT=$PWD
PORT=${ELECTROID_PORT:-8080}
FCGI_PORT=${ELECTROID_FCGI_PORT:-9123}
RUN=${ELECTROID_RUN:-/tmp/electroid}
PGPORT=$(grep -o 'Port=[0-9]*' src/Web.config | head -1 | cut -d= -f2)
PGBIN=$(ls -d /usr/lib/postgresql/*/bin | tail -1)
mkdir -p "$RUN/log" && chmod 777 "$RUN" "$RUN/log"
dotnet build src/Electroid.csproj -v q -nologo >"$RUN/log/build.log" || { cat "$RUN/log/build.log"; exit 1; }

# PostgreSQL
[ "${FRESH_DB:-0}" = 1 ] && rm -rf "$RUN/pg"
if [ ! -d "$RUN/pg" ]; then
  runuser -u postgres -- "$PGBIN/initdb" -D "$RUN/pg" -A trust -U postgres >/dev/null
fi
runuser -u postgres -- "$PGBIN/pg_ctl" -D "$RUN/pg" -l "$RUN/log/pg.log" -w \
  -o "-p $PGPORT -k $RUN -c listen_addresses=127.0.0.1" start >/dev/null
PSQL="psql -h 127.0.0.1 -p $PGPORT -U postgres -v ON_ERROR_STOP=1 -q"
if ! $PSQL -d electroid -c 'select 1' >/dev/null 2>&1; then
  $PSQL -d postgres -c 'create database electroid'
  $PSQL -d electroid -f src/schema.sql
fi

# mono-fastcgi-server4 behind nginx
nohup fastcgi-mono-server4 /applications=/:"$ROOT/src" /socket=tcp:127.0.0.1:$FCGI_PORT \
  >"$RUN/log/fastcgi.log" 2>&1 &
echo $! > "$RUN/fastcgi.pid"
cat > "$RUN/nginx.conf" <<NGINX
daemon off;
pid $RUN/nginx.pid;
error_log $RUN/log/nginx.log;
events {}
http {
  access_log off;
  client_body_temp_path $RUN;
  fastcgi_temp_path $RUN;
  server {
    listen 127.0.0.1:$PORT;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME $ROOT/src\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:$FCGI_PORT;
    }
  }
}
NGINX
nohup nginx -c "$RUN/nginx.conf" >"$RUN/log/nginx.out" 2>&1 &
for i in $(seq 1 120); do
  curl -sf -o /dev/null "http://127.0.0.1:$PORT/" && break
  sleep 1
done
echo "Electroid is at http://127.0.0.1:$PORT/"
