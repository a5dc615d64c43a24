#!/bin/sh
# _adxcreatesrf.sh - storage descriptions of a folder import on a UNIX host.
# Uploaded into the save (SVG) folder and run by ApplicationHelper.CreateSrfFileUnix
# (step "CreateSrfFiles" of an /IMPFLD import, single-thread mode):
#   /bin/sh _adxcreatesrf.sh "<svg folder>" <database type id> <runtime dir>
# database type id: 3 Oracle, 5 SQL Server / Azure pool, 8 PostgreSQL.
# For each <table>.srf of the folder (the export writes it with its storage line),
# writes <table>.sr_, the file the import then copies to FIL/<table>.srf.
# Silent when all went well; errors go to stderr and the exit code is 1.

SVGDIR="$1"
DBTYPE="$2"

case "$DBTYPE" in
    3|5|8) ;;
    *) echo "_adxcreatesrf.sh: unknown database type id '$DBTYPE'" >&2; exit 1 ;;
esac

if [ ! -d "$SVGDIR" ]; then
    echo "_adxcreatesrf.sh: folder '$SVGDIR' not found" >&2
    exit 1
fi

RC=0
for SRF in "$SVGDIR"/*.srf
do
    [ -f "$SRF" ] || continue
    if ! cp -f "$SRF" "${SRF%.srf}.sr_"; then
        RC=1
    fi
done
exit $RC
