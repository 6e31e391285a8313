#!/usr/bin/env bash
# All tests: the .NET tests of GALVELIA.sln, then the browser's net48 tests under Mono and Xvfb.
# Not shadow-copied: the wrapper looks for the ready-made serializers beside GALVELIA.Browser.exe.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet test GALVELIA.sln
dotnet build tests/GALVELIA.Browser.Tests/GALVELIA.Browser.Tests.csproj
xvfb-run -a mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    tests/GALVELIA.Browser.Tests/bin/Debug/net48/GALVELIA.Browser.Tests.dll -parallel none -noshadow
