#!/usr/bin/env bash
# Prepares this machine for the tests: Debian packages, PostgreSQL 15 with the role and database
# "backend", the ODBC driver "PostgreSQL Unicode" and Mono's mapping of odbc32 to unixODBC.
# Safe to run twice. The tests connect with $BACKEND_ODBC (see README.md).
set -euo pipefail
# No grep -q after a pipe here: it may stop reading early, and pipefail then fails the check.
export DEBIAN_FRONTEND=noninteractive

packages="mono-complete xvfb xauth unixodbc odbc-postgresql postgresql"
missing=""
for p in $packages; do
  dpkg-query -W -f='${Status}' "$p" 2>/dev/null | grep "install ok installed" >/dev/null || missing="$missing $p"
done
if [ -n "$missing" ]; then
  echo "setup: installing$missing"
  apt-get update -q
  apt-get install -y -q --no-install-recommends $missing </dev/null
fi

# PostgreSQL 15: make the cluster if the package did not, then start it.
pg_lsclusters -h | grep '^15 *main ' >/dev/null || pg_createcluster 15 main
pg_lsclusters -h | grep '^15 *main .*online' >/dev/null || pg_ctlcluster 15 main start
for i in $(seq 1 30); do
  runuser -u postgres -- pg_isready -q -h localhost -p 5432 && break
  sleep 1
done
runuser -u postgres -- pg_isready -h localhost -p 5432

psql_admin() { (cd / && runuser -u postgres -- psql -v ON_ERROR_STOP=1 -qtAc "$1"); }
[ "$(psql_admin "SELECT 1 FROM pg_roles WHERE rolname = 'backend'")" = 1 ] \
  || psql_admin "CREATE ROLE backend LOGIN PASSWORD 'backend'"
[ "$(psql_admin "SELECT 1 FROM pg_database WHERE datname = 'backend'")" = 1 ] \
  || psql_admin "CREATE DATABASE backend OWNER backend"

# ODBC driver: Debian's odbc-postgresql registers it; register it from its template if not.
if ! odbcinst -q -d -n "PostgreSQL Unicode" >/dev/null 2>&1; then
  odbcinst -i -d -f /usr/share/psqlodbc/odbcinst.ini.template
fi
odbcinst -q -d -n "PostgreSQL Unicode" >/dev/null
# The driver template logs every connection to /tmp; the tests need no logs.
sed -i "s/^CommLog=1/CommLog=0/" /etc/odbcinst.ini

# Mono's System.Data.Odbc calls odbc32.dll; /etc/mono/config maps it to unixODBC's libodbc.so.2.
if ! grep -q 'dll="i:odbc32.dll"' /etc/mono/config; then
  sed -i 's|</configuration>|\t<dllmap dll="i:odbc32.dll" target="libodbc.so.2" os="!windows"/>\n</configuration>|' /etc/mono/config
fi
ldconfig -p | grep 'libodbc\.so\.2 ' >/dev/null || { echo "setup: libodbc.so.2 not found"; exit 1; }
echo "setup: ready"
