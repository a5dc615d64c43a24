# _adxcreatesrfvalfil.export.ps1 - table description files of a folder export, run with
# PowerShell on the host by FolderConfigurator.CreateSrfPowerShell, after the runtime's .profile:
#   pwsh -File _adxcreatesrfvalfil.export.ps1 -SVGDirectory <svg> -NoData 0|1 -RuntimeDirectory <runtime>
#        [-FolderRootDirectory <folder dir> -FolderName <folder>]
# For each <table>.sr_ of the export folder, writes <table>.srf with its storage line (line 4) set
# to the size of <table>.dat: 1K, <n>K up to 10 MB, <n>M above, 2047M at most; the files with
# "AdxFJ" lines are listed in <table>.sr_.v130. Without data, valfil writes <table>.fde. Then
# <table>.sr_ goes. Problems go to stderr with exit status 1.
param(
    [string]$SVGDirectory,
    [int]$NoData = 0,
    [string]$RuntimeDirectory,
    [string]$FolderRootDirectory,
    [string]$FolderName
)
if (-not $FolderName) { $FolderName = Split-Path -Leaf (Split-Path -Parent $SVGDirectory) }
$valfil = [System.IO.Path]::Combine($RuntimeDirectory, "bin", "valfil")

$rc = 0
foreach ($sr_ in Get-ChildItem -LiteralPath $SVGDirectory -Filter "*.sr_" -File) {
    $table = $sr_.BaseName
    $dat = Join-Path $SVGDirectory "$table.dat"
    $size = "1K"
    $bytes = if (Test-Path -LiteralPath $dat) { (Get-Item -LiteralPath $dat).Length } else { 0 }
    if ($bytes -ge 2GB) { $size = "2047M" }
    elseif ($bytes -gt 10MB) { $size = "$([math]::Ceiling($bytes / 1MB))M" }
    elseif ($bytes -gt 0) { $size = "$([math]::Ceiling($bytes / 1KB))K" }

    $lines = @(Get-Content -LiteralPath $sr_.FullName)
    if ($lines.Count -ge 4) { $lines[3] = "2`t$size`t`t" }
    Set-Content -LiteralPath (Join-Path $SVGDirectory "$table.srf") -Value $lines
    foreach ($line in $lines | Where-Object { $_ -like "*AdxFJ*" }) {
        Add-Content -LiteralPath "$($sr_.FullName).v130" -Value $sr_.FullName
    }
    if ($NoData -eq 1) {
        & $valfil -s -n $FolderName ("$FolderName." + [System.IO.Path]::Combine($SVGDirectory, $table))
        if ($LASTEXITCODE -ne 0) {
            [Console]::Error.WriteLine("valfil could not describe table $table of folder $FolderName")
            $rc = 1
        }
    }
    Remove-Item -LiteralPath $sr_.FullName
}
exit $rc
