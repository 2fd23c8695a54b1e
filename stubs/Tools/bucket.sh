#!/bin/sh
# Stand-in for the sync tool (bucket.exe). "sync SOURCE BUCKET:BUCKET ..." makes the folder that
# stands for the bucket (buckets/BUCKET in the current folder) hold the files of the source
# drive's folder (SOURCE followed by "\", as for drive Z: the folder "Z:\"), then prints a
# one-line summary. Without that folder (a drive not mounted) it fails and leaves the bucket as it is.
[ "$1" = sync ] || { echo "usage: bucket.exe sync SOURCE BUCKET:BUCKET" >&2; exit 1; }
bucket="${3#*:}"
[ -d "${2%\\}\\" ] && rm -rf "buckets/$bucket" && mkdir -p "buckets/$bucket" && cp -R "${2%\\}\\/." "buckets/$bucket" || exit 1
echo "Transferred: $(find "buckets/$bucket" -type f | wc -l) files to bucket $bucket"
