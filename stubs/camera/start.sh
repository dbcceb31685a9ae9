#!/usr/bin/env bash
# Stand-in for the MWIR camera: starts an sshd of its own on 127.0.0.1 port 22, with password
# login for the camera user, whose sessions find the stand-in camera commands of bin/ first on
# PATH. Installs openssh-server when missing. Replaces only an sshd that it started itself.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
state=/var/lib/camera-stub
user=camera
password=camera

if [ ! -x /usr/sbin/sshd ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y openssh-server
    # The package may start the system's sshd on port 22; this stand-in wants that port itself.
    service ssh stop >/dev/null 2>&1 || true
fi
if ! id "$user" >/dev/null 2>&1; then
    useradd -m -s /bin/sh "$user"
    echo "$user:$password" | chpasswd
fi
if ! runuser -u "$user" -- test -x "$here/bin/soclient"; then
    echo "camera stand-in: user $user cannot run $here/bin; clone the project where it can" >&2
    exit 1
fi

mkdir -p "$state/camera" /run/sshd
chown "$user" "$state/camera"
[ -f "$state/ssh_host_ed25519_key" ] || ssh-keygen -q -t ed25519 -N '' -f "$state/ssh_host_ed25519_key"
cat > "$state/sshd_config" <<EOT
ListenAddress 127.0.0.1
Port 22
HostKey $state/ssh_host_ed25519_key
PidFile $state/sshd.pid
UsePAM no
PasswordAuthentication yes
AllowUsers $user
SetEnv PATH=$here/bin:/usr/bin:/bin CAMERA_STATE=$state/camera
EOT

if [ -f "$state/sshd.pid" ]; then
    pid=$(cat "$state/sshd.pid")
    if [ "$(cat /proc/"$pid"/comm 2>/dev/null)" = sshd ]; then
        kill "$pid"
        while kill -0 "$pid" 2>/dev/null; do sleep 0.1; done
    fi
fi
# sshd writes its pid file only once it listens on the port.
rm -f "$state/sshd.pid"
/usr/sbin/sshd -f "$state/sshd_config" -E "$state/sshd.log"
for _ in $(seq 50); do
    [ -s "$state/sshd.pid" ] && kill -0 "$(cat "$state/sshd.pid")" 2>/dev/null && break
    sleep 0.1
done
if [ ! -s "$state/sshd.pid" ]; then
    tail -n 3 "$state/sshd.log" >&2
    echo "camera stand-in: sshd did not start; is 127.0.0.1:22 held by another program?" >&2
    exit 1
fi
echo "camera stand-in: sshd on 127.0.0.1:22, user $user, password $password"
