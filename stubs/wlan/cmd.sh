#!/bin/sh
# Stand-in for C:\Windows\System32\cmd.exe as 001's Wi-Fi monitor runs it:
#   cmd.exe /c chcp 936 & netsh wlan show interfaces
# Mono 6.8 looks for that program name as written (backslashes and all), first in the current
# folder and then in each PATH folder, so a link to this script under that name goes into a folder
# on PATH (see README). Of the commands after /c, joined by &, it runs `chcp <n>` and
# `netsh wlan show interfaces`, and prints their output with Windows line ends; any other
# command it runs from PATH (002's `pnputil`, stubs/drivers). It exits as the last command did.
#
# The interface comes from the file named by VALRIREX_WLAN_INTERFACE (default: wlan.txt beside
# this script), one `<label>=<value>` a line, the labels as netsh writes them (Name, Description,
# GUID, Physical address, State, SSID, BSSID, Radio type, Band, Channel, Signal). Missing labels
# take the defaults below; Band follows the channel unless given. A run edits the file and the
# next call prints the new values. Without the file, netsh answers as on a PC without the WLAN
# service. As netsh does, a state other than "connected" shows no connection details.
file=${VALRIREX_WLAN_INTERFACE:-$(dirname "$(readlink -f "$0")")/wlan.txt}

show_interfaces() {
    if [ ! -f "$file" ]; then
        printf 'The Wireless AutoConfig Service (wlansvc) is not running.\r\n'
        return
    fi
    awk -F= '
        { sub(/\r$/, ""); if (index($0, "=")) v[$1] = substr($0, index($0, "=") + 1) }
        END {
            d["Name"] = "Wi-Fi"; d["Description"] = "Intel(R) Wi-Fi 6E AX211 160MHz"
            d["GUID"] = "6c1e4f3a-2b7d-4e58-9a10-3f2c8d5e7b91"; d["Physical address"] = "a4:c3:f0:12:34:56"
            d["State"] = "disconnected"; d["SSID"] = "ValriRex"; d["BSSID"] = "00:11:22:33:44:55"
            d["Radio type"] = "802.11ax"; d["Channel"] = "6"; d["Signal"] = "90%"
            for (k in d) if (!(k in v)) v[k] = d[k]
            if (!("Band" in v)) v["Band"] = (v["Channel"] + 0 <= 14) ? "2.4 GHz" : "5 GHz"
            printf "There is 1 interface on the system:\r\n\r\n"
            n = split("Name,Description,GUID,Physical address,Interface type,State", a, ",")
            v["Interface type"] = "Primary"
            if (v["State"] == "connected")
                n = split("Name,Description,GUID,Physical address,Interface type,State,SSID,BSSID,Network type,Radio type,Authentication,Cipher,Connection mode,Band,Channel,Receive rate (Mbps),Transmit rate (Mbps),Signal,Profile", a, ",")
            v["Network type"] = "Infrastructure"; v["Authentication"] = "WPA2-Personal"; v["Cipher"] = "CCMP"
            v["Connection mode"] = "Auto Connect"; v["Receive rate (Mbps)"] = "573.5"
            v["Transmit rate (Mbps)"] = "573.5"; v["Profile"] = v["SSID"]
            for (i = 1; i <= n; i++) printf "    %-23s: %s\r\n", a[i], v[a[i]]
            printf "\r\n    Hosted network status  : Not available\r\n"
        }' "$file"
}

[ "$1" = "/c" ] || [ "$1" = "/C" ] && shift
line="$*"
status=0
set -f
IFS='&'
for cmd in $line; do
    IFS=' '
    set -- $cmd
    case "$*" in
        "chcp "*) printf 'Active code page: %s\r\n' "$2" ;;
        "netsh wlan show interfaces") printf '\r\n'; show_interfaces ;;
        "") ;;
        *) if command -v "$1" > /dev/null; then "$@"; status=$?; else
            printf "'%s' is not recognized as an internal or external command,\r\noperable program or batch file.\r\n" "$1" >&2; status=1; fi ;;
    esac
done
exit $status
