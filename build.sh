#!/usr/bin/env bash
# Installs what Debian must supply (when missing), builds every part and runs the tests.
set -euo pipefail
cd "$(dirname "$0")"
need=()
command -v mono >/dev/null || need+=(mono-complete)
command -v gcc >/dev/null || need+=(gcc)
if [ ${#need[@]} -gt 0 ]; then
	apt-get update -qq
	DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}"
fi
dotnet build Telrelor.slnx
dotnet test tests/Telrelor.Tests.csproj --no-build
