#!/usr/bin/env bash
# Builds the solution and runs every test against the local MariaDB on 127.0.0.1:3306, starting it
# when it is not running and loading schema.sql into the program's database (election) and a fresh
# test database (election_test). Run it as root on a machine with the README's packages.
set -e
cd "$(dirname "$0")/.."

if ! mysqladmin ping --silent 2>/dev/null; then
  service mariadb start
fi

mysql -uroot <<'SQL'
CREATE DATABASE IF NOT EXISTS election;
DROP DATABASE IF EXISTS election_test;
CREATE DATABASE election_test;
CREATE USER IF NOT EXISTS 'election'@'localhost' IDENTIFIED BY 'election';
CREATE USER IF NOT EXISTS 'election'@'127.0.0.1' IDENTIFIED BY 'election';
GRANT ALL ON election.* TO 'election'@'localhost', 'election'@'127.0.0.1';
GRANT ALL ON election_test.* TO 'election'@'localhost', 'election'@'127.0.0.1';
SQL
mysql -uroot election < schema.sql
mysql -uroot election_test < schema.sql

dotnet build Election.slnx
xvfb-run -a dotnet test Election.slnx --no-build
