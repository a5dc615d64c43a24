# _common.ps1 - functions shared by the PowerShell scripts that the configurators upload beside it
# (_adxcreatesrf.ps1, the valfil export and import scripts, _checkdata.ps1, _listsequences.ps1):
# dot-sourced from the folder of the script that runs. Writes nothing by itself.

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

# Name of the trace of a group of tables, as the configurators name it: the table itself, or
# <number>-<first>-<last>.
function Get-AdxGroupName([string[]]$Tables, [int]$Number = 0) {
    if ($Tables.Count -eq 1) { return $Tables[0] }
    return "{0:D4}-{1}-{2}" -f $Number, $Tables[0], $Tables[-1]
}

# Runs the runtime's valfil, its output appended to a trace file; returns its exit status.
function Invoke-AdxValfil([string]$RuntimeDirectory, [string]$TraceFile, [string[]]$Arguments) {
    & ([System.IO.Path]::Combine($RuntimeDirectory, "bin", "valfil")) @Arguments *>> $TraceFile
    return $LASTEXITCODE
}

# Appends the non-empty traces of the tables to the group trace, each under its name.
function Add-AdxTraces([string]$Directory, [string[]]$Tables, [string]$GroupTrace) {
    foreach ($table in $Tables) {
        $trace = [System.IO.Path]::Combine($Directory, "$table.tra")
        if ((Test-Path -LiteralPath $trace) -and (Get-Item -LiteralPath $trace).Length -gt 0) {
            Add-Content -LiteralPath $GroupTrace -Value (@("# $table.tra") + (Get-Content -LiteralPath $trace) + @(""))
        }
    }
}

# Runs a table script for each table, several at a time with PowerShell 7 (one after the other with
# Windows PowerShell), the same arguments and -Table each; returns the tables whose script failed.
function Invoke-AdxTables([string]$Worker, [hashtable]$Arguments, [string[]]$Tables, [int]$Throttle) {
    if ($PSVersionTable.PSVersion.Major -ge 7) {
        return $Tables | ForEach-Object -ThrottleLimit $Throttle -Parallel {
            $arguments = $using:Arguments
            & $using:Worker @arguments -Table $_
            if ($LASTEXITCODE -ne 0) { $_ }
        }
    }
    foreach ($table in $Tables) {
        & $Worker @Arguments -Table $table
        if ($LASTEXITCODE -ne 0) { $table }
    }
}
