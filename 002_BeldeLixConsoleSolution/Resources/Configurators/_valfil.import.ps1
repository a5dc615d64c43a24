# _valfil.import.ps1 - load of one table into a folder from the export (SVG) folder, run by
# _valfilmanager.import.ps1 for each table, _common.ps1 beside it. As the console's shell import:
# a table already in the folder is first dropped (valfil -n, -d); <table>.dat is linked (or
# copied) into FIL unless there is no data, <table>.fde and <table><SrfExtension> (as
# <table>.srf) are copied, <table>.cfg too; valfil loads the table; <table>.sr_ then goes.
# valfil's messages go to FIL/<table>.tra; a failure is reported on stderr and in the exit status.
param(
    [string]$FolderName,
    [string]$Table,
    [string]$SVGDirectory,
    [string]$FolderRootDirectory,
    [string]$RuntimeDirectory,
    [string]$SrfExtension = ".sr_",
    [int]$NoData = 0,
    [int]$UseDBImport = 0
)
. (Join-Path $PSScriptRoot "_common.ps1")

$fil = Join-Path $FolderRootDirectory "FIL"
$trace = Join-Path $fil "$Table.tra"
Remove-Item -LiteralPath $trace -ErrorAction SilentlyContinue
$srf = Join-Path $SVGDirectory "$Table$SrfExtension"
if (Test-Path -LiteralPath (Join-Path $fil "$Table.fde")) {
    Copy-Item -LiteralPath $srf -Destination (Join-Path $fil "$Table.srf") -Force
    $null = Invoke-AdxValfil $RuntimeDirectory $trace @("-n", $FolderName, $Table)
    $null = Invoke-AdxValfil $RuntimeDirectory $trace @("-d", $FolderName, $Table)
}
$dat = Join-Path $SVGDirectory "$Table.dat"
if ($NoData -eq 0 -and $UseDBImport -eq 0 -and (Test-Path -LiteralPath $dat)) {
    try { New-Item -ItemType HardLink -Path (Join-Path $fil "$Table.dat") -Target $dat -Force -ErrorAction Stop | Out-Null }
    catch { Copy-Item -LiteralPath $dat -Destination (Join-Path $fil "$Table.dat") -Force }
}
Copy-Item -LiteralPath (Join-Path $SVGDirectory "$Table.fde") -Destination (Join-Path $fil "$Table.fde") -Force
Copy-Item -LiteralPath $srf -Destination (Join-Path $fil "$Table.srf") -Force
if (Test-Path -LiteralPath (Join-Path $SVGDirectory "$Table.cfg")) {
    Copy-Item -LiteralPath (Join-Path $SVGDirectory "$Table.cfg") -Destination (Join-Path $fil "$Table.cfg") -Force
}
$rc = Invoke-AdxValfil $RuntimeDirectory $trace @("-s", $FolderName, $Table)
Remove-Item -LiteralPath (Join-Path $SVGDirectory "$Table.sr_") -ErrorAction SilentlyContinue
if ($rc -ne 0) {
    [Console]::Error.WriteLine("An error occurred while loading table $Table - folder $FolderName. Error code $rc")
}
exit $rc
