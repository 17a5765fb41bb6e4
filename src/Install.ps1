# Copies the payload's other files into the folder Setup opens the app from; a failed step exits non-zero.
param([switch]$Upgrade)
$ErrorActionPreference = 'Stop'
$target = [IO.Path]::Combine([Environment]::GetFolderPath('ProgramFiles'), 'QualeTor')
# Unlike New-Item -Force, this throws when a plain file stands where the folder goes.
[void][IO.Directory]::CreateDirectory($target)
Copy-Item (Join-Path $PSScriptRoot '*') $target -Exclude 'Install.ps1' -Force
