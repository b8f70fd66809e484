#!/usr/bin/env bash
# Builds the native stand-ins: every folder stubs/native/NAME/ with C files becomes OUT/libNAME.so,
# which Mono finds for [DllImport("NAME.dll")] beside the assemblies. Extra linker flags: NAME/LDFLAGS.
set -e
out="$1"; here="$(cd "$(dirname "$0")" && pwd)"
mkdir -p "$out"
for dir in "$here"/*/; do
  name="$(basename "$dir")"
  srcs=("$dir"*.c)
  [ -e "${srcs[0]}" ] || continue
  lib="$out/lib$name.so"
  if [ -e "$lib" ] && [ -z "$(find "$dir" -newer "$lib" -type f)" ]; then continue; fi
  flags=""; [ -f "$dir/LDFLAGS" ] && flags="$(cat "$dir/LDFLAGS")"
  gcc -shared -fPIC -O2 -Wall -o "$lib" "${srcs[@]}" $flags
done
