#!/usr/bin/env bash
# Installs what Lordalia needs on Debian (Mono, Xvfb, CUPS with the CUPS-PDF printer, poppler) and adds
# the printers that the tests and examples use. Safe to run more than once.
set -euo pipefail
PRINTERS="SlipPrinter KitchenPrinter BarPrinter"
PACKAGES="mono-complete xvfb xauth libgdiplus cups cups-client cups-bsd printer-driver-cups-pdf poppler-utils libsqlite3-0"
missing=""
for p in $PACKAGES; do dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"; done
if [ -n "$missing" ]; then
	apt-get update -qq
	DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing
fi
if ! lpstat -r 2>/dev/null | grep -q "is running"; then
	(cupsd || /usr/sbin/cupsd) >/dev/null 2>&1 || true
	for i in $(seq 1 20); do lpstat -r 2>/dev/null | grep -q "is running" && break; sleep 0.5; done
fi
for p in $PRINTERS; do
	lpstat -p "$p" >/dev/null 2>&1 || lpadmin -p "$p" -E -v cups-pdf:/ -m lsb/usr/cups-pdf/CUPS-PDF_opt.ppd 2>/dev/null || lpadmin -p "$p" -E -v cups-pdf:/ -m everywhere 2>/dev/null || lpadmin -p "$p" -E -v cups-pdf:/
done
echo "setup: done"
