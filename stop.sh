#!/usr/bin/env bash
# Stops what start.sh started, by pid.
RUN=${ELECTROID_RUN:-/tmp/electroid}
[ -f "$RUN/nginx.pid" ] && kill "$(cat "$RUN/nginx.pid")" 2>/dev/null
[ -f "$RUN/fastcgi.pid" ] && kill "$(cat "$RUN/fastcgi.pid")" 2>/dev/null
[ -d "$RUN/pg" ] && runuser -u postgres -- "$(ls -d /usr/lib/postgresql/*/bin | tail -1)/pg_ctl" -D "$RUN/pg" -m fast stop >/dev/null 2>&1
true
