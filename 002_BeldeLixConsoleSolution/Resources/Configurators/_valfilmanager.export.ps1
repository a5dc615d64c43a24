# _valfilmanager.export.ps1 - export of a folder's tables into the export (SVG) folder, several
# at a time, run with PowerShell on the host by FolderConfigurator.ExtractTablesPowerShell
# (multi-thread mode), after the runtime's .profile, _common.ps1 and _valfil.export.ps1 beside it:
#   pwsh -File _valfilmanager.export.ps1 -DbType <type> -SVGDirectory <svg> -FolderName <folder>
#        -NoData 0|1 -RuntimeDirectory <runtime> -UseDBImport 0|1 -Async 0|1
#        [-FolderRootDirectory <folder dir>] [-MaxThreads <n>] [-Debug]
#        [-BcpPath <tool> -Database <base> -DbLogin <login> -DbPassword <pwd> -DbConnectionStr <host>]
# The tables are those of the folder's FIL (<table>.fde without <table>.viw); the views' files are
# copied. The tables' traces are gathered in <svg>/<group>.tra and printed; a table that failed
# is reported on stderr, with exit status 1.
param(
    [string]$DbType,
    [string]$SVGDirectory,
    [string]$FolderName,
    [int]$NoData = 0,
    [string]$RuntimeDirectory,
    [int]$UseDBImport = 0,
    [int]$Async = 1,
    [string]$FolderRootDirectory,
    [int]$MaxThreads = 4,
    [switch]$Debug,
    [string]$BcpPath,
    [string]$Database,
    [string]$DbLogin,
    [string]$DbPassword,
    [string]$DbConnectionStr
)
. (Join-Path $PSScriptRoot "_common.ps1")

if (-not $FolderRootDirectory) { $FolderRootDirectory = Split-Path -Parent $SVGDirectory }
$fil = Join-Path $FolderRootDirectory "FIL"
$names = Get-ChildItem -LiteralPath $fil -Filter "*.fde" -File | ForEach-Object { $_.BaseName.ToUpper() }
$views = @($names | Where-Object { Test-Path -LiteralPath (Join-Path $fil "$_.viw") })
$tables = @($names | Where-Object { $views -notcontains $_ })
if ($Debug) { Write-Output "$($tables.Count) table(s), $($views.Count) view(s) in $fil" }

$worker = Join-Path $PSScriptRoot "_valfil.export.ps1"
$arguments = @{ FolderName = $FolderName; SVGDirectory = $SVGDirectory; FolderRootDirectory = $FolderRootDirectory; RuntimeDirectory = $RuntimeDirectory; NoData = $NoData; UseDBImport = $UseDBImport }
$failed = Invoke-AdxTables $worker $arguments $tables $(if ($Async -eq 1 -and $MaxThreads -gt 0) { $MaxThreads } else { 1 })
foreach ($view in $views) {
    foreach ($ext in "cfg", "fde", "srf", "viw") {
        if (Test-Path -LiteralPath (Join-Path $fil "$view.$ext")) {
            Copy-Item -LiteralPath (Join-Path $fil "$view.$ext") -Destination (Join-Path $SVGDirectory "$view.$ext")
        }
    }
}

if ($tables.Count -gt 0) {
    $groupTrace = Join-Path $SVGDirectory ((Get-AdxGroupName $tables) + ".tra")
    Set-Content -LiteralPath $groupTrace -Value @() -NoNewline
    if ($tables.Count -gt 1) { Add-AdxTraces $SVGDirectory $tables $groupTrace }
    Get-Content -LiteralPath $groupTrace
}
if ($failed) {
    [Console]::Error.WriteLine("An error occurred while exporting $FolderName folder, table(s) $($failed -join ' '). Check the logs in $SVGDirectory")
    exit 1
}
exit 0
