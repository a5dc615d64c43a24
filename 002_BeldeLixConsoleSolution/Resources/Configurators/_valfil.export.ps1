# _valfil.export.ps1 - export of one table of a folder into the export (SVG) folder, run by
# _valfilmanager.export.ps1 for each table, _common.ps1 beside it. As the console's shell export:
# the table's former files go, FIL/<table>.cfg is copied, FIL/<table>.srf becomes <table>.sr_,
# and valfil writes <table>.dat and <table>.fde (without data, or when the data travel in the
# database's own dump: an empty <table>.dat). valfil's messages go to <table>.tra; a failure is
# reported on stderr and in the exit status.
param(
    [string]$FolderName,
    [string]$Table,
    [string]$SVGDirectory,
    [string]$FolderRootDirectory,
    [string]$RuntimeDirectory,
    [int]$NoData = 0,
    [int]$UseDBImport = 0
)
. (Join-Path $PSScriptRoot "_common.ps1")

foreach ($ext in "cfg", "dat", "fde", "ora", "seq", "srf", "sr_", "ss7", "viw") {
    Remove-Item -LiteralPath (Join-Path $SVGDirectory "$Table.$ext") -ErrorAction SilentlyContinue
}
$fil = Join-Path $FolderRootDirectory "FIL"
if (Test-Path -LiteralPath (Join-Path $fil "$Table.cfg")) {
    Copy-Item -LiteralPath (Join-Path $fil "$Table.cfg") -Destination (Join-Path $SVGDirectory "$Table.cfg")
}
Copy-Item -LiteralPath (Join-Path $fil "$Table.srf") -Destination (Join-Path $SVGDirectory "$Table.sr_")

$trace = Join-Path $SVGDirectory "$Table.tra"
if ($NoData -eq 1) {
    New-Item -ItemType File -Path (Join-Path $SVGDirectory "$Table.dat") -Force | Out-Null
    exit 0
}
$target = "$FolderName." + [System.IO.Path]::Combine($SVGDirectory, $Table)
if ($UseDBImport -eq 1) {
    $rc = Invoke-AdxValfil $RuntimeDirectory $trace @("-s", "-n", $FolderName, $target)
    New-Item -ItemType File -Path (Join-Path $SVGDirectory "$Table.dat") -Force | Out-Null
}
else {
    $rc = Invoke-AdxValfil $RuntimeDirectory $trace @("-s", "-c", "-t2", $FolderName, "$FolderName.$Table", $target)
}
if ($rc -ne 0) {
    [Console]::Error.WriteLine("An error occurred while exporting table $Table - folder $FolderName. Error code $rc")
}
exit $rc
