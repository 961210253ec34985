#!/bin/sh
# Stand-in for Windows' format.com, not part of FendaLix: takes the arguments that the Recover
# Disk step gives (format.com /fs:T /v:LABEL /q X:), waits for the Enter that it writes, then
# empties the folder standing for volume X, "$FENDALIX_VOLUMES/X:", where Mono puts the
# program's paths X:\... when FENDALIX_VOLUMES is its working folder. A drive letter that the
# machine description ($FENDALIX_MACHINE, see machine.h) gives no volume is refused.
drive=
for arg in "$@"; do
    case "$arg" in
    [A-Za-z]:) drive=$(printf %s "${arg%:}" | tr a-z A-Z) ;;
    esac
done
read -r answer
if [ -z "$drive" ] || ! awk -F'|' -v d="$drive" '!/^[ \t]*#/ && NF >= 10 { gsub(/[ \t\r]/, "", $10); if (toupper(substr($10, 1, 1)) == d) found = 1 } END { exit !found }' "$FENDALIX_MACHINE"; then
    echo "Invalid drive specification." >&2
    exit 1
fi
mkdir -p "$FENDALIX_VOLUMES/$drive:" && find "$FENDALIX_VOLUMES/$drive:" -mindepth 1 -delete || exit 1
echo "Format complete."
