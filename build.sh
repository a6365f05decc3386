#!/usr/bin/env bash
# Installs what Debian must supply (when missing), builds every part and the stand-ins, and runs the tests.
set -euo pipefail
cd "$(dirname "$0")"
need=()
command -v mono >/dev/null || need+=(mono-complete)
command -v gcc >/dev/null || need+=(gcc)
if [ ${#need[@]} -gt 0 ]; then
	apt-get update -qq
	DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}"
fi
# stand-in for the SCADA server's native library (see stubs/README.md)
gcc -shared -fPIC -O2 -w -o stubs/ms_scada_native/libms_scada_native.so stubs/ms_scada_native/ms_scada_native.c -lm
dotnet build Telrelor.slnx
# Mono finds ms_scada_native.dll as libms_scada_native.so on the library path; Windows paths need MONO_IOMAP
export LD_LIBRARY_PATH="$PWD/stubs/ms_scada_native${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}" MONO_IOMAP=all
dotnet test tests/Telrelor.Tests.csproj --no-build
