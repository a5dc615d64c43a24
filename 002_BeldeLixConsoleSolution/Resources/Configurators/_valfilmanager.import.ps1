# _valfilmanager.import.ps1 - load of a folder's tables from the export (SVG) folder, several at a
# time, run with PowerShell on the host by ApplicationHelper.GetValFilImportCommandPowerShell
# (multi-thread mode, or Windows), after the runtime's .profile, _common.ps1 and _valfil.import.ps1
# beside it:
#   pwsh -File _valfilmanager.import.ps1 -SVGDirectory <svg> -FolderName <folder>
#        -FolderRootDirectory <folder dir> -NoData 0|1 -RuntimeDirectory <runtime> -GroupName <group>
#        -SrfExtension <.sr_> -AppendLogFile 0|1 -DbType <type> -UseDBImport 0|1 -Async 0|1
#        [-MaxThreads <n>] [-Debug]
#        [-BcpPath <tool> -Database <base> -DbLogin <login> -DbPassword <pwd> -DbConnectionStr <host>]
# The tables are those of <svg>/_lstfil<folder>.txt (else the .dat files of the export folder).
# The tables' traces are gathered in FIL/<group>.tra (added to it with -AppendLogFile 1) and
# printed; a table that failed is reported on stderr, with exit status 1.
param(
    [string]$SVGDirectory,
    [string]$FolderName,
    [string]$FolderRootDirectory,
    [int]$NoData = 0,
    [string]$RuntimeDirectory,
    [string]$GroupName,
    [string]$SrfExtension = ".sr_",
    [int]$AppendLogFile = 0,
    [string]$DbType,
    [int]$UseDBImport = 0,
    [int]$Async = 1,
    [int]$MaxThreads = 4,
    [switch]$Debug,
    [string]$BcpPath,
    [string]$Database,
    [string]$DbLogin,
    [string]$DbPassword,
    [string]$DbConnectionStr
)
. (Join-Path $PSScriptRoot "_common.ps1")

$list = Join-Path $SVGDirectory "_lstfil$($FolderName.ToLower()).txt"
if (Test-Path -LiteralPath $list) {
    $tables = @(Get-Content -LiteralPath $list | Where-Object { $_.Trim() } | ForEach-Object { [System.IO.Path]::GetFileNameWithoutExtension($_.Trim()) })
}
else {
    $tables = @(Get-ChildItem -LiteralPath $SVGDirectory -Filter "*.dat" -File | ForEach-Object { $_.BaseName })
}
if ($Debug) { Write-Output "$($tables.Count) table(s) from $SVGDirectory" }

$worker = Join-Path $PSScriptRoot "_valfil.import.ps1"
$arguments = @{ FolderName = $FolderName; SVGDirectory = $SVGDirectory; FolderRootDirectory = $FolderRootDirectory; RuntimeDirectory = $RuntimeDirectory; SrfExtension = $SrfExtension; NoData = $NoData; UseDBImport = $UseDBImport }
$failed = Invoke-AdxTables $worker $arguments $tables $(if ($Async -eq 1 -and $MaxThreads -gt 0) { $MaxThreads } else { 1 })

$fil = Join-Path $FolderRootDirectory "FIL"
if (-not $GroupName) { $GroupName = Get-AdxGroupName $tables }
$groupTrace = Join-Path $fil "$GroupName.tra"
if ($AppendLogFile -ne 1) { Set-Content -LiteralPath $groupTrace -Value @() -NoNewline }
Add-AdxTraces $fil $tables $groupTrace
Get-Content -LiteralPath $groupTrace
if ($failed) {
    [Console]::Error.WriteLine("An error occurred while importing $FolderName folder, table(s) $($failed -join ' '). Check the logs: $groupTrace")
    exit 1
}
exit 0
