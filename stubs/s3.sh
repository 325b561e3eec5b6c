#!/usr/bin/env bash
# Stand-in for Amazon S3: moto_server over HTTPS on 127.0.0.1, with the worker's bucket and the
# Micros proxy bucket created. Its certificate (for 127.0.0.1, made once in /tmp) is added to Mono's
# machine trust store (as root), as a real S3's would be trusted.
# Usage: stubs/s3.sh [port] [bucket] [pid]  (defaults: 4566, scout-bucket).
# Prints the setting that points the programs at it; stop it with: kill "$(cat /tmp/s3-stub-<port>.pid)"
# or give the pid of a process whose end stops it.
set -e
PORT=${1:-4566}
BUCKET=${2:-scout-bucket}
CERT=/tmp/s3-stub-cert.pem KEY=/tmp/s3-stub-key.pem
[ -f "$CERT" ] || openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=127.0.0.1 \
  -addext subjectAltName=IP:127.0.0.1 -addext basicConstraints=critical,CA:TRUE -keyout "$KEY" -out "$CERT" 2> /dev/null
cert-sync "$CERT" > /dev/null
moto_server -H 127.0.0.1 -p "$PORT" -c "$CERT" -k "$KEY" > "/tmp/s3-stub-$PORT.log" 2>&1 &
echo $! > "/tmp/s3-stub-$PORT.pid"
for i in $(seq 100); do curl -sk "https://127.0.0.1:$PORT/" > /dev/null && break; sleep 0.2; done
for b in "$BUCKET" proxy-bucket.example; do curl -sk -X PUT "https://127.0.0.1:$PORT/$b" > /dev/null; done
if [ -n "${3:-}" ]; then
  (while kill -0 "$3" 2> /dev/null; do sleep 2; done; kill "$(cat "/tmp/s3-stub-$PORT.pid")") > /dev/null 2>&1 &
fi
echo "export AWS_ENDPOINT_URL_S3=https://127.0.0.1:$PORT"
