# Starts MariaDB on 127.0.0.1 and creates the test database and user that the tests read
# (ENTERPRISE_DB_* variables, defaults below). Sourced by .ci/run; usable by hand:
#   . .ci/mariadb.sh && start_mariadb
: "${ENTERPRISE_DB_PORT:=3306}" "${ENTERPRISE_DB_NAME:=enterprise_test}"
: "${ENTERPRISE_DB_USER:=enterprise}" "${ENTERPRISE_DB_PWD:=enterprise}"
export ENTERPRISE_DB_PORT ENTERPRISE_DB_NAME ENTERPRISE_DB_USER ENTERPRISE_DB_PWD
MARIADB_STARTED=""

start_mariadb() {
  if ! mysqladmin --protocol=socket -uroot ping >/dev/null 2>&1; then
    mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld 2>/dev/null || true
    (mysqld_safe --bind-address=127.0.0.1 --port="$ENTERPRISE_DB_PORT" >/tmp/mariadb-ci.log 2>&1 &)
    MARIADB_STARTED=1
    for i in $(seq 1 60); do
      mysqladmin --protocol=socket -uroot ping >/dev/null 2>&1 && break
      sleep 1
    done
  fi
  mysql --protocol=socket -uroot <<SQL
CREATE DATABASE IF NOT EXISTS \`$ENTERPRISE_DB_NAME\` CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS '$ENTERPRISE_DB_USER'@'127.0.0.1' IDENTIFIED BY '$ENTERPRISE_DB_PWD';
CREATE USER IF NOT EXISTS '$ENTERPRISE_DB_USER'@'localhost' IDENTIFIED BY '$ENTERPRISE_DB_PWD';
GRANT ALL ON \`$ENTERPRISE_DB_NAME\`.* TO '$ENTERPRISE_DB_USER'@'127.0.0.1';
GRANT ALL ON \`$ENTERPRISE_DB_NAME\`.* TO '$ENTERPRISE_DB_USER'@'localhost';
FLUSH PRIVILEGES;
SQL
}

stop_mariadb() {
  if [ -n "$MARIADB_STARTED" ]; then mysqladmin --protocol=socket -uroot shutdown >/dev/null 2>&1 || true; fi
}
