#!/bin/sh
# Makes the certificate HMS (001) presents on its TLS gateway listener (MultiSegmentGatewayPort) and to the
# EPLEX Server: a self-signed certificate for 127.0.0.1 with its private key, as PKCS#12 in
# certs/127.0.0.1.pfx (no password), plus certs/127.0.0.1.crt (public part) for peers that want to trust it.
# certs/ is git-ignored: no key is ever committed. Under Mono, SecureTcpServer loads <bin>/certs/<subject>.pfx
# (the build copies certs/*.pfx there), because Mono's certificate store yields no private keys.
# Mono's TLS cannot read OpenSSL 3's default PKCS#12 encryption, hence the SHA1/3DES options.
set -e
cd "$(dirname "$0")/.."
mkdir -p certs
SUBJECT="${1:-127.0.0.1}"
openssl req -x509 -newkey rsa:2048 -nodes -days 825 -sha256 \
  -subj "/CN=$SUBJECT" -addext "subjectAltName=IP:$SUBJECT" \
  -addext "extendedKeyUsage=serverAuth,clientAuth" \
  -keyout "certs/$SUBJECT.key" -out "certs/$SUBJECT.crt" 2>/dev/null
openssl pkcs12 -export -in "certs/$SUBJECT.crt" -inkey "certs/$SUBJECT.key" -out "certs/$SUBJECT.pfx" \
  -passout pass: -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1
rm -f "certs/$SUBJECT.key"
echo "certs/$SUBJECT.pfx"
