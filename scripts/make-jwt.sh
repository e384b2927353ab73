#!/usr/bin/env bash
# Makes the certificates that MultiSegmentCommand's JWT check (006 ExtensionMethods.Validate) trusts, and prints a
# token for a role.
#   usage: scripts/make-jwt.sh ROLE [LIFETIME_SECONDS]      (a negative lifetime gives an expired token)
#   env:   JWT_ISSUER   (default CN=127.0.0.1: stsconfiguration's validissuers, CN={ExternalServiceIP})
#          JWT_AUDIENCE (default http://127.0.0.1:28080/MultiSegmentRESTLibrary: stsconfiguration's validaudiences)
#          CERT_DIR     (default <repo>/certs, git-ignored: keys stay there and are never committed)
# First run: an EC P-256 certificate authority and a signing certificate issued by it (openssl). The signing
# certificate goes to the machine's "My" store, where Validate looks for certificates of the CA that the token
# names; the CA goes to the machine's trusted roots, so that the store search with validOnly passes (under Mono:
# certmgr for the managed store and the hashed BTLS store that X509Certificate2.Verify uses).
# The token: ES256, with the CA's name in the x500distinguishedname claim, iss, aud, nbf, exp and the role claim.
set -euo pipefail
ROLE=${1:?usage: $0 ROLE [LIFETIME_SECONDS]}
LIFETIME=${2:-3600}
ISSUER=${JWT_ISSUER:-CN=127.0.0.1}
AUDIENCE=${JWT_AUDIENCE:-http://127.0.0.1:28080/MultiSegmentRESTLibrary}
DIR=${CERT_DIR:-$(cd "$(dirname "$0")/.." && pwd)/certs}
CA_NAME="CN=HMS Token Test CA"
mkdir -p "$DIR"

if [ ! -f "$DIR/jwt-signing.crt" ]; then
    openssl ecparam -name prime256v1 -genkey -noout -out "$DIR/jwt-ca.key"
    openssl req -x509 -new -key "$DIR/jwt-ca.key" -sha256 -days 3650 -subj "/$CA_NAME" \
        -addext "basicConstraints=critical,CA:true" -addext "keyUsage=critical,keyCertSign,cRLSign" -out "$DIR/jwt-ca.crt"
    openssl ecparam -name prime256v1 -genkey -noout -out "$DIR/jwt-signing.key"
    openssl req -new -key "$DIR/jwt-signing.key" -subj "/CN=HMS Token Signing" -out "$DIR/jwt-signing.csr"
    printf 'basicConstraints=CA:false\nkeyUsage=critical,digitalSignature\n' > "$DIR/jwt-signing.ext"
    openssl x509 -req -in "$DIR/jwt-signing.csr" -CA "$DIR/jwt-ca.crt" -CAkey "$DIR/jwt-ca.key" -CAcreateserial \
        -days 825 -sha256 -extfile "$DIR/jwt-signing.ext" -out "$DIR/jwt-signing.crt" 2>/dev/null
    chmod 600 "$DIR"/*.key
fi

# Install (idempotent) into Mono's machine stores.
if command -v certmgr >/dev/null 2>&1; then
    certmgr -add -c -m My "$DIR/jwt-signing.crt" >/dev/null
    certmgr -add -c -m Trust "$DIR/jwt-ca.crt" >/dev/null
    BTLS_TRUST=/usr/share/.mono/new-certs/Trust
    mkdir -p "$BTLS_TRUST"
    openssl x509 -in "$DIR/jwt-ca.crt" -out "$BTLS_TRUST/$(openssl x509 -in "$DIR/jwt-ca.crt" -noout -hash).0"
fi

b64url() { openssl base64 -A | tr '+/' '-_' | tr -d '='; }
json_escape() { printf '%s' "$1" | sed 's/\\/\\\\/g; s/"/\\"/g'; }
NOW=$(date +%s)
if [ "$LIFETIME" -lt 0 ]; then NBF=$((NOW + LIFETIME - 600)); else NBF=$NOW; fi
EXP=$((NOW + LIFETIME))
HEADER=$(printf '{"alg":"ES256","typ":"JWT"}' | b64url)
PAYLOAD=$(printf '{"http://schemas.xmlsoap.org/ws/2005/05/identity/claims/x500distinguishedname":"%s","iss":"%s","aud":"%s","nbf":%d,"exp":%d,"role":"%s"}' \
    "$(json_escape "$CA_NAME")" "$(json_escape "$ISSUER")" "$(json_escape "$AUDIENCE")" "$NBF" "$EXP" "$(json_escape "$ROLE")" | b64url)

# ES256 wants r||s (32 bytes each); openssl gives a DER ECDSA-Sig-Value.
SIG_DER=$(mktemp); trap 'rm -f "$SIG_DER"' EXIT
printf '%s.%s' "$HEADER" "$PAYLOAD" | openssl dgst -sha256 -sign "$DIR/jwt-signing.key" -out "$SIG_DER"
SIG_HEX=$(openssl asn1parse -inform DER -in "$SIG_DER" \
    | awk -F: '/INTEGER/ {v=$NF; while (length(v) > 64 && substr(v,1,2) == "00") v = substr(v,3); while (length(v) < 64) v = "0" v; printf "%s", v}')
SIG=$(printf '%s' "$SIG_HEX" | perl -ne 'print pack("H*", $_)' | b64url)
printf '%s.%s.%s\n' "$HEADER" "$PAYLOAD" "$SIG"
