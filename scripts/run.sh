#!/usr/bin/env bash
# Builds WebService_mPOS and runs it with its database and device stand-in on this machine.
#   scripts/run.sh test   installs what is missing, starts everything, runs tests/, stops what it started
#   scripts/run.sh start  the same without the tests: serves http://127.0.0.1:8080/WebService_mPOS.asmx until Ctrl-C
# Everything it keeps (database files, logs) is under .run/, which git ignores.
set -euo pipefail

MODE=${1:-}
case "$MODE" in test|start) ;; *) echo "usage: $0 test|start" >&2; exit 2 ;; esac

ROOT=$(cd "$(dirname "$0")/.." && pwd)
RUN=$ROOT/.run
DB_PORT=3307
FCGI_PORT=9123
HTTP_PORT=8080
DEVICE_PORTS="6005 5050 6060"   # print server (PrintPortServer), KDS, queue display
mkdir -p "$RUN"

# --- what the machine needs
if ! command -v mono >/dev/null || ! command -v fastcgi-mono-server4 >/dev/null \
   || ! command -v nginx >/dev/null || ! command -v mariadbd >/dev/null; then
  apt-get update -q
  DEBIAN_FRONTEND=noninteractive apt-get install -y -q mono-complete mono-fastcgi-server4 nginx-light mariadb-server
fi

PIDS=()
stop_all() {
  for pid in "${PIDS[@]}"; do kill "$pid" 2>/dev/null || true; done
  wait 2>/dev/null || true
}
trap stop_all EXIT

# --- database: MariaDB with its own data directory on 127.0.0.1:3307
cat > "$RUN/my.cnf" <<EOF
[mysqld]
datadir=$RUN/mysql
port=$DB_PORT
bind-address=127.0.0.1
socket=$RUN/mysqld.sock
pid-file=$RUN/mysqld.pid
log-error=$RUN/mysqld.err
lower_case_table_names=1
skip-name-resolve
EOF
if [ ! -d "$RUN/mysql/mysql" ]; then
  mariadb-install-db --defaults-file="$RUN/my.cnf" --user=root --auth-root-authentication-method=socket >/dev/null
fi
mariadbd --defaults-file="$RUN/my.cnf" --user=root &
PIDS+=($!)
for _ in $(seq 60); do mariadb-admin --socket="$RUN/mysqld.sock" ping >/dev/null 2>&1 && break; sleep 1; done
SQL="mariadb --socket=$RUN/mysqld.sock -uroot"
if [ "$MODE" = test ] || ! $SQL -e "USE mpos" 2>/dev/null; then
  $SQL -e "DROP DATABASE IF EXISTS mpos; CREATE DATABASE mpos CHARACTER SET utf8mb4;
    CREATE USER IF NOT EXISTS 'mpos'@'127.0.0.1' IDENTIFIED BY 'mpos';
    CREATE USER IF NOT EXISTS 'mpos'@'localhost' IDENTIFIED BY 'mpos';
    GRANT ALL ON mpos.* TO 'mpos'@'127.0.0.1'; GRANT ALL ON mpos.* TO 'mpos'@'localhost';"
  $SQL mpos < "$ROOT/db/schema.sql"
  # the register database, which the service opens with the user (root) and password that Web.config names (RegisterDBUser, RegisterDBPassword)
  $SQL -e "DROP DATABASE IF EXISTS promiseregister; CREATE DATABASE promiseregister CHARACTER SET utf8mb4;
    CREATE USER IF NOT EXISTS 'root'@'127.0.0.1' IDENTIFIED BY 'YOUR_DB_PASSWORD';
    GRANT ALL ON promiseregister.* TO 'root'@'127.0.0.1';
    GRANT ALL ON promiseregister.* TO 'mpos'@'127.0.0.1'; GRANT ALL ON promiseregister.* TO 'mpos'@'localhost';"
  $SQL promiseregister < "$ROOT/db/register.sql"
fi

# --- the service: bin/ beside WebService_mPOS.asmx and Web.config
dotnet build "$ROOT/WebService_mPOS.csproj" -nologo -v q

# --- the shop's devices (stubs/DeviceStandIn.cs)
mcs -nologo -out:"$RUN/DeviceStandIn.exe" "$ROOT/stubs/DeviceStandIn.cs"
: > "$RUN/devices.log"
mono "$RUN/DeviceStandIn.exe" "$RUN/devices.log" $DEVICE_PORTS &
PIDS+=($!)

# --- host: fastcgi-mono-server4 behind nginx
(cd / && MONO_IOMAP=all exec fastcgi-mono-server4 --applications=/:"$ROOT" --socket=tcp:127.0.0.1:$FCGI_PORT \
   --logfile="$RUN/fastcgi.log" --loglevels=Standard) &
PIDS+=($!)
cat > "$RUN/nginx.conf" <<EOF
daemon off;
pid $RUN/nginx.pid;
error_log $RUN/nginx.err;
events { worker_connections 64; }
http {
  access_log off;
  client_body_temp_path $RUN/nginx-body;
  fastcgi_temp_path $RUN/nginx-fastcgi;
  server {
    listen 127.0.0.1:$HTTP_PORT;
    root $ROOT;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
      fastcgi_pass 127.0.0.1:$FCGI_PORT;
    }
  }
}
EOF
nginx -c "$RUN/nginx.conf" -p "$RUN" &
PIDS+=($!)

URL=http://127.0.0.1:$HTTP_PORT/WebService_mPOS.asmx
for _ in $(seq 120); do
  curl -sf -X POST "$URL/WS_JSON_GetVersionInfo" -d '' >/dev/null 2>&1 && break; sleep 1
done
curl -sf -X POST "$URL/WS_JSON_GetVersionInfo" -d '' >/dev/null

export MPOS_URL=$URL
export MPOS_DB="Server=127.0.0.1;Port=$DB_PORT;Database=mpos;Uid=mpos;Pwd=mpos"
export MPOS_DEVICE_LOG=$RUN/devices.log
export MPOS_SITE=$ROOT
if [ "$MODE" = test ]; then
  set +e
  dotnet test "$ROOT/tests/WebService_mPOS.Tests.csproj" -nologo | tee "$RUN/test.log"
  status=${PIPESTATUS[0]}
  set -e
  sed -nE 's/.*Failed: +([0-9]+), Passed: +([0-9]+).*/\2 passed, \1 failed/p' "$RUN/test.log"
  exit $status
else
  echo "WebService_mPOS serves $URL (device messages: $RUN/devices.log); Ctrl-C stops it"
  wait
fi
