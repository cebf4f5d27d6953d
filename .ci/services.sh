#!/usr/bin/env bash
# Installs (apt, npm) and starts in the background every service the tests use, then waits for each.
# Idempotent: a service already answering on its port is left alone. Quiet on success; logs in /tmp.
set -euo pipefail
cd "$(dirname "$0")/.."
ROOT=$PWD
CONF=/etc/allevik-ci
S3DIR=/opt/allevik-s3rver
export DEBIAN_FRONTEND=noninteractive

die() { echo "services.sh: $1" >&2; [ -n "${2:-}" ] && [ -f "$2" ] && tail -n 30 "$2" >&2; exit 1; }
port_open() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }
# wait_for NAME LOG CMD...: retry CMD for up to 60 s
wait_for() {
  local name=$1 log=$2; shift 2
  for _ in $(seq 120); do "$@" >/dev/null 2>&1 && return 0; sleep 0.5; done
  die "$name did not come up" "$log"
}
start_bg() { local log=$1; shift; setsid nohup "$@" </dev/null >>"$log" 2>&1 & }

# --- packages ---------------------------------------------------------------
PKGS="redis-server mariadb-server mariadb-client vsftpd openssh-server python3-aiosmtpd
      libgdiplus fonts-dejavu-core curl openssl"
missing=$(for p in $PKGS; do [ "$(dpkg-query -W -f='${db:Status-Status}' "$p" 2>/dev/null)" = installed ] || echo "$p"; done)
if [ -n "$missing" ]; then
  # keep the packages' own init scripts from starting default daemons (e.g. vsftpd on :21)
  own_policy=
  if [ ! -e /usr/sbin/policy-rc.d ]; then
    printf '#!/bin/sh\nexit 101\n' >/usr/sbin/policy-rc.d && chmod +x /usr/sbin/policy-rc.d
    own_policy=1; trap 'rm -f /usr/sbin/policy-rc.d' EXIT
  fi
  { apt-get update && apt-get install -y -o DPkg::Lock::Timeout=300 --no-install-recommends $missing; } \
    >/tmp/allevik-apt.log 2>&1 || die "apt-get install failed" /tmp/allevik-apt.log
  if [ -n "$own_policy" ]; then rm -f /usr/sbin/policy-rc.d; trap - EXIT; fi
fi
if [ ! -f "$S3DIR/node_modules/s3rver/bin/s3rver.js" ]; then
  mkdir -p "$S3DIR"
  npm install --prefix "$S3DIR" --no-audit --no-fund s3rver@3.7.1 >/tmp/allevik-npm.log 2>&1 \
    || die "npm install s3rver failed" /tmp/allevik-npm.log
fi
mkdir -p "$CONF"
for u in ftpuser sftpuser; do
  id "$u" >/dev/null 2>&1 || useradd -m -s /bin/bash "$u"
done
echo 'ftpuser:ftppass
sftpuser:sftppass' | chpasswd

# --- Redis 127.0.0.1:6379 ---------------------------------------------------
if ! redis-cli -h 127.0.0.1 -p 6379 ping 2>/dev/null | grep -q PONG; then
  redis-server --bind 127.0.0.1 --port 6379 --daemonize yes --dir /tmp --save '' \
    --logfile /tmp/allevik-redis.log || die "redis-server failed" /tmp/allevik-redis.log
  wait_for redis /tmp/allevik-redis.log sh -c 'redis-cli -h 127.0.0.1 -p 6379 ping | grep -q PONG'
fi

# --- MariaDB 127.0.0.1:3306 -------------------------------------------------
if ! mariadb-admin --protocol=socket -uroot ping >/dev/null 2>&1; then
  [ -d /var/lib/mysql/mysql ] || mariadb-install-db --user=mysql --datadir=/var/lib/mysql \
    >>/tmp/allevik-mariadb.log 2>&1 || die "mariadb-install-db failed" /tmp/allevik-mariadb.log
  mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
  start_bg /tmp/allevik-mariadb.log /usr/sbin/mariadbd --user=mysql --bind-address=127.0.0.1 --port=3306
  wait_for mariadb /tmp/allevik-mariadb.log mariadb-admin --protocol=socket -uroot ping
fi
mariadb --protocol=socket -uroot >>/tmp/allevik-mariadb.log 2>&1 <<'SQL' || die "mariadb user setup failed" /tmp/allevik-mariadb.log
CREATE DATABASE IF NOT EXISTS allevik;
CREATE USER IF NOT EXISTS 'allevik'@'%' IDENTIFIED BY 'allevik';
CREATE USER IF NOT EXISTS 'allevik'@'localhost' IDENTIFIED BY 'allevik';
CREATE USER IF NOT EXISTS 'allevik'@'127.0.0.1' IDENTIFIED BY 'allevik';
GRANT ALL PRIVILEGES ON *.* TO 'allevik'@'%' WITH GRANT OPTION;
GRANT ALL PRIVILEGES ON *.* TO 'allevik'@'localhost' WITH GRANT OPTION;
GRANT ALL PRIVILEGES ON *.* TO 'allevik'@'127.0.0.1' WITH GRANT OPTION;
FLUSH PRIVILEGES;
SQL
wait_for mariadb-tcp /tmp/allevik-mariadb.log \
  mariadb -uallevik -pallevik -h127.0.0.1 -P3306 allevik -e 'select 1'

# --- FTP (vsftpd) 127.0.0.1:21 ----------------------------------------------
if ! port_open 21; then
  # a self-signed certificate for explicit FTPS (AUTH TLS); plain FTP stays allowed
  [ -f "$CONF/vsftpd.pem" ] || openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=127.0.0.1 \
    -keyout "$CONF/vsftpd.pem" -out "$CONF/vsftpd.pem" >/tmp/allevik-openssl.log 2>&1 \
    || die "openssl req failed" /tmp/allevik-openssl.log
  cat >"$CONF/vsftpd.conf" <<'CFG'
listen=YES
listen_ipv6=NO
listen_address=127.0.0.1
listen_port=21
background=NO
anonymous_enable=NO
local_enable=YES
write_enable=YES
local_umask=022
chroot_local_user=YES
allow_writeable_chroot=YES
pasv_enable=YES
pasv_min_port=30000
pasv_max_port=30100
pasv_address=127.0.0.1
secure_chroot_dir=/var/run/vsftpd/empty
pam_service_name=vsftpd
seccomp_sandbox=NO
isolate_network=NO
xferlog_enable=YES
vsftpd_log_file=/tmp/allevik-vsftpd.log
ssl_enable=YES
rsa_cert_file=/etc/allevik-ci/vsftpd.pem
force_local_logins_ssl=NO
force_local_data_ssl=NO
require_ssl_reuse=NO
CFG
  mkdir -p /var/run/vsftpd/empty
  start_bg /tmp/allevik-vsftpd.log /usr/sbin/vsftpd "$CONF/vsftpd.conf"
  wait_for vsftpd /tmp/allevik-vsftpd.log port_open 21
fi

# --- SFTP (openssh) 127.0.0.1:2222 ------------------------------------------
if ! port_open 2222; then
  ssh-keygen -A >/dev/null
  cat >"$CONF/sshd_config" <<'CFG'
Port 2222
ListenAddress 127.0.0.1
HostKey /etc/ssh/ssh_host_rsa_key
HostKey /etc/ssh/ssh_host_ecdsa_key
HostKey /etc/ssh/ssh_host_ed25519_key
PidFile /run/allevik-sshd.pid
PasswordAuthentication yes
KbdInteractiveAuthentication yes
UsePAM no
PermitRootLogin no
AllowUsers sftpuser
Subsystem sftp internal-sftp
CFG
  mkdir -p /run/sshd
  /usr/sbin/sshd -f "$CONF/sshd_config" -E /tmp/allevik-sshd.log || die "sshd failed" /tmp/allevik-sshd.log
  wait_for sshd /tmp/allevik-sshd.log port_open 2222
fi

# --- S3 (s3rver) 127.0.0.1:4569, bucket allevik -----------------------------
if ! port_open 4569; then
  mkdir -p /tmp/allevik-s3
  start_bg /tmp/allevik-s3rver.log node "$S3DIR/node_modules/s3rver/bin/s3rver.js" --address 127.0.0.1 \
    --port 4569 --directory /tmp/allevik-s3 --configure-bucket allevik
  wait_for s3rver /tmp/allevik-s3rver.log curl -fs http://127.0.0.1:4569/allevik
fi

# --- SMTP sink 127.0.0.1:2525 -> Maildir /tmp/allevik-mail ------------------
if ! port_open 2525; then
  start_bg /tmp/allevik-smtp.log /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:2525 \
    -c aiosmtpd.handlers.Mailbox /tmp/allevik-mail
  wait_for smtp /tmp/allevik-smtp.log port_open 2525
fi

# --- stand-ins written in this repo -----------------------------------------
for s in elasticsearch:9200 mapapi:8765; do
  f="stubs/${s%%:*}/server.py" p=${s##*:}
  if [ -f "$f" ] && ! port_open "$p"; then
    start_bg "/tmp/allevik-${s%%:*}.log" python3 "$ROOT/$f"
    wait_for "$f" "/tmp/allevik-${s%%:*}.log" port_open "$p"
  fi
done
