# SQL Server certificate manager.
# Imports the certificate of a SQL Server instance into the trusted root store of this
# machine, so that encrypted ODBC connections to that instance are trusted, and lists it.
# Run it as administrator:
#   powershell -ExecutionPolicy Bypass -File <this file> -CertFile C:\certs\sqlserver.cer -SqlInstance dbhost\INSTANCE
param(
    [Parameter(Mandatory = $true)] [string] $CertFile,
    [Parameter(Mandatory = $true)] [string] $SqlInstance
)

$cert = Import-Certificate -FilePath $CertFile -CertStoreLocation Cert:\LocalMachine\Root
Write-Host "Certificate of SQL Server instance '$SqlInstance' imported into the trusted root store:"
Get-ChildItem Cert:\LocalMachine\Root | Where-Object { $_.Thumbprint -eq $cert.Thumbprint } |
    Format-List Subject, Issuer, Thumbprint, NotAfter
