# _checkdata.ps1 - check of the data files of a folder import, run with PowerShell on the host by
# ApplicationHelper.CheckedDataFilesPowershell (multi-thread mode, or Windows), _common.ps1 beside it:
#   pwsh -File _checkdata.ps1 -Source <svg folder> -ErrorFile <name>
# Prints "KEY: value" lines: TOTALSIZE (bytes of the .dat files), FILESCOUNT (their number),
# FREESPACE (bytes free where the folder lies), and WARNING when that is less than the data. A
# .dat without its <table>.fde is listed in the errors file (relative to the folder).
param(
    [string]$Source,
    [string]$ErrorFile = "_checkdata-errors.tra"
)
. (Join-Path $PSScriptRoot "_common.ps1")

$errors = Get-AdxPath $Source $ErrorFile
Remove-Item -LiteralPath $errors -ErrorAction SilentlyContinue
$dats = @(Get-ChildItem -LiteralPath $Source -Filter "*.dat" -File)
$total = ($dats | Measure-Object -Property Length -Sum).Sum
if (-not $total) { $total = 0 }
foreach ($dat in $dats) {
    if (-not (Test-Path -LiteralPath (Join-Path $Source "$($dat.BaseName).fde"))) {
        Add-AdxError $errors "$($dat.BaseName): no description file $($dat.BaseName).fde"
    }
}
$full = (Resolve-Path -LiteralPath $Source).ProviderPath
$drive = [System.IO.DriveInfo]::GetDrives() | Where-Object { $full.StartsWith($_.RootDirectory.FullName) } |
    Sort-Object { $_.RootDirectory.FullName.Length } | Select-Object -Last 1
$free = if ($drive) { $drive.AvailableFreeSpace } else { 0 }

Write-Output "TOTALSIZE: $total"
Write-Output "FILESCOUNT: $($dats.Count)"
Write-Output "FREESPACE: $free"
if ($drive -and $free -lt $total) {
    Write-Output "WARNING: $free bytes free for $total bytes of data"
}
