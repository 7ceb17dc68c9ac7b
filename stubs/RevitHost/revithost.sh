#!/bin/sh
# Starts the host example (stand-in for Revit) under a virtual display, with the Win32 path preload.
here=$(cd "$(dirname "$0")" && pwd)
exec xvfb-run -a env LD_PRELOAD="$here/bin/libwinpath.so" mono "$here/bin/RevitHost.exe" "$@"
