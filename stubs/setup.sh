#!/usr/bin/env bash
# Host names and TLS for the server stand-in: a local CA and a certificate for zalvitra.example and
# event-files.example in .certs/ (git-ignored), .certs/bundle.pem with the system's CAs and that CA (for
# SSL_CERT_FILE), and both names mapped to 127.0.0.1 in /etc/hosts. Run as root; a second run changes nothing.
set -e
cd "$(dirname "$0")/.."
mkdir -p .certs
cd .certs
if [ ! -f bundle.pem ]; then
  command -v openssl >/dev/null || { apt-get update && apt-get install -y openssl ca-certificates; }
  openssl req -x509 -newkey rsa:2048 -nodes -keyout ca.key -out ca.pem -days 3650 -subj "/CN=Zalvitra local CA" 2>/dev/null
  openssl req -newkey rsa:2048 -nodes -keyout server.key -out server.csr -subj "/CN=zalvitra.example" 2>/dev/null
  echo "subjectAltName=DNS:zalvitra.example,DNS:event-files.example" > san.cnf
  openssl x509 -req -in server.csr -CA ca.pem -CAkey ca.key -CAcreateserial -out server.pem -days 3650 -extfile san.cnf 2>/dev/null
  cat /etc/ssl/certs/ca-certificates.crt ca.pem > bundle.pem 2>/dev/null || cp ca.pem bundle.pem
fi
for host in zalvitra.example event-files.example; do
  grep -q "[[:space:]]$host\$" /etc/hosts || echo "127.0.0.1 $host" >> /etc/hosts
done
