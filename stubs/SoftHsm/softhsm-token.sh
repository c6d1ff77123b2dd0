#!/bin/bash
# Stand-in for the GOST token devices (JaCarta, Rutoken) and their PKCS#11 libraries jcPKCS11.dll and
# rtPKCS11ECP.dll, which this machine lacks: a SoftHSM2 token holding an RSA key pair and its self-signed
# certificate under one CKA_ID, and links of the two library names to libsofthsm2.so. SoftHSM has no GOST
# mechanism, so the token refuses CKM_GOSTR3410 signing.
# Usage: softhsm-token.sh FOLDER [PIN]   (PIN defaults to 12345678; a token made before in FOLDER is replaced)
# It prints the environment the program needs: eval "$(bash softhsm-token.sh FOLDER)".
set -euo pipefail
dir=$(mkdir -p "$1" && cd "$1" && pwd)
pin=${2:-12345678}
lib=/usr/lib/softhsm/libsofthsm2.so
id=a1b2c3d4
rm -rf "$dir/tokens" "$dir/lib"
mkdir -p "$dir/tokens" "$dir/lib"
printf 'directories.tokendir = %s/tokens\nobjectstore.backend = file\nlog.level = ERROR\n' "$dir" > "$dir/softhsm2.conf"
export SOFTHSM2_CONF="$dir/softhsm2.conf"

softhsm2-util --init-token --free --label CryptoClient --so-pin 87654321 --pin "$pin" >&2
openssl req -x509 -newkey rsa:2048 -nodes -days 365 -subj "/CN=SoftHSM Token Signer/O=CryptoClient" \
  -keyout "$dir/key.pem" -outform DER -out "$dir/certificate.cer" 2>/dev/null
softhsm2-util --import "$dir/key.pem" --token CryptoClient --label "Token Signer" --id $id --pin "$pin" >&2
rm "$dir/key.pem"
pkcs11-tool --module "$lib" --token-label CryptoClient --login --pin "$pin" \
  --write-object "$dir/certificate.cer" --type cert --id $id --label "Token Signer" >&2

# The program opens the libraries by bare name, which dlopen looks up on LD_LIBRARY_PATH.
ln -s "$lib" "$dir/lib/jcPKCS11.dll"
ln -s "$lib" "$dir/lib/rtPKCS11ECP.dll"
echo "export SOFTHSM2_CONF='$SOFTHSM2_CONF' LD_LIBRARY_PATH='$dir/lib'"
