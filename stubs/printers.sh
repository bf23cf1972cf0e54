#!/bin/sh
# Stand-in for the till's receipt printer: two CUPS queues on this machine (Debian's cups-daemon,
# cups-client, cups-core-drivers, cups-ppdc). "Receipt" writes each job's PostScript to
# /var/tmp/Receipt.ps; "Offline" is disabled. Safe to run twice.
set -e
conf=/etc/cups/cups-files.conf
if grep -q '^FileDevice Yes' $conf; then
    service cups start
else
    echo 'FileDevice Yes' >> $conf
    service cups restart
fi
until lpstat -r >/dev/null 2>&1; do sleep 1; done
ppd=$(mktemp -d)
ppdc -d "$ppd" /usr/share/cups/drv/sample.drv
lpadmin -p Receipt -E -v file:///var/tmp/Receipt.ps -P "$ppd/generic.ppd"
lpadmin -p Offline -E -v file:///dev/null -P "$ppd/generic.ppd"
cupsdisable Offline
rm -r "$ppd"
