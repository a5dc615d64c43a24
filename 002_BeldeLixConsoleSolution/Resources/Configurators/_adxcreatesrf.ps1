# _adxcreatesrf.ps1 - storage descriptions of a folder's tables, run with PowerShell on the host by
# ApplicationHelper.CreateSrfFilesPowerShell (folder import in multi-thread mode or on Windows, and
# the .pgs files of a PostgreSQL main folder), _common.ps1 beside it:
#   pwsh -File _adxcreatesrf.ps1 -Source <folder> -SrcExt *.srf -Type <3|5|8> -ErrorFile <name>
#        [-DestExt <extension>] [-DontCheckData 1]
# For each <table>.srf of the folder, writes <table><DestExt> (default .sr_, the file the import
# copies to FIL/<table>.srf), as _adxcreatesrf.sh does. Unless -DontCheckData 1, a table without
# its <table>.dat is reported. Problems with one table go to the errors file (relative to the
# folder), which the caller reads as warnings; a wrong argument goes to stderr with status 1.
param(
    [string]$Source,
    [string]$SrcExt = "*.srf",
    [int]$Type,
    [string]$ErrorFile = "_adxcreatesrf-errors.tra",
    [string]$DestExt = ".sr_",
    [int]$DontCheckData = 0
)
. (Join-Path $PSScriptRoot "_common.ps1")

if (-not (Test-AdxDbType $Type)) {
    [Console]::Error.WriteLine("_adxcreatesrf.ps1: unknown database type id '$Type'")
    exit 1
}
if (-not (Test-Path -LiteralPath $Source -PathType Container)) {
    [Console]::Error.WriteLine("_adxcreatesrf.ps1: folder '$Source' not found")
    exit 1
}
$errors = Get-AdxPath $Source $ErrorFile
Remove-Item -LiteralPath $errors -ErrorAction SilentlyContinue

# The pattern may come as a path when the shell expanded it: its file name part is what counts.
foreach ($srf in Get-ChildItem -LiteralPath $Source -Filter (Split-Path -Leaf $SrcExt) -File) {
    $table = [System.IO.Path]::GetFileNameWithoutExtension($srf.Name)
    if ($DontCheckData -eq 0 -and -not (Test-Path -LiteralPath (Join-Path $Source "$table.dat"))) {
        Add-AdxError $errors "${table}: no data file $table.dat"
        continue
    }
    try {
        Copy-Item -LiteralPath $srf.FullName -Destination (Join-Path $Source ($table + $DestExt)) -Force -ErrorAction Stop
    }
    catch {
        Add-AdxError $errors "${table}: $($_.Exception.Message)"
    }
}
exit 0
