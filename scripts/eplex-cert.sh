#!/usr/bin/env bash
# Makes the TLS certificates of the EPLEX Server (002) with openssl, under the git-ignored certs/eplex/:
#   ca.crt/ca.key            a local CA
#   server.crt/server.pfx    the server certificate of HMS_Listener, subject CN = its listen IP
#                            (HMSListenIP, default 127.0.0.1), issued by that CA
#   hms-client.pfx           a client certificate for the HMS side (HMS_Listener requires one)
# and puts the server certificate with its private key where HMS_Listener looks under Mono: the
# LocalMachine store "My" (certmgr -m), with the CA in LocalMachine "Trust" so that its chain check
# passes offline. Nothing here is committed. Usage: scripts/eplex-cert.sh [listen-ip]
set -euo pipefail
cd "$(dirname "$0")/.."

IP="${1:-127.0.0.1}"
DIR=certs/eplex
PASS=eplex   # protects the PFX files only on their way into the store (and for the test client)
mkdir -p "$DIR"

if [ ! -f "$DIR/server-$IP.pfx" ]; then
    if [ ! -f "$DIR/ca.crt" ]; then
        openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=EPLEX Server Local CA" \
            -addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,keyCertSign,cRLSign" \
            -keyout "$DIR/ca.key" -out "$DIR/ca.crt" 2>/dev/null
    fi
    issue() {  # name subject extensions
        openssl req -newkey rsa:2048 -nodes -subj "$2" -keyout "$DIR/$1.key" -out "$DIR/$1.csr" 2>/dev/null
        openssl x509 -req -in "$DIR/$1.csr" -CA "$DIR/ca.crt" -CAkey "$DIR/ca.key" -CAcreateserial -days 825 \
            -extfile <(printf '%s\n' "$3") -out "$DIR/$1.crt" 2>/dev/null
        # Mono cannot read OpenSSL 3's default PFX encryption: SHA1/3DES
        openssl pkcs12 -export -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1 -passout "pass:$PASS" \
            -inkey "$DIR/$1.key" -in "$DIR/$1.crt" -out "$DIR/$1.pfx"
        rm -f "$DIR/$1.csr"
    }
    issue "server-$IP" "/CN=$IP" "subjectAltName=IP:$IP
extendedKeyUsage=serverAuth
keyUsage=critical,digitalSignature,keyEncipherment"
    issue hms-client "/CN=HMS" "extendedKeyUsage=clientAuth
keyUsage=critical,digitalSignature,keyEncipherment"
    chmod 600 "$DIR"/*.key "$DIR"/*.pfx
fi

# Mono's machine stores (certmgr -m); on Windows import server-$IP.pfx into LocalMachine\My, and ca.crt and
# HMS's certs/$IP.crt into Trusted Root instead.
certmgr -add -c -m Trust "$DIR/ca.crt" >/dev/null
certmgr -add -c -m My "$DIR/server-$IP.crt" >/dev/null
certmgr -importKey -c -m -p "$PASS" My "$DIR/server-$IP.pfx" >/dev/null
# HMS's own certificate (scripts/make-certs.sh, run that first): in LocalMachine "Trust" the EPLEX Server
# names it among the issuers it accepts, without which Mono's TLS client in HMS sends no client certificate,
# and its chain check passes
if [ -f "certs/$IP.crt" ]; then certmgr -add -c -m Trust "certs/$IP.crt" >/dev/null; fi
echo "EPLEX Server certificate for $IP installed (Mono LocalMachine My); files in $DIR"
