#!/bin/sh
# Starts the SQL Server stand-in on $DB, the page's host and nginx; the page is then at
# http://127.0.0.1:8080/Default.aspx. TERM or Ctrl-C ends all three.
cd "$(dirname "$0")"
python3 stubs/sqlserver.py "${DB:-stubs/users.db}" & a=$!
fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9000 & b=$!
nginx -p "$PWD" -c nginx.conf & c=$!
trap 'kill $a $b $c; wait' INT TERM
wait
