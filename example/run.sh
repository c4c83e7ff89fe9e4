#!/usr/bin/env bash
# Starts the image search stand-in and Debian's FTP server on 127.0.0.1, runs the example, ends both.
set -eu
cd "$(dirname "$0")/.."
dotnet build -v q -nologo
folder=$(mktemp -d)
mono stubs/GoogleImageSearch/bin/Debug/net48/GoogleImageSearch.exe 8089 >/dev/null &
search=$!
/usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p 2121 -w -u example -P example -d "$folder" 2>/dev/null &
ftp=$!
trap 'kill $search $ftp' EXIT
sleep 2
mono example/bin/Debug/net48/Example.exe "$@"
