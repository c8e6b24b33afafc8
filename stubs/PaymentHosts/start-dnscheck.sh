#!/bin/sh
# Starts DnsCheck (001_DnsCheck) against the payment-hosts stand-in (PaymentHosts.exe), as root,
# inside a private network and mount namespace: only loopback, this folder's hosts file over
# /etc/hosts, a resolv.conf naming 127.0.0.1, and DnsCheck.exe.config pointing the expected
# addresses at the loopback ones. No lookup or connection leaves the machine.
# Arguments: host names whose listener the stand-in leaves out.
set -e
cd "$(dirname "$0")/../.."
dotnet build -v q -nologo 001_DnsCheck/DnsCheck.csproj >/dev/null
dotnet build -v q -nologo stubs/PaymentHosts/PaymentHosts.csproj >/dev/null
exec unshare --net --mount sh -c '
  set -e
  ip link set lo up
  mount --bind stubs/PaymentHosts/hosts /etc/hosts
  mount --bind stubs/PaymentHosts/resolv.conf /etc/resolv.conf
  mount --bind stubs/PaymentHosts/DnsCheck.exe.config 001_DnsCheck/bin/Debug/net48/DnsCheck.exe.config
  mono stubs/PaymentHosts/bin/Debug/net48/PaymentHosts.exe stubs/PaymentHosts/hosts "$@" >/dev/null &
  hosts=$!
  sleep 2
  mono 001_DnsCheck/bin/Debug/net48/DnsCheck.exe </dev/null && r=0 || r=$?
  kill $hosts
  exit $r' start-dnscheck "$@"
