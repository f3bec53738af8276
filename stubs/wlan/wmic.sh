#!/bin/sh
# Stand-in for Windows' wmic.exe (the WMI command line) as 002's AnalyticsCenter.GetMachineInfo
# runs it:
#   wmic <alias> get <property>[, <property>...]
#   wmic path <class> [where "<property> like '<pattern>'"] get <property>[, <property>...]
# It answers in wmic's table form: a header row of the property names (columns in name order,
# each as wide as its longest entry plus two spaces), one row per instance, then a blank line.
# The instances are this machine's own facts:
#   cpu (Win32_Processor): Name (cpuinfo's model name, else lscpu's), ProcessorId (x86: CPUID
#     leaf 1's EDX and EAX from cpuinfo's flags, family, model and stepping; arm64: MIDR_EL1)
#   baseboard (Win32_BaseBoard): Product, SerialNumber; csproduct (Win32_ComputerSystemProduct):
#     Name, Vendor (/sys/class/dmi/id)
#   memorychip (Win32_PhysicalMemory): Capacity, Manufacturer, PartNumber (each SMBIOS type-17
#     entry with a module in it, /sys/firmware/dmi/entries/17-*/raw)
#   os (Win32_OperatingSystem): Caption (/etc/os-release), BuildNumber (the kernel's release)
#   timezone (Win32_TimeZone): Caption, "(UTC+hh:mm) <zone>" (/etc/timezone or /etc/localtime)
#   desktopmonitor (Win32_DesktopMonitor): ScreenHeight, ScreenWidth (each screen of $DISPLAY)
#   Win32_NetworkAdapter: MACAddress, PNPDeviceID (each /sys/class/net interface with a device;
#     PCI\VEN_xxxx&DEV_xxxx\<slot> when the device sits on PCI)
#   Win32_VideoController: Name (pci.ids), AdapterRAM (VRAM, else the largest memory window) of
#     each PCI display device
# Where the machine has no such fact there is no row, as wmic's "No Instance(s) Available.". An
# alias, class, property or condition it doesn't know is answered as wmic answers an invalid
# query, on standard error, with exit code 1.
# Setting: VALRIREX_WMIC_ROOT, a folder read in place of / (another machine's /proc, /sys, /etc,
# /usr/share); the X display and the time zone database stay this machine's.
root=${VALRIREX_WMIC_ROOT%/}
tab=$(printf '\t')

invalid() {
    printf 'Node - %s\r\nERROR:\r\nDescription = %s\r\n\r\n' "$(uname -n | tr a-z A-Z)" "$1" >&2
    exit 1
}

cpu() {
    midr=$(cat "$root/sys/devices/system/cpu/cpu0/regs/identification/midr_el1" 2>/dev/null)
    lscpu=$(lscpu -s "${root:-/}" 2>/dev/null | sed -n 's/^Model name: *//p' | head -n 1)
    awk -F '\t*: *' -v midr="$midr" -v lscpu="$lscpu" '
        function out() {
            if (!n) return
            n = 0
            if (socket in seen) return
            seen[socket] = 1
            eax = step + (model % 16) * 16 + (fam < 15 ? fam : 15) * 256 + int(model / 16) * 65536 + (fam < 15 ? 0 : fam - 15) * 1048576
            edx = 0; split("fpu vme de pse tsc msr pae mce cx8 apic - sep mtrr pge mca cmov pat pse36 pn clflush - dts acpi mmx fxsr sse sse2 ss ht tm ia64 pbe", bits, " ")
            for (b = 1; b <= 32; b++) if (index(" " flags " ", " " bits[b] " ")) edx += 2 ^ (b - 1)
            printf "%s\t%s\n", name != "" ? name : lscpu, flags != "" ? sprintf("%08X%08X", edx, eax) : toupper(substr(midr, 3))
        }
        $1 == "processor" { n = 1 } $1 == "physical id" { socket = $2 }
        $1 == "model name" { name = $2 } $1 == "cpu family" { fam = $2 } $1 == "model" { model = $2 }
        $1 == "stepping" { step = $2 } $1 == "flags" { flags = $2 }
        /^[ \t]*$/ { out() } END { out() }' "$root/proc/cpuinfo"
}

dmi() {
    [ -d "$root/sys/class/dmi/id" ] || return 0
    printf '%s\t%s\n' "$(cat "$root/sys/class/dmi/id/$1" 2>/dev/null)" "$(cat "$root/sys/class/dmi/id/$2" 2>/dev/null)"
}

memorychip() {
    for raw in "$root"/sys/firmware/dmi/entries/17-*/raw; do
        [ -f "$raw" ] || continue
        od -An -v -tu1 "$raw" | awk '
            { for (i = 1; i <= NF; i++) b[n++] = $i }
            function str(k,   s, i) {
                if (k == 0) return ""
                for (i = b[1]; i < n && k > 1; i++) if (b[i] == 0) k--
                for (s = ""; i < n && b[i] != 0; i++) s = s sprintf("%c", b[i])
                return s
            }
            END {
                size = b[12] + b[13] * 256
                if (size == 0) exit
                if (size == 32767 && b[1] > 31) bytes = (b[28] + b[29] * 256 + b[30] * 65536 + b[31] * 16777216) * 1048576
                else if (size != 65535) bytes = size >= 32768 ? (size - 32768) * 1024 : size * 1048576
                printf "%s\t%s\t%s\n", bytes == "" ? "" : sprintf("%.0f", bytes), (b[1] > 23 ? str(b[23]) : ""), (b[1] > 26 ? str(b[26]) : "")
            }'
    done
}

os() {
    caption=$(sed -n 's/^PRETTY_NAME=//p' "$root/etc/os-release" 2>/dev/null | tr -d '"')
    printf '%s\t%s\n' "$(cat "$root/proc/sys/kernel/osrelease" 2>/dev/null)" "$caption"
}

timezone() {
    zone=$(cat "$root/etc/timezone" 2>/dev/null || readlink "$root/etc/localtime" | sed 's|.*/zoneinfo/||')
    offset=$(TZ=${zone:-UTC} date +%:z)
    [ "$offset" = "+00:00" ] && offset=
    printf '(UTC%s) %s\n' "$offset" "${zone:-UTC}"
}

desktopmonitor() {
    [ -n "$DISPLAY" ] && xdpyinfo 2>/dev/null | awk '$1 == "dimensions:" { split($2, d, "x"); print d[2] "\t" d[1] }'
}

netadapter() {
    for net in "$root"/sys/class/net/*; do
        [ -e "$net/device" ] || continue
        device=$(readlink -f "$net/device")
        bus=$(basename "$(readlink -f "$device/subsystem")")
        # A virtio NIC is its PCI parent's function, as Windows lists it.
        [ "$bus" = virtio ] && device=${device%/*} && bus=$(basename "$(readlink -f "$device/subsystem")")
        if [ "$bus" = pci ]; then
            id=$(printf 'PCI\\VEN_%s&DEV_%s\\%s' "$(cut -c3- "$device/vendor")" "$(cut -c3- "$device/device")" "${device##*/}" | tr a-f A-F)
        else
            id=$(printf '%s\\%s' "$(echo "$bus" | tr a-z A-Z)" "${device##*/}")
        fi
        printf '%s\t%s\n' "$(tr a-f A-F < "$net/address")" "$id"
    done
}

videocontroller() {
    for pci in "$root"/sys/bus/pci/devices/*; do
        case $(cat "$pci/class" 2>/dev/null) in 0x03*) ;; *) continue ;; esac
        vendor=$(cut -c3- "$pci/vendor"); device=$(cut -c3- "$pci/device")
        ram=$(cat "$pci/mem_info_vram_total" 2>/dev/null || awk '
            function hex(s,   v, i) { for (i = 3; i <= length(s); i++) v = v * 16 + index("0123456789abcdef", substr(s, i, 1)) - 1; return v }
            hex($3) % 1024 >= 512 && hex($2) - hex($1) + 1 > max { max = hex($2) - hex($1) + 1 }
            END { if (max) printf "%.0f", max }' "$pci/resource" 2>/dev/null)
        name=$(cat "$root/usr/share/misc/pci.ids" "$root/usr/share/hwdata/pci.ids" 2>/dev/null | awk -v v="$vendor" -v d="$device" '
            /^[0-9a-f]/ { in_vendor = $1 == v; if (in_vendor) vname = substr($0, 7) }
            in_vendor && /^\t[0-9a-f]/ && $1 == d { print vname " " substr($0, 8); exit }')
        printf '%s\t%s\n' "$ram" "${name:-$(printf 'PCI\\VEN_%s&DEV_%s' "$vendor" "$device" | tr a-f A-F)}"
    done
}

# The class of the query, its properties (in the order its records give them) and its records.
alias=$1
if [ "$1" = path ]; then alias=; class=$2; shift 2; else class=$1; shift; fi
case $(echo "$class" | tr A-Z a-z) in
    cpu | win32_processor) properties="Name ProcessorId"; records=cpu ;;
    baseboard | win32_baseboard) properties="Product SerialNumber"; records="dmi board_name board_serial" ;;
    csproduct | win32_computersystemproduct) properties="Name Vendor"; records="dmi product_name sys_vendor" ;;
    memorychip | win32_physicalmemory) properties="Capacity Manufacturer PartNumber"; records=memorychip ;;
    os | win32_operatingsystem) properties="BuildNumber Caption"; records=os ;;
    timezone | win32_timezone) properties="Caption"; records=timezone ;;
    desktopmonitor | win32_desktopmonitor) properties="ScreenHeight ScreenWidth"; records=desktopmonitor ;;
    win32_networkadapter) properties="MACAddress PNPDeviceID"; records=netadapter ;;
    win32_videocontroller) properties="AdapterRAM Name"; records=videocontroller ;;
    *) [ -n "$alias" ] && { printf '%s - Alias not found.\r\n' "$alias" >&2; exit 1; }
       invalid "Invalid class" ;;
esac
where=
if [ "$1" = where ]; then where=$2; shift 2; fi
[ "$1" = get ] && [ $# -gt 1 ] || invalid "Invalid query"
shift

$records | awk -F "$tab" -v properties="$properties" -v asked="$*" -v where="$where" '
    BEGIN {
        n = split(properties, name, " ")
        for (i = 1; i <= n; i++) column[tolower(name[i])] = i
        m = split(asked, get, /[ ,]+/)
        for (i = 1; i <= m; i++) {
            if (get[i] == "") continue
            if (!(tolower(get[i]) in column)) bad = 1
            else shown[name[column[tolower(get[i])]]] = column[tolower(get[i])]
        }
        # The one condition form the program sends: <property> like <quoted pattern>, % any run, _ one character.
        if (where != "") {
            if (split(where, w, " ") != 3 || tolower(w[2]) != "like" || !(tolower(w[1]) in column) || w[3] !~ /^'"'"'.*'"'"'$/) bad = 1
            else {
                test = column[tolower(w[1])]; pattern = "^"
                for (i = 2; i < length(w[3]); i++) {
                    c = tolower(substr(w[3], i, 1))
                    pattern = pattern (c == "%" ? ".*" : c == "_" ? "." : c == "\\" ? "\\\\" : c == "^" ? "\\^" : "[" c "]")
                }
                pattern = pattern "$"
            }
        }
        if (bad) exit 1
        for (c in shown) order[++cols] = c
        for (i = 2; i <= cols; i++) for (j = i; j > 1 && tolower(order[j - 1]) > tolower(order[j]); j--) { t = order[j]; order[j] = order[j - 1]; order[j - 1] = t }
        for (i = 1; i <= cols; i++) width[i] = length(order[i])
    }
    test && tolower($test) !~ pattern { next }
    {
        rows++
        for (i = 1; i <= cols; i++) { cell[rows, i] = $shown[order[i]]; if (length(cell[rows, i]) > width[i]) width[i] = length(cell[rows, i]) }
    }
    END {
        if (bad) exit 1
        for (r = 0; r <= rows; r++) {
            line = ""
            for (i = 1; i <= cols; i++) line = line sprintf("%-" width[i] + 2 "s", r ? cell[r, i] : order[i])
            printf "%s\r\n", line
        }
        printf "\r\n"
    }' || invalid "Invalid query"
