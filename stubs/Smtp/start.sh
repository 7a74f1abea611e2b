#!/usr/bin/env bash
# Builds and starts the SMTP stand-in (Program.cs) on 127.0.0.1 in the background; idempotent. On its first run it
# makes, with openssl, a small certificate authority of its own and the server's certificate for localhost /
# 127.0.0.1 (folder certs/ beside this script), and adds the authority to the machine's trust store
# (update-ca-certificates, whose hook runs Mono's cert-sync), so that the program's SmtpClient accepts the STARTTLS
# certificate as it would a real server's. Run as root (the trust store).
#   Settings: WELROREX_SMTP_PORT, WELROREX_SMTP_USER, WELROREX_SMTP_PASSWORD, WELROREX_SMTP_MAILDIR (see Program.cs).
set -euo pipefail
here="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
port="${WELROREX_SMTP_PORT:-18025}"
certs="$here/certs"
anchor=/usr/local/share/ca-certificates/welrorex-smtp-standin.crt
export DOTNET_NOLOGO=1 DOTNET_CLI_TELEMETRY_OPTOUT=1

# 1. certificates: an authority, and the server's certificate signed by it
if [ ! -f "$certs/smtp.pfx" ]; then
    mkdir -p "$certs"
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=WelroRex SMTP stand-in CA" \
        -keyout "$certs/ca.key" -out "$certs/ca.crt" \
        -addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,keyCertSign,cRLSign" 2>/dev/null
    openssl req -newkey rsa:2048 -nodes -subj "/CN=localhost" -keyout "$certs/smtp.key" -out "$certs/smtp.csr" 2>/dev/null
    printf 'subjectAltName=DNS:localhost,IP:127.0.0.1\nbasicConstraints=CA:FALSE\nkeyUsage=critical,digitalSignature,keyEncipherment\nextendedKeyUsage=serverAuth\n' \
        > "$certs/smtp.ext"
    openssl x509 -req -in "$certs/smtp.csr" -CA "$certs/ca.crt" -CAkey "$certs/ca.key" -CAcreateserial -days 3650 \
        -extfile "$certs/smtp.ext" -out "$certs/smtp.crt" 2>/dev/null
    openssl pkcs12 -export -inkey "$certs/smtp.key" -in "$certs/smtp.crt" -certfile "$certs/ca.crt" \
        -passout pass: -out "$certs/smtp.pfx"
fi

# 2. the authority in the machine's trust store and in Mono's (cert-sync, through update-ca-certificates' hook)
if ! cmp -s "$certs/ca.crt" "$anchor"; then
    cp "$certs/ca.crt" "$anchor"
    update-ca-certificates >/dev/null 2>&1
    if command -v cert-sync >/dev/null; then
        cert-sync --quiet /etc/ssl/certs/ca-certificates.crt
    fi
fi

# 3. build and start, unless it already answers
if (exec 3<>/dev/tcp/127.0.0.1/"$port") 2>/dev/null; then exit 0; fi
dotnet build "$here/Smtp.csproj" -c Release -nologo -v:q >/dev/null
OPENSSL_CONF="$here/openssl.cnf" setsid nohup dotnet "$here/bin/Release/WelroRex.StandInSmtp.dll" "$certs/smtp.pfx" \
    > "${TMPDIR:-/tmp}/welrorex-standin-smtp.log" 2>&1 < /dev/null &
for _ in $(seq 1 50); do
    if (exec 3<>/dev/tcp/127.0.0.1/"$port") 2>/dev/null; then exit 0; fi
    sleep 0.2
done
echo "SMTP stand-in did not start" >&2; exit 1
