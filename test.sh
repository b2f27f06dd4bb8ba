#!/usr/bin/env bash
# Builds everything and runs the tests.
set -e
cd "$(dirname "$0")"
dotnet build example
dotnet test tests
