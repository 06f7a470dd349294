#!/usr/bin/env bash
# Stand-in for TEO's SQL Server: starts the local PostgreSQL (installing it where it is missing), creates the
# role and database that TEO/App.config names, once, and loads the server schema TEO/TEO.sql.
# Safe to run again. Needs root.
set -e
cd "$(dirname "$0")/.."
if ! command -v pg_ctlcluster >/dev/null; then
    apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql
fi
service postgresql start >/dev/null
admin() { runuser -u postgres -- psql -v ON_ERROR_STOP=1 -qtA "$@"; }
until admin -c "SELECT 1" >/dev/null 2>&1; do sleep 1; done
[ "$(admin -c "SELECT 1 FROM pg_roles WHERE rolname='teo'")" = 1 ] || admin -c "CREATE ROLE teo LOGIN PASSWORD 'teo'"
[ "$(admin -c "SELECT 1 FROM pg_database WHERE datname='teo'")" = 1 ] || admin -c "CREATE DATABASE teo OWNER teo"
PGPASSWORD=teo PGOPTIONS="-c client_min_messages=warning" psql -h 127.0.0.1 -U teo -d teo -v ON_ERROR_STOP=1 -q -f TEO/TEO.sql
