#!/bin/bash
# Builds the program, then runs it with mono against the SMTP stand-in in stubs/, as a user does.
cd "$(dirname "$0")/.."
dotnet build -nologo -v q || exit 1
EXE=$PWD/bin/Debug/net48/SendEmail.exe
T=$(mktemp -d)
export HOME=$T/home MONO_REGISTRY_PATH=$T/reg
mkdir -p "$HOME" "$T/mail" "$MONO_REGISTRY_PATH/ClassesRoot/activityreporter/email" "$T/no-email/ClassesRoot/activityreporter"
printf '<values><value name="ToA" type="string">boss@mailer.example</value></values>' \
    > "$MONO_REGISTRY_PATH/ClassesRoot/activityreporter/email/values.xml"
{ cat /etc/hosts; echo "127.0.0.1 smtp.gmail.com"; } > "$T/hosts"
openssl req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=localhost -addext subjectAltName=DNS:localhost,DNS:smtp.gmail.com \
    -keyout "$T/key.pem" -out "$T/cert.pem" 2>/dev/null
cert-sync --user "$T/cert.pem" > /dev/null
stub() { # stub PORT USER PASSWORD: starts the stand-in, storing into $T/mail
    /usr/bin/python3 stubs/smtp_server.py "$@" "$T/mail" "$T/cert.pem" "$T/key.pem" > "$T/stub$1.log" 2>&1 &
    STUBS="$STUBS $!"
    for i in $(seq 50); do grep -q listening "$T/stub$1.log" && break; sleep 0.2; done
}
trap 'kill $STUBS; rm -rf "$T"' EXIT
stub 2525 me@mailer.example secret
stub 587 alerts@mailer.example YOUR_SMTP_PASSWORD

passed=0 failed=0
check() { # check DESCRIPTION COMMAND...
    if eval "${@:2}" > /dev/null; then passed=$((passed + 1)); else failed=$((failed + 1)); echo "FAILED: $1"; fi
}
new() { D=$(mktemp -d -p "$T") && rm -f "$T"/mail/*; } # a new empty working folder $D, no messages in the stub
run() { (cd "$D" && mono "$EXE" "$@" > out.txt 2>&1); }
# report: the no-argument run, with smtp.gmail.com mapped to this machine in its own /etc/hosts
report() { (cd "$D" && unshare -m sh -c 'mount --bind "$0" /etc/hosts && exec mono "$1"' "$T/hosts" "$EXE" > out.txt 2>&1); }
messages() { ls "$T/mail" | wc -l; }
message() { tr -d '\r' < "$T/mail/0.eml"; }
attached() { /usr/bin/python3 -c "import email, sys
parts = [p for p in email.message_from_binary_file(open(sys.argv[1], 'rb')).walk() if p.get_filename() == sys.argv[2]]
sys.exit(len(parts) != 1 or parts[0].get_payload(decode=True) != open(sys.argv[3], 'rb').read())" "$T/mail/0.eml" "$@"; }

new; head -c 3000 /dev/urandom > "$D/notes.bin"
run localhost me@mailer.example secret you@mailer.example 2525 "Hello there" "The body." notes.bin
check "one message in the stub" '[ "$(messages)" = 1 ]'
check "its headers and body" 'message | grep -qx "From: me@mailer.example" && message | grep -qx "To: you@mailer.example" &&
    message | grep -qx "Subject: Hello there" && message | grep -qx "The body."'
check "the eighth argument is attached" 'attached notes.bin $D/notes.bin'
check "log.txt has the timestamp line and Success" 'grep -q "^New file created: " $D/log.txt && grep -qx Success $D/log.txt'
check "the console masks the password" 'grep -qxF "args[2] == ***" $D/out.txt && ! grep -q secret $D/out.txt'

new; run localhost me@mailer.example secret you@mailer.example 2525 "" "The body."
check "an empty subject sends nothing and logs nothing" '[ "$(messages)" = 0 ] && [ ! -e $D/log.txt ]'
new; run localhost me@mailer.example wrong you@mailer.example 2525 "Hello there" "The body."
check "a wrong password stores nothing and logs the exception" '[ "$(messages)" = 0 ] &&
    grep -q SmtpException $D/log.txt && ! grep -q Success $D/log.txt'

new; mkdir -p "$D/Reports/temp"; head -c 5000 /dev/urandom > "$D/Reports/temp/Reports.zip"; report
check "the report goes to the ToA recipient" '[ "$(messages)" = 1 ] && message | grep -qx "To: boss@mailer.example" &&
    message | grep -qx "Subject: Report" && message | grep -q "activity reporter report is attached"'
check "with the zip attached" 'attached Reports.zip $D/Reports/temp/Reports.zip'
check "log.txt ends with Success" '[ "$(tail -n 1 $D/log.txt)" = Success ]'
new; MONO_REGISTRY_PATH=$T/no-email report
check "no Email subkey: the exception is printed, nothing logged or sent" 'grep -q Exception $D/out.txt &&
    [ ! -e $D/log.txt ] && [ "$(messages)" = 0 ]'

echo "$passed passed, $failed failed"
[ "$failed" = 0 ]
