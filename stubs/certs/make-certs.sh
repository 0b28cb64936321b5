#!/usr/bin/env bash
# Test certificates for the stand-ins (not real ones): a test CA, the TLS server certificate of
# stubs/Services for every host in hosts.txt, and the A1 test certificates of a test company
# (PKCS#12 with 3DES, which Mono reads; password "1234"). Run it again after adding a host:
# the CA is kept when it exists, so only the server certificate changes.
set -euo pipefail
cd "$(dirname "$0")"
[ -f ca.key ] || openssl req -x509 -newkey rsa:2048 -nodes -keyout ca.key -out ca.crt -days 7300 -subj "/O=NorroLix Test/CN=NorroLix Test CA" -addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,keyCertSign,cRLSign"
sans=$(grep -v '^\s*$' hosts.txt | sed 's/^/DNS:/' | paste -sd, -),IP:127.0.0.1
openssl req -newkey rsa:2048 -nodes -keyout server.key -out server.csr -subj "/CN=NorroLix Services stand-in"
openssl x509 -req -in server.csr -CA ca.crt -CAkey ca.key -set_serial 0x$(openssl rand -hex 8) -days 3650 -out server.crt \
  -extfile <(printf "subjectAltName=%s\nextendedKeyUsage=serverAuth\nbasicConstraints=CA:FALSE\n" "$sans")
openssl pkcs12 -export -in server.crt -inkey server.key -certfile ca.crt -out server.pfx -passout pass:1234 -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1
rm -f server.csr server.key
client() { # name days-from days-to serial cn
  openssl req -newkey rsa:2048 -nodes -keyout $1.key -out $1.csr -subj "/C=BR/O=ICP-Brasil/OU=Teste/CN=$5"
  d=$(mktemp -d); touch $d/index.txt; echo $4 > $d/serial
  printf "[ca]\ndefault_ca=t\n[t]\ndatabase=$d/index.txt\nserial=$d/serial\nnew_certs_dir=$d\ndefault_md=sha256\npolicy=p\nx509_extensions=e\n[p]\ncommonName=supplied\n[e]\nkeyUsage=critical,digitalSignature,nonRepudiation,keyEncipherment\nextendedKeyUsage=clientAuth,emailProtection\n" > $d/ca.cnf
  openssl ca -batch -config $d/ca.cnf -cert ca.crt -keyfile ca.key -startdate $2 -enddate $3 -preserveDN -notext -in $1.csr -out $1.crt
  rm -rf $d
  openssl pkcs12 -export -in $1.crt -inkey $1.key -out $1.pfx -name "$5" -passout pass:1234 -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1
  rm -f $1.csr $1.key $1.crt
}
[ -f a1.pfx ] || client a1 20260101000000Z 20360101000000Z 1A2B3C4D5E6F7081 "EMPRESA TESTE LTDA:12345678000195"
[ -f vencido.pfx ] || client vencido 20200101000000Z 20210101000000Z 0BADC0DE00000001 "EMPRESA VENCIDA LTDA:98765432000198"
