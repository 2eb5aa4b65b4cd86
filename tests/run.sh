#!/bin/bash
# Builds the program, then runs it with mono against the SMTP stand-in in stubs/, as a user does.
cd "$(dirname "$0")/.."
dotnet build -nologo -v q || exit 1
EXE=$PWD/bin/Debug/net48/SendEmail.exe
T=$(mktemp -d)
export HOME=$T/home
mkdir -p "$HOME" "$T/mail"
openssl req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=localhost -addext subjectAltName=DNS:localhost \
    -keyout "$T/key.pem" -out "$T/cert.pem" 2>/dev/null
cert-sync --user "$T/cert.pem" > /dev/null
/usr/bin/python3 stubs/smtp_server.py 2525 me@mailer.example secret "$T/mail" "$T/cert.pem" "$T/key.pem" > "$T/stub.log" 2>&1 &
STUB=$!
trap 'kill $STUB; rm -rf "$T"' EXIT
for i in $(seq 50); do grep -q listening "$T/stub.log" && break; sleep 0.2; done

passed=0 failed=0
check() { # check DESCRIPTION COMMAND...
    if eval "${@:2}" > /dev/null; then passed=$((passed + 1)); else failed=$((failed + 1)); echo "FAILED: $1"; fi
}
# run ARGS...: runs the program in a new empty working folder $D, with no messages in the stub yet
run() {
    D=$(mktemp -d -p "$T") && rm -f "$T"/mail/*
    (cd "$D" && mono "$EXE" "$@" > out.txt 2>&1)
}
messages() { ls "$T/mail" | wc -l; }

run localhost me@mailer.example secret you@mailer.example 2525 "Hello there" "The body."
M=$T/message.txt
tr -d "\r" < "$T/mail/0.eml" > "$M"
check "one message in the stub" '[ "$(messages)" = 1 ]'
check "its headers and body" 'grep -qx "From: me@mailer.example" $M && grep -qx "To: you@mailer.example" $M &&
    grep -qx "Subject: Hello there" $M && grep -qx "The body." $M'
check "log.txt has the timestamp line and Success" 'grep -q "^New file created: " $D/log.txt && grep -qx Success $D/log.txt'
check "the console masks the password" 'grep -qxF "args[2] == ***" $D/out.txt && ! grep -q secret $D/out.txt'

run localhost me@mailer.example secret you@mailer.example 2525 "" "The body."
check "an empty subject sends nothing and logs nothing" '[ "$(messages)" = 0 ] && [ ! -e $D/log.txt ]'
run localhost me@mailer.example wrong you@mailer.example 2525 "Hello there" "The body."
check "a wrong password stores nothing and logs the exception" '[ "$(messages)" = 0 ] &&
    grep -q SmtpException $D/log.txt && ! grep -q Success $D/log.txt'

echo "$passed passed, $failed failed"
[ "$failed" = 0 ]
