# Writer.ps1: run by Reopen.StartWindow (Update.cs) through conhost and PowerShell after an update; opens the one document given in IxdeTec, as the .docx association does (a running window takes it as a tab).
param([string]$Document)
Start-Process -FilePath (Join-Path $PSScriptRoot 'IxdeTec.exe') -ArgumentList ('"' + $Document + '"')
