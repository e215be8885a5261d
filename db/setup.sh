#!/usr/bin/env bash
# Makes the MariaDB database of the Handover program ready on this machine (see README).
# Idempotent: installs mariadb-server if missing, starts mariadbd unless it runs,
# creates the database and its user, loads schema.sql and seed.sql.
# With --fresh (the tests' run) the database is dropped first, so that no rows of earlier runs are left.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
DB_NAME=${HANDOVER_DB_NAME:-handover}
DB_USER=${HANDOVER_DB_USER:-handover}
DB_PASS=${HANDOVER_DB_PASSWORD:-handover}
SOCK=/run/mysqld/mysqld.sock

if ! command -v mariadbd >/dev/null 2>&1; then
  export DEBIAN_FRONTEND=noninteractive
  apt-get update -qq
  apt-get install -y -qq mariadb-server >/dev/null
fi

if ! mariadb-admin --socket="$SOCK" ping >/dev/null 2>&1; then
  mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld 2>/dev/null || true
  if [ ! -d /var/lib/mysql/mysql ]; then
    mariadb-install-db --user=mysql --datadir=/var/lib/mysql >/dev/null
  fi
  # SQL Server names were case-blind: so are these
  (mariadbd --user=mysql --datadir=/var/lib/mysql --socket="$SOCK" --port=3306 \
     --bind-address=127.0.0.1 --lower-case-table-names=1 >/tmp/mariadbd.log 2>&1 &)
  for _ in $(seq 1 60); do
    mariadb-admin --socket="$SOCK" ping >/dev/null 2>&1 && break
    sleep 1
  done
fi

if [ "${1:-}" = "--fresh" ]; then
  mariadb --socket="$SOCK" -u root -e "DROP DATABASE IF EXISTS \`$DB_NAME\`;"
fi
mariadb --socket="$SOCK" -u root <<SQL
CREATE DATABASE IF NOT EXISTS \`$DB_NAME\`;
CREATE USER IF NOT EXISTS '$DB_USER'@'localhost' IDENTIFIED BY '$DB_PASS';
CREATE USER IF NOT EXISTS '$DB_USER'@'127.0.0.1' IDENTIFIED BY '$DB_PASS';
GRANT ALL PRIVILEGES ON \`$DB_NAME\`.* TO '$DB_USER'@'localhost';
GRANT ALL PRIVILEGES ON \`$DB_NAME\`.* TO '$DB_USER'@'127.0.0.1';
FLUSH PRIVILEGES;
SQL
mariadb --socket="$SOCK" -u root "$DB_NAME" < "$here/schema.sql"
mariadb --socket="$SOCK" -u root "$DB_NAME" < "$here/seed.sql"
echo "database $DB_NAME ready"
