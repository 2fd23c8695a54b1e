#!/bin/sh
# Stand-in for the service wrapper (s3_mount.exe) that runs a bucket's mount as a Windows service.
# Copied into bk_dep as s3_mount_BUCKET_DRIVE.exe beside its .xml, it reads the service id and the
# mount arguments from that .xml and takes install, start, stop or uninstall. The service manager
# stand-in sees an installed service as a file named by its id, holding its state, in the
# service-manager folder under the temp folder. A started mount is the drive's folder ("Z:\" for
# drive Z:) in the current folder, holding the files of the bucket's folder (buckets/BUCKET, as
# the sync tool stand-in keeps it) where there is one. Like a service wrapper it fails when the
# service is in the wrong state for the command.
xml="${0%.exe}.xml"
id=$(sed -n 's:.*<id>\(.*\)</id>.*:\1:p' "$xml")
bucket=$(sed -n 's|.*<arguments>mount [^:]*:\([^ ]*\) .*|\1|p' "$xml")
drive="$(sed -n 's:.*<arguments>mount [^ ]* \([^ ]*\).*:\1:p' "$xml")\\"
service="${TMPDIR:-/tmp}/service-manager/$id"
state=$(cat "$service" 2>/dev/null)
case "$1:$state" in
  install:) mkdir -p "${service%/*}" && echo Stopped > "$service" ;;
  start:Stopped) mkdir -p "$drive" && { [ ! -d "buckets/$bucket" ] || cp -R "buckets/$bucket/." "$drive"; } && echo Running > "$service" ;;
  stop:Running) rm -rf "$drive" && echo Stopped > "$service" ;;
  uninstall:?*) rm "$service" ;;
  *) echo "$id: cannot $1 (${state:-not installed})" >&2; exit 1 ;;
esac
echo "$id: $1 done"
