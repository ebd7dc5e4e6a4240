#!/usr/bin/env bash
# Stand-in for MOVEit Transfer, which can't be had here: its SFTP service is handed on to Debian's
# OpenSSH server, run on 127.0.0.1 with internal-sftp and its own host key, config and pid file.
# Usage: stubs/moveit-sftp.sh start PORT USER PASSWORD [FOLDER...]   (each FOLDER is a node folder)
#        stubs/moveit-sftp.sh stop
# MOVEIT_SFTP_STATE names the folder it keeps its files in (default /tmp/moveit-sftp).
set -euo pipefail
state=${MOVEIT_SFTP_STATE:-/tmp/moveit-sftp}

stop() {
  if [ -f "$state/sshd.pid" ]; then
    kill "$(cat "$state/sshd.pid")" 2>/dev/null || true
    rm -f "$state/sshd.pid"
  fi
}

case "${1:-}" in
  start)
    [ $# -ge 4 ] || { echo "usage: $0 start PORT USER PASSWORD [FOLDER...]" >&2; exit 2; }
    port=$2 user=$3 password=$4
    shift 4
    if [ ! -x /usr/sbin/sshd ]; then
      apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq openssh-server >/dev/null
    fi
    stop
    mkdir -p /run/sshd "$state"
    [ -f "$state/host_key" ] || ssh-keygen -q -t ed25519 -N '' -f "$state/host_key"
    id "$user" >/dev/null 2>&1 || useradd -m "$user"
    echo "$user:$password" | chpasswd
    home=$(getent passwd "$user" | cut -d: -f6)
    for folder in "$@"; do install -d -o "$user" "$home/$folder"; done
    cat > "$state/sshd_config" <<CONFIG
Port $port
ListenAddress 127.0.0.1
HostKey $state/host_key
PidFile $state/sshd.pid
PasswordAuthentication yes
KbdInteractiveAuthentication no
PubkeyAuthentication no
UsePAM no
Subsystem sftp internal-sftp
CONFIG
    /usr/sbin/sshd -f "$state/sshd_config"
    echo "MOVEit stand-in (OpenSSH SFTP) on 127.0.0.1:$port for $user"
    ;;
  stop) stop ;;
  *) echo "usage: $0 start PORT USER PASSWORD [FOLDER...] | stop" >&2; exit 2 ;;
esac
