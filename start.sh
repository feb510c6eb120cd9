#!/bin/bash
# Starts SS_AS_Monitor under Mono with the stand-ins (see README.md): builds it if needed, makes the
# registry, device and SmartSystems folders under run/ unless the caller names them, and seeds the
# registry with what ActiveSync and SmartSystems would have written when installed.
set -e
root="$(cd "$(dirname "$0")" && pwd)"
exe="$root/src/SmartSystems-AssetAgentMonitor/SS_AS_Monitor/bin/Debug/net48/SS_AS_Monitor.exe"
[ -f "$exe" ] || dotnet build "$root/SS_AS_Monitor.slnx" >&2

for var in MONO_REGISTRY_PATH:registry RAPI_DEVICE_DIR:device SMARTSYSTEMS_DIR:smartsystems; do
	name="${var%%:*}"
	if [ -z "${!name}" ]; then
		export "$name=$root/run/${var#*:}"
		mkdir -p "${!name}"
	fi
done

# seed KEY NAME VALUE: a string value in HKEY_LOCAL_MACHINE\KEY of Mono's file registry, only where absent
seed() {
	local dir="$MONO_REGISTRY_PATH/LocalMachine/$(echo "$1" | tr 'A-Z\\' 'a-z/')"
	mkdir -p "$dir"
	[ -n "$2" ] && [ ! -f "$dir/values.xml" ] && echo "<values><value name=\"$2\" type=\"string\">$3</value></values>" > "$dir/values.xml"
	return 0
}
seed 'SOFTWARE\Intermec\SmartSystem' SmartSystemPath "$root/stubs/SmartSystems"
seed 'SOFTWARE\Intermec\SmartSystem\Server' RootPath "$root/stubs/SmartSystems"
seed 'SOFTWARE\Microsoft\Windows CE Services' Version 4.5
seed 'SOFTWARE\Microsoft\Windows CE Services\AutoStartOnConnect'

exec mono "$exe"
