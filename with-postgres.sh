#!/usr/bin/env bash
# with-postgres.sh COMMAND...: runs COMMAND with a throwaway PostgreSQL 15 server on 127.0.0.1, whose Npgsql
# connection string is in POSTGRES_CONNECTION; then stops the server, removes its folder and exits as COMMAND did.
set -e
export PATH="$PATH:/usr/lib/postgresql/15/bin"
as=()
dir=$(mktemp -d)
if [ "$(id -u)" = 0 ]; then
    as=(runuser -u postgres -- env -C /)
    chown postgres "$dir"
fi
trap '"${as[@]}" pg_ctl -D "$dir/data" -m fast stop >/dev/null 2>&1 || true; rm -rf "$dir"' EXIT
port=$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
"${as[@]}" initdb -D "$dir/data" -U postgres -A trust >/dev/null
"${as[@]}" pg_ctl -D "$dir/data" -l "$dir/log" -w -o "-c listen_addresses=127.0.0.1 -p $port -k $dir" start >/dev/null
export POSTGRES_CONNECTION="Host=127.0.0.1;Port=$port;Username=postgres;Database=postgres"
"$@"
