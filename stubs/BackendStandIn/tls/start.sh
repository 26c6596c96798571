#!/usr/bin/env bash
# Stand-in for the https servers: makes, in folder $1, a CA and a server certificate for the https
# hosts the product names, valid for this run only, and trusts the CA for the caller's Mono alone
# (cert-sync --user into $XDG_CONFIG_HOME, which the caller points into a folder of the run).
# Prints the server certificate's PKCS#12 file (no password), for LANTAVO_TLS_PFX. No key is committed.
set -euo pipefail
dir="$1"
: "${XDG_CONFIG_HOME:?set XDG_CONFIG_HOME to a folder of this run first}"
cd "$dir"
domains="cloud-cn.example cloud-global.example vendor-tw.example vendor-cn.example vendor.example vendorcloud.example
  partner-bot.example partner-design.example knowledge-portal.example zentelix.com zentelixcloud.com.cn"
hosts="api.ipify.org portal.example img.example eservice.example downloads.example cloud-service.example es-download-cn.example"
san=""
for d in $domains; do san="$san,DNS:*.$d"; done
for h in $hosts; do san="$san,DNS:$h"; done
openssl req -x509 -newkey rsa:2048 -nodes -days 7 -subj "/CN=BackendStandIn test CA" \
  -addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,keyCertSign,cRLSign" \
  -keyout ca.key -out ca.crt 2>/dev/null
openssl req -newkey rsa:2048 -nodes -subj "/CN=BackendStandIn" -keyout server.key -out server.csr 2>/dev/null
printf 'subjectAltName=%s\nextendedKeyUsage=serverAuth\nbasicConstraints=CA:FALSE\n' "${san#,}" > server.ext
openssl x509 -req -days 7 -in server.csr -CA ca.crt -CAkey ca.key -CAcreateserial -extfile server.ext -out server.crt 2>/dev/null
# Mono's X509Certificate2 can't read OpenSSL 3's default PKCS#12 encryption.
openssl pkcs12 -export -in server.crt -inkey server.key -passout pass: \
  -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1 -out server.pfx
cert-sync --quiet --user ca.crt >/dev/null
echo "$dir/server.pfx"
