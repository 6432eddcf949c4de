#!/usr/bin/env bash
# Stand-in for the publisher's catalogue server: signs www/catalog.json with the stand-in key
# catalog-key.pem and serves www/ on 127.0.0.1:8000.
set -e
cd "$(dirname "$0")"
openssl dgst -sha256 -sign catalog-key.pem -out www/catalog.json.sig www/catalog.json
exec python3 -m http.server 8000 --bind 127.0.0.1 --directory www
