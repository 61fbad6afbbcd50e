#!/usr/bin/env bash
# Installs what the build and the runs need (Debian packages), starts PostgreSQL with the project's
# database, the stand-ins of stubs/ and the mail server, builds, and starts the web part. Run as root.
set -euo pipefail
cd "$(dirname "$0")"
apt-get update -qq
DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete libgdiplus postgresql python3-cryptography \
    python3-aiosmtpd nginx mono-fastcgi-server4 >/dev/null

# PostgreSQL, with a fresh database from the schema and the sample data.
pg_ctlcluster "$(ls /usr/lib/postgresql | sort -n | tail -1)" main start 2>/dev/null || true
until pg_isready -q -h 127.0.0.1; do sleep 1; done
su postgres -c "psql -q" <<SQL
DROP DATABASE IF EXISTS einvoice;
DO \$\$ BEGIN CREATE ROLE einvoice LOGIN SUPERUSER PASSWORD 'einvoice'; EXCEPTION WHEN duplicate_object THEN NULL; END \$\$;
CREATE DATABASE einvoice OWNER einvoice;
SQL
export PGPASSWORD=einvoice
psql -q -h 127.0.0.1 -U einvoice einvoice -v ON_ERROR_STOP=1 -f database/schema.sql -f database/sample-data.sql

# The stand-ins and the mail server (restarted, so each starts from its own data).
mkdir -p /tmp/einvoice
cp stubs/mingle/records.xml /tmp/einvoice/mingle-records.xml
pkill -f "stubs/(gst-portal|mingle|asn-portal)/" || true
pkill -f "aiosmtpd -n -l 127.0.0.1:2525" || true
nohup /usr/bin/python3 stubs/gst-portal/portal.py 8081 >/tmp/einvoice/portal.log 2>&1 &
nohup /usr/bin/python3 stubs/mingle/mingle.py /tmp/einvoice/mingle-records.xml 8082 >/tmp/einvoice/mingle.log 2>&1 &
nohup /usr/bin/python3 stubs/asn-portal/asn.py 8083 >/tmp/einvoice/asn.log 2>&1 &
nohup /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:2525 >/tmp/einvoice/mail.log 2>&1 &

dotnet build EInvoice.sln -v q -nologo
bash EInvoice/start.sh
