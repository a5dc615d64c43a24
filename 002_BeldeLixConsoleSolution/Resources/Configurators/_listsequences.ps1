# _listsequences.ps1 - the script that sets the sequences of the tables of a folder import, run
# with PowerShell on the host by ApplicationHelper.LaunchScriptSequencesPowerShell (Windows),
# _common.ps1 beside it:
#   powershell -File _listsequences.ps1 -Source <svg folder> -LstFilPlat <list of the .dat files>
#        -FolderName <folder> -ParentFolderName <main folder> -DbType <type> -DestSqlFile <file>
#        -NoData 0|1
# For each table of the list, the next value of its sequence is read from <svg>/<table>.seq (1
# without data) and the statements of the database type are written to the SQL file, as the
# console writes them for a UNIX host. A table without its value is reported in
# <svg>/_listsequences-errors.tra and on stderr, with exit status 1.
param(
    [string]$Source,
    [string]$LstFilPlat,
    [string]$FolderName,
    [string]$ParentFolderName,
    [string]$DbType,
    [string]$DestSqlFile,
    [int]$NoData = 0
)
. (Join-Path $PSScriptRoot "_common.ps1")

$errors = Join-Path $Source "_listsequences-errors.tra"
Remove-Item -LiteralPath $errors -ErrorAction SilentlyContinue
$sql = New-Object System.Collections.Generic.List[string]
foreach ($entry in Get-Content -LiteralPath $LstFilPlat | Where-Object { $_ -match '\.(dat|dmp)\s*$' }) {
    $table = [System.IO.Path]::GetFileNameWithoutExtension($entry.Trim())
    $seq = Join-Path $Source "$table.seq"
    $value = if (Test-Path -LiteralPath $seq) { (Select-String -LiteralPath $seq -Pattern '[0-9]+' | Select-Object -First 1).Matches.Value }
    if (-not $value) {
        Add-AdxError $errors "${table}: no sequence value in $seq"
        [Console]::Error.WriteLine("No sequence value for table $table in $seq")
        exit 1
    }
    if ($NoData -eq 1) { $value = "1" }
    switch ($DbType.ToUpper()) {
        "ORACLE" {
            $sql.Add("/* Update sequence table for $table */")
            $sql.Add("drop sequence $FolderName.SEQ_$table;")
            $sql.Add("commit;")
            $sql.Add("create sequence $FolderName.SEQ_$table INCREMENT BY 1 START WITH $value;")
            $sql.Add("commit;")
            $sql.Add("grant select on $FolderName.SEQ_$table to ${ParentFolderName}_ADX_SYS;")
            $sql.Add("commit;")
        }
        { $_ -in "SQLSERVER", "AZUREPOOL" } {
            $sql.Add("alter sequence $FolderName.SEQ_$table restart with $value")
            $sql.Add("go")
        }
        "POSTGRESQL" {
            $sql.Add("alter sequence $($FolderName.ToLower()).$($table.ToLower())_rowid_seq RESTART WITH $value")
        }
        default {
            Add-AdxError $errors "Unknown database type $DbType"
            [Console]::Error.WriteLine("Unknown database type $DbType")
            exit 1
        }
    }
}
if ($DbType.ToUpper() -eq "ORACLE") { $sql.Add("exit;") }
[System.IO.File]::WriteAllLines($DestSqlFile, $sql, [System.Text.Encoding]::GetEncoding(28591))
exit 0
