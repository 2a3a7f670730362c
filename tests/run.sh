#!/usr/bin/env bash
# Builds everything and runs the tests (stand-ins are started by the tests themselves).
set -euo pipefail
cd "$(dirname "$0")/.."

dotnet test tests/SymeRel.Tests --logger "console;verbosity=normal"
