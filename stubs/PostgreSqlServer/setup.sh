#!/bin/bash
# Stands in for the data server's SQL Server database: starts PostgreSQL (Debian's cluster) on 127.0.0.1:5432
# if none answers there and creates the database jaltalia (user jaltalia, password jaltalia) with setup.sql.
set -e
cd "$(dirname "$0")"
bin=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -1)
ver=$(basename "$(dirname "$bin")")
if ! "$bin/pg_isready" -q -h 127.0.0.1 -p 5432; then
  pg_lsclusters -h | grep -q "^$ver \+main " || pg_createcluster "$ver" main >/dev/null
  pg_ctlcluster "$ver" main start
  for i in $(seq 30); do "$bin/pg_isready" -q -h 127.0.0.1 -p 5432 && break; sleep 1; done
fi
su_psql() { su postgres -c "psql -p 5432 -v ON_ERROR_STOP=1 -qAt -c \"$1\""; }
[ "$(su_psql "select 1 from pg_roles where rolname = 'jaltalia'")" = 1 ] || su_psql "create role jaltalia login password 'jaltalia'"
[ "$(su_psql "select 1 from pg_database where datname = 'jaltalia'")" = 1 ] || su_psql "create database jaltalia owner jaltalia"
PGPASSWORD=jaltalia PGOPTIONS="-c client_min_messages=warning" psql -h 127.0.0.1 -p 5432 -U jaltalia -d jaltalia -v ON_ERROR_STOP=1 -q -f setup.sql
