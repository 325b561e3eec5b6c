#!/usr/bin/env bash
# Builds the stand-in for the Access ODBC driver (stubs/best-odbc.c) and registers it with unixODBC
# under the name the BEST helpers ask for. Needs gcc, unixodbc-dev and odbcinst; run as root.
set -e
NAME='Microsoft Access Driver (*.mdb)'
LIB=/usr/local/lib/libbest-odbc.so
gcc -shared -fPIC -O2 -o "$LIB" "$(dirname "$0")/best-odbc.c"
odbcinst -q -d -n "$NAME" > /dev/null 2>&1 ||
  printf '[%s]\nDescription=Stand-in reading BEST day files as text\nDriver=%s\n' "$NAME" "$LIB" | odbcinst -i -d -r > /dev/null
