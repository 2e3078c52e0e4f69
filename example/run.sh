#!/usr/bin/env bash
# Builds the example site and serves it on 127.0.0.1:$PORT (default 8080) with nginx, passing to
# fastcgi-mono-server4 on 127.0.0.1:$PORT+1; stops both when it ends.
set -eu
cd "$(dirname "$0")"
PORT=${PORT:-8080}
dotnet build Example.csproj -nologo -v q
mkdir -p tmp
sed -e "s/@PORT@/$PORT/; s/@FCGI_PORT@/$((PORT + 1))/; s#@ROOT@#$PWD#" nginx.conf > tmp/nginx.conf
fastcgi-mono-server4 /applications=/:"$PWD" /socket=tcp:127.0.0.1:$((PORT + 1)) & fcgi=$!
nginx -p "$PWD/tmp" -c "$PWD/tmp/nginx.conf" -g "daemon off;" & web=$!
trap 'kill $fcgi $web 2>/dev/null' EXIT
trap 'exit 0' TERM INT
echo "Serving http://127.0.0.1:$PORT/"
wait
