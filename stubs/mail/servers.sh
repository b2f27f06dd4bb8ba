#!/usr/bin/env bash
# Test mail servers on 127.0.0.1: Postfix (SMTP) delivering over LMTP to Dovecot (IMAP, POP3).
# Usage: servers.sh [start|stop]   (start is the default; it restarts servers already running)
# Every start empties the mailboxes and the mail queue; certificates are kept (delete the state folder for new ones).
set -euo pipefail
T0=$EPOCHREALTIME
export DEBIAN_FRONTEND=noninteractive
: "${MAIL_STATE:=/tmp/amemail-mail}" "${MAIL_DOMAIN:=test.local}" "${MAIL_USERS:=alice bob carol}" "${MAIL_PASSWORD:=secret}"
: "${SMTP_PORT:=2525}" "${SMTPS_PORT:=4465}" "${IMAP_PORT:=1143}" "${IMAPS_PORT:=1993}" "${POP3_PORT:=1110}" "${POP3S_PORT:=1995}"
: "${CLIENT_PFX_PASSWORD:=secret}"
S=$MAIL_STATE PF=$MAIL_STATE/postfix RUN=$MAIL_STATE/run
PORTS="$SMTP_PORT $SMTPS_PORT $IMAP_PORT $IMAPS_PORT $POP3_PORT $POP3S_PORT"
busy() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

stop() {
  { [ -f "$RUN/master.pid" ] && kill -0 "$(cat "$RUN/master.pid")" 2>/dev/null && dovecot -c "$S/dovecot.conf" stop || true; } &
  [ -f "$PF/main.cf" ] && postfix -c "$PF" status >/dev/null 2>&1 && postfix -c "$PF" stop >/dev/null 2>&1 || true
  wait
  for p in $PORTS; do for _ in $(seq 50); do busy "$p" || break; sleep 0.1; done; done   # wait until the ports are free
}
fail() { echo "$1; logs in $S/log:" >&2; tail -n 4 "$S"/log/*.log >&2; stop; exit 1; }
if [ "${1:-start}" = stop ]; then stop; echo "mail servers stopped"; exit 0; fi
[ "${1:-start}" = start ] || { echo "usage: $0 [start|stop]" >&2; exit 2; }

if ! dpkg -s dovecot-imapd dovecot-pop3d dovecot-lmtpd postfix openssl >/dev/null 2>&1; then
  echo "postfix postfix/main_mailer_type select No configuration" | debconf-set-selections
  apt-get update -qq && apt-get install -y -qq --no-install-recommends dovecot-imapd dovecot-pop3d dovecot-lmtpd postfix openssl </dev/null >/dev/null
fi
stop
for p in $PORTS; do busy "$p" && { echo "port $p of 127.0.0.1 is taken by another program: choose other ports" >&2; exit 1; }; done
mkdir -p "$S/log" "$PF"
rm -rf "$S/mail" "$RUN"; mkdir -p "$S/mail" "$S/spool" "$RUN"; chown mail:mail "$S/mail"
touch "$S/log/postfix.log"; chown postfix "$S/log/postfix.log"   # postfix tools log as user postfix while postlogd is down

if [ ! -f "$S/client.pfx" ]; then   # CA, server certificate (localhost, 127.0.0.1), client certificate + PFX
  ( cd "$S" && o() { local out; out=$(openssl "$@" 2>&1) || { echo "$out" >&2; return 1; }; }
    o req -x509 -newkey rsa:2048 -nodes -days 3650 -keyout ca.key -out ca.pem -subj "/CN=Mail Test CA" \
      -addext basicConstraints=critical,CA:true -addext keyUsage=critical,keyCertSign,cRLSign
    o req -newkey rsa:2048 -nodes -keyout server.key -out server.csr -subj /CN=localhost
    o x509 -req -in server.csr -CA ca.pem -CAkey ca.key -CAcreateserial -days 3650 -out server.pem -extfile <(printf '%s\n' \
      "subjectAltName=DNS:localhost,IP:127.0.0.1" basicConstraints=CA:false extendedKeyUsage=serverAuth keyUsage=digitalSignature,keyEncipherment)
    o req -newkey rsa:2048 -nodes -keyout client.key -out client.csr -subj "/CN=alice@$MAIL_DOMAIN"
    o x509 -req -in client.csr -CA ca.pem -CAkey ca.key -CAcreateserial -days 3650 -out client.pem -extfile <(printf '%s\n' \
      "subjectAltName=email:alice@$MAIL_DOMAIN" basicConstraints=CA:false extendedKeyUsage=clientAuth keyUsage=digitalSignature,keyEncipherment)
    o pkcs12 -export -in client.pem -inkey client.key -certfile ca.pem -name client -passout "pass:$CLIENT_PFX_PASSWORD" -out client.pfx
    rm -f ./*.csr ./*.srl; chmod 644 ./*.pem ./*.key )
fi

: >"$S/users"; : >"$PF/mailboxes"
for u in $MAIL_USERS; do echo "$u@$MAIL_DOMAIN:{PLAIN}$MAIL_PASSWORD:$(id -u mail):$(id -g mail)::$S/mail/$MAIL_DOMAIN/$u" >>"$S/users"; echo "$u@$MAIL_DOMAIN OK" >>"$PF/mailboxes"; done

cat >"$S/dovecot.conf" <<EOF
base_dir = $RUN
instance_name = mail-${S##*/}
protocols = imap pop3 lmtp
listen = 127.0.0.1
log_path = $S/log/dovecot.log
ssl = yes
ssl_cert = <$S/server.pem
ssl_key = <$S/server.key
ssl_ca = <$S/ca.pem
ssl_verify_client_cert = yes
ssl_require_crl = no
disable_plaintext_auth = no
pop3_no_flag_updates = yes
auth_failure_delay = 0
auth_mechanisms = plain login
first_valid_uid = 1
mail_max_userip_connections = 100
mail_location = maildir:~/Maildir
passdb {
  driver = passwd-file
  args = $S/users
}
userdb {
  driver = passwd-file
  args = $S/users
}
service imap-login {
  inet_listener imap {
    port = $IMAP_PORT
  }
  inet_listener imaps {
    port = $IMAPS_PORT
    ssl = yes
  }
}
service pop3-login {
  inet_listener pop3 {
    port = $POP3_PORT
  }
  inet_listener pop3s {
    port = $POP3S_PORT
    ssl = yes
  }
}
service lmtp {
  unix_listener lmtp {
    mode = 0666
  }
}
service anvil {
  unix_listener anvil-auth-penalty {
    mode = 0
  }
}
service auth {
  unix_listener auth-postfix {
    mode = 0666
  }
}
EOF

cat >"$PF/main.cf" <<EOF
compatibility_level = 3.6
queue_directory = $S/spool
data_directory = $S/spool/data
maillog_file = $S/log/postfix.log
maillog_file_prefixes = $S/log
myhostname = mail.$MAIL_DOMAIN
mydomain = $MAIL_DOMAIN
mydestination =
alias_maps =
inet_interfaces = 127.0.0.1
inet_protocols = ipv4
mynetworks = 127.0.0.0/8
smtpd_peername_lookup = no
smtpd_error_sleep_time = 0
message_size_limit = 52428800
virtual_mailbox_domains = $MAIL_DOMAIN
virtual_mailbox_maps = texthash:$PF/mailboxes
virtual_transport = lmtp:unix:$RUN/lmtp
default_transport = discard:no mail leaves this test machine
smtpd_sasl_auth_enable = yes
smtpd_sasl_type = dovecot
smtpd_sasl_path = $RUN/auth-postfix
smtpd_relay_restrictions = permit_sasl_authenticated, reject_unauth_destination
smtpd_tls_security_level = may
smtpd_tls_cert_file = $S/server.pem
smtpd_tls_key_file = $S/server.key
smtpd_tls_CAfile = $S/ca.pem
smtpd_tls_ask_ccert = yes
smtpd_tls_loglevel = 1
EOF
cp /usr/share/postfix/master.cf.dist "$PF/master.cf"
sed -i '/^smtp *inet/d' "$PF/master.cf"
cat >>"$PF/master.cf" <<EOF
127.0.0.1:$SMTP_PORT inet n - n - - smtpd
127.0.0.1:$SMTPS_PORT inet n - n - - smtpd -o smtpd_tls_wrappermode=yes -o smtpd_tls_security_level=encrypt
EOF
postconf -c "$PF" -F '*/*/chroot = n'   # the daemons reach Dovecot's sockets in $RUN
touch -d '-10 sec' "$PF"/*   # postfix waits until freshly written configuration files are a second old
[ -d "$S/spool/pid" ] && postsuper -c "$PF" -d ALL 2>/dev/null && touch "$S/spool/quick-start"   # empty queue: skip the slow checks

# the daemons must not hold this script's stdout open (callers may pipe it); postfix tells its errors only to a terminal
dovecot -c "$S/dovecot.conf" </dev/null >"$S/log/start.log" 2>&1 || fail "dovecot did not start"
postfix -c "$PF" start </dev/null >>"$S/log/start.log" 2>&1 || { script -qc "postfix -c $PF check" /dev/null >&2; fail "postfix did not start"; }
for p in $PORTS; do for i in $(seq 100); do busy "$p" && break; [ "$i" = 100 ] && fail "port $p did not open"; sleep 0.1; done; done

cat >"$S/env" <<EOF
MAIL_STATE=$S
MAIL_HOST=127.0.0.1
MAIL_DOMAIN=$MAIL_DOMAIN
MAIL_USERS="$MAIL_USERS"
MAIL_PASSWORD=$MAIL_PASSWORD
SMTP_PORT=$SMTP_PORT
SMTPS_PORT=$SMTPS_PORT
IMAP_PORT=$IMAP_PORT
IMAPS_PORT=$IMAPS_PORT
POP3_PORT=$POP3_PORT
POP3S_PORT=$POP3S_PORT
MAIL_CA_PEM=$S/ca.pem
MAIL_SERVER_PEM=$S/server.pem
MAIL_CLIENT_PEM=$S/client.pem
MAIL_CLIENT_KEY=$S/client.key
MAIL_CLIENT_PFX=$S/client.pfx
CLIENT_PFX_PASSWORD=$CLIENT_PFX_PASSWORD
EOF
printf 'mail servers up on 127.0.0.1 in %.1fs: SMTP %s (STARTTLS) %s (TLS), IMAP %s / %s, POP3 %s / %s\n' \
  "$(awk "BEGIN{print $EPOCHREALTIME-$T0}")" $PORTS
echo "users: $(for u in $MAIL_USERS; do printf '%s@%s ' "$u" "$MAIL_DOMAIN"; done)(password $MAIL_PASSWORD); mailboxes start empty"
echo "certificates: CA $S/ca.pem, server $S/server.pem, client $S/client.pem + $S/client.key, $S/client.pfx (passphrase $CLIENT_PFX_PASSWORD)"
echo "settings: $S/env; logs: $S/log"
