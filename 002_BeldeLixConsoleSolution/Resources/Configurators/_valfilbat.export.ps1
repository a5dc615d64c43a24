# _valfilbat.export.ps1 - export of a folder's tables into the export (SVG) folder one after the
# other, run with PowerShell on the host by FolderConfigurator.ExtractTablesPowerShell when the
# multi-thread mode is off on Windows (it is uploaded alone):
#   powershell -File _valfilbat.export.ps1 -SVGDirectory <svg> -NoData 0|1 -RuntimeDirectory <runtime>
#        [-FolderRootDirectory <folder dir> -FolderName <folder>]
# For each table of the folder's FIL (<table>.fde without <table>.viw): FIL/<table>.cfg copied,
# FIL/<table>.srf as <table>.sr_, then valfil writes <table>.dat and <table>.fde (-NoData 1: an
# empty <table>.dat); the views' files are copied. valfil's messages go to <table>.tra; a table
# that failed is reported on stderr, with exit status 1.
param(
    [string]$SVGDirectory,
    [int]$NoData = 0,
    [string]$RuntimeDirectory,
    [string]$FolderRootDirectory,
    [string]$FolderName
)
if (-not $FolderRootDirectory) { $FolderRootDirectory = Split-Path -Parent $SVGDirectory }
if (-not $FolderName) { $FolderName = Split-Path -Leaf $FolderRootDirectory }
$fil = Join-Path $FolderRootDirectory "FIL"
$valfil = [System.IO.Path]::Combine($RuntimeDirectory, "bin", "valfil")

$failed = @()
foreach ($fde in Get-ChildItem -LiteralPath $fil -Filter "*.fde") {
    $name = $fde.BaseName.ToUpper()
    $extensions = "cfg", "fde", "srf", "viw"
    if (-not (Test-Path -LiteralPath (Join-Path $fil "$name.viw"))) {
        $extensions = "cfg"
        Remove-Item -Path (Join-Path $SVGDirectory "$name.*") -Exclude "*.tra" -ErrorAction SilentlyContinue
        Copy-Item -LiteralPath (Join-Path $fil "$name.srf") -Destination (Join-Path $SVGDirectory "$name.sr_")
        if ($NoData -eq 1) {
            New-Item -ItemType File -Path (Join-Path $SVGDirectory "$name.dat") -Force | Out-Null
        }
        else {
            & $valfil -s -c -t2 $FolderName "$FolderName.$name" ("$FolderName." + [System.IO.Path]::Combine($SVGDirectory, $name)) *>> (Join-Path $SVGDirectory "$name.tra")
            if ($LASTEXITCODE -ne 0) { $failed += $name }
        }
    }
    foreach ($ext in $extensions) {
        if (Test-Path -LiteralPath (Join-Path $fil "$name.$ext")) {
            Copy-Item -LiteralPath (Join-Path $fil "$name.$ext") -Destination (Join-Path $SVGDirectory "$name.$ext")
        }
    }
}
if ($failed.Count -gt 0) {
    [Console]::Error.WriteLine("An error occurred while exporting $FolderName folder, table(s) $($failed -join ' '). Check the logs in $SVGDirectory")
    exit 1
}
exit 0
