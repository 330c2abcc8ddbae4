#!/bin/bash
# Makes the Resource class from Resources/ with Debian's aapt, as Xamarin's build does.
# aapt wants lower-case file names, so it runs on a lower-cased copy and the code's casing is put back.
set -euo pipefail
out="$1"
cd "$(dirname "$0")"
tmp=$(mktemp -d)
trap 'rm -rf "$tmp"' EXIT
for f in $(cd Resources && find . -type f); do
	mkdir -p "$tmp/res/$(dirname "$f")"
	cp "Resources/$f" "$tmp/res/$(dirname "$f")/$(basename "$f" | tr 'A-Z' 'a-z')"
done
mkdir -p "$tmp/gen"
aapt package -m -J "$tmp/gen" -S "$tmp/res" -M Properties/AndroidManifest.xml -I /usr/share/android-framework-res/framework-res.apk
renames=""
for f in Resources/*/*; do
	name=$(basename "${f%.*}")
	lower=$(echo "$name" | tr 'A-Z' 'a-z')
	[ "$name" != "$lower" ] && renames="$renames s/\\b$lower=/$name=/;"
done
mkdir -p "$(dirname "$out")"
{
	echo "// Made by aapt-resource.sh from Resources/; do not edit."
	echo "namespace PriroZa {"
	echo "public partial class Resource {"
	find "$tmp/gen" -name R.java -exec cat {} \; | sed -n '/public static final class/,$p' \
		| sed -E "$renames"' s/public static final class (\w)(\w*) \{/public static class \U\1\E\2 {/; s/public static final int\[\] .*//; s/public static final int (\w+)=(0x[0-9a-f]+);/public const int \1 = \2;/; ' \
		| sed -E 's/class Attr \{/class Attribute {/' | grep -v '^\s*\*\|/\*\*\|^\s*$' || true
	echo "}"
} > "$out"
