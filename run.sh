#!/usr/bin/env bash
# Builds the site and serves it at http://127.0.0.1:8080/ until stopped (all on loopback).
set -e
cd "$(dirname "$0")"
dotnet build TestEzAPI.slnx
mkdir -p src/App_Data .nginx
trap 'kill $(jobs -p) 2>/dev/null' EXIT
dotnet stubs/OrderApi/bin/OrderApi.dll --urls=http://127.0.0.1:8090 --CustID=YOUR_CUST_ID --CustPW=YOUR_CUST_PASSWORD &
http_proxy=http://127.0.0.1:8090 fastcgi-mono-server4 /applications=/:"$PWD/src/" /socket=tcp:127.0.0.1:9000 &
nginx -p "$PWD/" -c "$PWD/nginx.conf" -e stderr -g 'daemon off;' &
wait
