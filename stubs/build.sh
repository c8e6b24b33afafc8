#!/bin/sh
# Builds the native stand-ins in stubs/ (gcc).
set -e
cd "$(dirname "$0")"
