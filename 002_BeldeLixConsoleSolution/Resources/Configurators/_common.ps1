# _common.ps1 - functions shared by the PowerShell scripts that the configurators upload beside it
# (_adxcreatesrf.ps1, the valfil export and import scripts, _checkdata.ps1): dot-sourced from the
# folder of the script that runs. Writes nothing by itself.

# Full path of a file named relative to a folder (an absolute name stays as it is).
function Get-AdxPath([string]$Directory, [string]$Name) {
    if ([System.IO.Path]::IsPathRooted($Name)) { return $Name }
    return [System.IO.Path]::Combine($Directory, $Name)
}

# Appends one line to an errors file (the callers read a non-empty file as warnings).
function Add-AdxError([string]$ErrorFile, [string]$Message) {
    Add-Content -LiteralPath $ErrorFile -Value $Message -Encoding utf8
}

# Database type id of the configurators: 3 Oracle, 5 SQL Server or Azure pool, 8 PostgreSQL.
function Test-AdxDbType([int]$Type) {
    return @(3, 5, 8) -contains $Type
}
