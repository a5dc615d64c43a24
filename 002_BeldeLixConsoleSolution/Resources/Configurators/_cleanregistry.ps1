# _cleanregistry.ps1 - removal of a runtime's entries from the Windows registry, run with Windows
# PowerShell on the host by RuntimeHelper.CleanRegistryNT when a runtime is dropped:
#   powershell -File _cleanregistry.ps1 -RuntimeName <NAME> [-OdbcDataSource <data source>]
# Removes the runtime's key that the runtime configuration writes
# (HKLM\SOFTWARE\LORNETRO\X3RUNTIME\<NAME>) and, when given, its ODBC data source (its key under
# ODBC.INI and its line in "ODBC Data Sources"). A key that is not there is passed over; a failure
# goes to stderr with exit status 1.
param(
    [string]$RuntimeName,
    [string]$OdbcDataSource
)
$rc = 0
$keys = @("HKLM:\SOFTWARE\LORNETRO\X3RUNTIME\$RuntimeName")
if ($OdbcDataSource) { $keys += "HKLM:\SOFTWARE\ODBC\ODBC.INI\$OdbcDataSource" }
foreach ($key in $keys) {
    if (Test-Path -LiteralPath $key) {
        try { Remove-Item -LiteralPath $key -Recurse -Force -ErrorAction Stop }
        catch { [Console]::Error.WriteLine("${key}: $($_.Exception.Message)"); $rc = 1 }
    }
}
$sources = "HKLM:\SOFTWARE\ODBC\ODBC.INI\ODBC Data Sources"
if ($OdbcDataSource -and (Get-ItemProperty -LiteralPath $sources -Name $OdbcDataSource -ErrorAction SilentlyContinue)) {
    try { Remove-ItemProperty -LiteralPath $sources -Name $OdbcDataSource -ErrorAction Stop }
    catch { [Console]::Error.WriteLine("${sources}: $($_.Exception.Message)"); $rc = 1 }
}
exit $rc
