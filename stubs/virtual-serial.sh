#!/usr/bin/env bash
# Stand-in for two USB serial adapters: usage stubs/virtual-serial.sh COMMAND [ARGS...]
# socat makes two pseudo-terminal pairs. /dev/ttyUSB90 has the Modbus slaves of modbus_slave.py on
# its far end; the far end of /dev/ttyUSB91 is left to the caller, whose path is exported as
# SERIAL_FAR_END. COMMAND runs in a private mount namespace in which /sys/class/tty lists both
# ports, so that SerialPort.GetPortNames() names them. Needs root, socat and python3-pymodbus.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
tmp=$(mktemp -d)
pids=()
stop() {
  for pid in "${pids[@]}"; do kill "$pid" 2>/dev/null || true; done
  wait 2>/dev/null || true
  rm -rf "$tmp"
}
trap stop EXIT

wait_for() {
  for _ in $(seq 100); do eval "$1" && return 0; sleep 0.1; done
  echo "virtual-serial.sh: timed out waiting for: $1" >&2
  exit 1
}

for port in ttyUSB90 ttyUSB91; do
  socat "pty,raw,echo=0,link=/dev/$port" "pty,raw,echo=0,link=$tmp/$port.far" &
  pids+=($!)
  mkdir -p "$tmp/sys/$port/device/tty"
  wait_for "[ -e /dev/$port ] && [ -e $tmp/$port.far ]"
done

/usr/bin/python3 "$here/modbus_slave.py" "$tmp/ttyUSB90.far" &
pids+=($!)
far=$(readlink -f "$tmp/ttyUSB90.far")
wait_for "ls -l /proc/${pids[-1]}/fd 2>/dev/null | grep -q ' $far\$'"

export SERIAL_FAR_END="$tmp/ttyUSB91.far"
set +e
unshare -m sh -c 'mount --bind "$0" /sys/class/tty && exec "$@"' "$tmp/sys" "$@"
code=$?
set -e
exit $code
