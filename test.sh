#!/bin/sh
# Tests the page through the real host: run.sh on a fresh SQLite file with users of its own.
cd "$(dirname "$0")"
d=$(mktemp -d)
sqlite3 $d/users.db ".read src/App_Data/schema.sql" "insert into users values (1,'jose','José Pérez','2020-01-02'),(2,'ana','ana pérez',null),(3,'bob','Pérez Bob','2021-05-06')"
DB=$d/users.db ./run.sh & p=$!
u=http://127.0.0.1:8080/Default.aspx?callback
for i in $(seq 90); do r=$(curl -sf -d 'fd_homonimo=Pérez&fd_sexo=M' $u=cb) && break; sleep 1; done
ok=0 ko=0
check() { if [ "$2" = "$3" ]; then ok=$((ok+1)); else ko=$((ko+1)); echo "FAIL $1: $2"; fi; }
check job "$r" "cb('[{\"txtName\":\"jose\",\"Tipo_Identificador\":\"José Pérez\",\"identificador\":\"1\",\"fuente\":\"2020-01-02\"},{\"txtName\":\"ana\",\"Tipo_Identificador\":\"ana pérez\",\"identificador\":\"2\",\"fuente\":null}]')"
check 'bad callback' "$(curl -s -w %{http_code} -d fd_homonimo=x "$u=alert(1)")" 400
kill $p; wait $p; rm -r $d
echo "$ok passed, $ko failed"
[ $ko = 0 ]
